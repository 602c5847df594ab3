/*
 * Free-flying camera that moves forward at currentSpeed every frame. Once OnDebug has been
 * received, look input turns it, scaled by screen size and sensitivity. OnEmit sends a fixed sound
 * from the first child's position through this object's SoundSource.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class LookAround : MonoBehaviour
{
    public float sensitivity = 0.3f;
    [Header("Speed Control")]
    [SerializeField]
    float currentSpeed = 100f;

    private float rotationX;
    private float rotationY;
    private Vector2 mousePos;
    private bool clicked = false;

    private SoundSource soundSource;

    Transform emitLocation;

    // Start is called before the first frame update
    void Start()
    {
        Cursor.visible = false;
        // Hides the cursor and keeps it inside the game window.
        Cursor.lockState = CursorLockMode.Confined;
        rotationX = transform.localEulerAngles.x;
        rotationY = transform.localEulerAngles.y;
        soundSource = GetComponent<SoundSource>();
        emitLocation = transform.GetChild(0);

    }

    // Update is called once per frame
    void Update()
    {
        transform.position += currentSpeed * Time.deltaTime * transform.forward;
    }


    void FixedUpdate()
    {

    }


    public void OnLookAround(InputValue input)
    {
        if(clicked)
        {
            // Dividing by the screen size makes the input independent of resolution, and 120 maps
            // a full-screen sweep to 120 before sensitivity.
            mousePos = input.Get<Vector2>() / new Vector2(Screen.width, Screen.height) * 120f;

            // rotationX goes to Euler y as yaw; rotationY, with inverted sign, goes to Euler x as
            // pitch.
            rotationX = mousePos.x * sensitivity * Time.deltaTime;
            rotationY = mousePos.y * -sensitivity * Time.deltaTime;

            Vector3 current_rotation = transform.localEulerAngles + new Vector3(rotationY, rotationX, 0);
            // The modulo keeps yaw and pitch within plus or minus 360.
            transform.localEulerAngles = new Vector3(current_rotation.x % 360, current_rotation.y % 360, current_rotation.z);
        }
    }

    public void OnDebug()
    {
        clicked = true;
    }

    public void OnEmit()
    {
        // The sound has no velocity, frequency 0.5 and amplitude 2.
        Sound sound = new Sound(emitLocation.position, Vector3.zero, 0.5f, 2f);
        soundSource.Emit(ref sound);
    }
}
