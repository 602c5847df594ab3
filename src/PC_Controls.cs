/*
 * Flight controller fed by Input System messages. OnSteering sets the climb rate and turn
 * direction and captures the current roll as the lean start; OnAccelerating and OnDecelerating set
 * flags. Update ramps currentSpeed between Min_Speed and Max_Speed through t_speed and eases the
 * roll toward Lean_Angle or back to level through t_lean. It then yaws, rewrites the Euler angles
 * with zero pitch, moves forward and sends the speed to the child Animator's FlappingSpeed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PC_Controls : MonoBehaviour
{
    Animator animator;

    [Header("Speed Control")]
    [SerializeField]
    float currentSpeed = 1f;
    [SerializeField]
    float Up_Down_Speed = 7f;
    [SerializeField]
    float Left_Right_Speed = 100f;
    [SerializeField]
    float Max_Speed = 3f;
    [SerializeField]
    float Min_Speed = 1f;
    [SerializeField]
    [Range(0.0f,1.0f)]
    float Acceleration_Speed = 0.5f;
    [SerializeField]
    [Range(1.0f, 2.0f)]
    float Lean_Speed = 1.5f;

    [Header("Other")]
    [SerializeField]
    float Lean_Angle = 20f;

    Vector3 deltaHeight = Vector3.zero;

    float direction;
    float t_speed;
    float t_lean;
    bool accelerating;
    bool decelerating;
    float currentZangle;
    float startLeanAngle;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponentInChildren<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Speed change
        if (accelerating)
        {
            // t_speed advances at Acceleration_Speed per second and stops at 1; for example, 0.5
            // takes 2 seconds from Min_Speed to Max_Speed.
            currentSpeed = Mathf.Lerp(Min_Speed, Max_Speed, t_speed);
            if (t_speed < 1)
            {
                t_speed += Acceleration_Speed * Time.deltaTime;
            }
            else
            {
                t_speed = 1;
            }
        }
        else if (decelerating)
        {
            // Lerp(Max, Min, 1 - t) equals Lerp(Min, Max, t), so decelerating walks the same curve
            // back down as t_speed falls to 0, starting wherever acceleration left it.
            currentSpeed = Mathf.Lerp(Max_Speed, Min_Speed, 1 - t_speed);
            if (t_speed > 0f)
            {
                t_speed -= Acceleration_Speed * Time.deltaTime;
            }
            else
            {
                t_speed = 0f;
            }
        }

        // Leaning
        if(direction != 0)
        {
            // This lerps from the roll captured in OnSteering toward Lean_Angle, and the result is
            // multiplied by -direction; with direction 1, Lean_Angle 20 and t_lean 1, the roll is
            // -20.
            currentZangle = Mathf.LerpAngle(startLeanAngle, Lean_Angle, t_lean);
            currentZangle *= direction * -1f;
            if (t_lean < 1f)
            {
                t_lean += Lean_Speed * Time.deltaTime;
            }
            else{
                t_lean = 1;
            }
        }
        else{
            // With no input, 1 - t_lean grows as t_lean falls, so the roll moves from
            // startLeanAngle toward level.
            currentZangle = Mathf.LerpAngle(startLeanAngle, 0f, 1 - t_lean);
            if (t_lean > 0f)
            {
                t_lean -= Lean_Speed * Time.deltaTime;
            }
            else
            {
                t_lean = 0f;
            }
        }


        animator.SetFloat("FlappingSpeed", currentSpeed);
        transform.Rotate(direction * Left_Right_Speed * Time.deltaTime * transform.up);
        // Pitch is forced to 0, so climbing comes only from deltaHeight, not from tilting.
        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, currentZangle);
        transform.position += this.deltaHeight * Time.deltaTime + currentSpeed * Time.deltaTime * transform.forward;
    }

    public void OnSteering(InputValue input)
    {
        Vector2 direction_vec = input.Get<Vector2>();
        // deltaHeight is a velocity; Update scales it by deltaTime.
        deltaHeight = Up_Down_Speed * direction_vec.y * transform.up;
        direction = direction_vec.x;
        // Euler z arrives in the range 0 to 360, so values above Lean_Angle are treated as
        // negative rolls; for example, 340 becomes -20, giving the lerp a signed start.
        if (transform.rotation.eulerAngles.z > Lean_Angle)
        {
            startLeanAngle = transform.rotation.eulerAngles.z - 360f;
        }
        else
        {
            startLeanAngle = transform.rotation.eulerAngles.z;
        }
    }

    public void OnAccelerating(InputValue input)
    {
        accelerating = ((int)input.Get<float>()) == 1;
    }

    public void OnDecelerating(InputValue input)
    {
        decelerating = ((int)input.Get<float>()) == 1;

    }
}
