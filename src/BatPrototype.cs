/*
 * Flight controller driven by Input System messages. OnSteering sets a per-frame height step and a
 * yaw rate. OnAccelerating and OnDecelerating start a ramp of Idle_Speed between Min_Speed and
 * Max_Speed. Update applies the turn, the ramp and forward movement, and passes the speed to the
 * Animator's FlappingSpeed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class BatPrototype : MonoBehaviour
{
    [Header("Speed Control")]
    [SerializeField]
    float Idle_Speed = 1f;
    [SerializeField]
    float Up_Down_Speed = 7f;
    [SerializeField]
    float Left_Right_Speed = 100f;
    [SerializeField]
    float Max_Speed = 3f;
    [SerializeField]
    float Min_Speed = 1f;
    [Tooltip("If rotationSpeed == 0.5, then it takes 2 seconds to spin 180 degrees")]
    [SerializeField]
    [Range(0.0f,1.0f)]
    float rotationSpeed = 0.2f;

    Vector3 heightVec = Vector3.zero;

    Camera bat_cam;

    Animator animator;
    float rotating;
    bool accelerating;
    bool decelerating;
    bool leanLeft;
    bool leanRight;

    float t;

    void Start()
    {
        bat_cam = Camera.main;
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        // rotating holds the stick x, from -1 to 1, so the yaw rate reaches at most
        // Left_Right_Speed degrees per second.
        transform.Rotate(transform.up * Time.deltaTime * Left_Right_Speed * rotating);

        if (accelerating)
        {
            // t rises by 0.5 per second, so the ramp takes 2 seconds. Lerp clamps t, so the speed
            // then holds its end value while t keeps growing.
            Idle_Speed = Mathf.Lerp(Min_Speed, Max_Speed, t);
            t += 0.5f * Time.deltaTime;
        }
        else if (decelerating)
        {
            Idle_Speed = Mathf.Lerp(Max_Speed, Min_Speed, t);
            t += 0.5f * Time.deltaTime;
        }

        animator.SetFloat("FlappingSpeed", Idle_Speed);
        
        // heightVec already includes the deltaTime of the frame in which OnSteering ran, so the
        // vertical step per frame stays fixed until the next steering message.
        transform.position += this.heightVec + Idle_Speed * Time.deltaTime * transform.forward;
    }

    void FlyVersion1()
    {
        // Turns the bat toward the horizontal direction of the ray under the mouse.
        Ray ray = bat_cam.ScreenPointToRay(Input.mousePosition);
        Vector3 mouseDirection = ray.direction;
        mouseDirection.y = 0;

        // Small forward or backward components are zeroed, so near-sideways rays snap to a pure
        // side direction.
        if (Mathf.Abs(mouseDirection.z) < 0.3)
        {
            mouseDirection.z = 0;
        }
        Quaternion mouseRotation = Quaternion.LookRotation(mouseDirection);
        Quaternion batRotation = transform.rotation;
        float Angle = Quaternion.Angle(batRotation, mouseRotation);
        if (Angle > 0f)
        {
            // A Slerp fraction of rotationSpeed*180*dt/Angle turns at rotationSpeed*180 degrees
            // per second; for example, 0.5 gives 90 degrees per second, so a 180-degree turn takes
            // 2 seconds.
            transform.rotation = Quaternion.Slerp(batRotation, mouseRotation, rotationSpeed * 180 * Time.deltaTime / Angle);
        }
        else
        {
            transform.rotation = mouseRotation;
        }
    }

    public void OnSteering(InputValue input)
    {
        Vector2 direction_vec = input.Get<Vector2>();
        this.heightVec = Time.deltaTime * Up_Down_Speed * direction_vec.y * transform.up;
        rotating = direction_vec.x;

        // The cast truncates toward zero, so a lean flag is set only at full deflection of -1 or
        // 1.
        leanLeft = (int)direction_vec.x == -1;
        leanRight = (int)direction_vec.x == 1;
    }

    public void OnAccelerating(InputValue input)
    {
        // Both pressing and releasing reset t, so each new ramp starts from its beginning.
        accelerating = ((int)input.Get<float>()) == 1;
        t = 0;
    }

    public void OnDecelerating(InputValue input)
    {
        decelerating = ((int)input.Get<float>()) == 1;
        t = 0;
    }
}
