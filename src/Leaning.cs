/*
 * Rolls the object on steering input. OnSteering records the stick x and a target roll of
 * roll_Angle relative to the current rotation. Update then either slerps toward that target for
 * left input or eases from level to a fixed right roll.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Leaning : MonoBehaviour
{
    [SerializeField]
    [Range(0f,90f)]
    float roll_Angle = 30f;
    float direction;

    Quaternion current_Rotation = Quaternion.identity;
    Quaternion desired_Rotation = Quaternion.identity;

    float t;


    // Update is called once per frame
    void Update()
    {
        // Exact float comparisons mean only full deflection of -1 or 1 acts; partial stick values
        // leave the rotation unchanged.
        if (direction == -1)
        {
            float Angle = Quaternion.Angle(current_Rotation, desired_Rotation);
            if (Angle > 0f)
            {
                // A fraction of 90*dt/Angle turns at about 90 degrees per second, whatever the
                // remaining distance.
                transform.rotation = Quaternion.Slerp(current_Rotation, desired_Rotation,  90f * Time.deltaTime / Angle);
                current_Rotation = transform.rotation;
            }
        }
        else if (direction == 1)
        {
            // t grows by 0.2 per second, so the roll reaches -roll_Angle after 5 seconds and t
            // then holds at 1.
            transform.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.Euler(0, 0, -roll_Angle), t);
            if (t < 1)
            {
                t += 0.2f * Time.deltaTime;
            }
            else
            {
                t = 1f;
            } 
        }
    }

    public void OnSteering(InputValue input)
    {
        direction = input.Get<Vector2>().x;
        current_Rotation = transform.rotation;
        desired_Rotation = transform.rotation * Quaternion.Euler(0, 0, -1 * direction * roll_Angle);

    }
}
