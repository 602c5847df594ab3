/*
 * Moves the player rig while the game runs. Update turns it from smoothed look input and flies it
 * forward at a speed easing toward slow, default or fast targets. It also sets the brake, glide
 * and animation-speed values that BatBehaviour reads, and fast flight drains GameManager calories.
 * Input System messages set the look vector and the fast and slow flags, which are cleared while
 * paused or not running. OnEmit can start the game and charges an echo between press and release;
 * on release EmitSound plays a random bat clip, raises the static OnWaveEmitted event and emits
 * the same Sound through SoundSource.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PC_Movement : MonoBehaviour
{
    [Header("Start Behavior")]
    [Tooltip("Only visible if not useOldOnStartSteering")]
    [SerializeField] GameObject hideOnStartObject;


    [Header("Echo")]
    [SerializeField, Range(0f, 1f)] float frequency = 0.5f;
    [SerializeField, Min(0f)] float minAmplitude = 0.5f;
    [SerializeField, Min(0f)] float maxAmplitude = 3f;
    [SerializeField, Range(0f, 3f)] float maxChargeTime = 1f;

    [Header("Look Around Camera")]
    [Tooltip("Rotation acceleration, in degrees/second")]
    [SerializeField] Vector2 look_acceleration = new(100f, 100f);
    [Tooltip("Maximum speed in degrees/second")]
    [SerializeField] Vector2 look_sensitivity = new(10f, 10f);
    [Tooltip("Maximum angle from the horizon the player can rotate, in degrees")]
    [SerializeField] float maxVerticalAngleFromHorizon = 90.0f;
    /// <summary>
    /// Latest look input, also read by BatBehaviour to roll the model.
    /// </summary>
    [System.NonSerialized] public Vector2 input;

    /// <summary>
    /// velocity is the smoothed look rate and rotation the accumulated yaw (x) and pitch (y), both
    /// in degrees.
    /// </summary>
    private Vector2 velocity;
    private Vector2 rotation;

    [Header("Movement Speed")]
    [SerializeField] float move_defaultSpeed = 15f;
    [SerializeField] float move_slowSpeed = 5f;
    [SerializeField] float move_fastSpeed = 25f;
    [SerializeField] float move_fastCaloryConsumption = 2f;
    [SerializeField] float move_fast_animSpeed = 2.5f;
    [SerializeField] float move_acceleration = 5f;
    [SerializeField] float move_deceleration = 20f;

    private SoundSource soundSource;
    private Transform emitLocation;
    float speed;
    bool moveFast;
    bool moveSlow;

    bool brake;
    bool canGlide;
    Vector3 linear_velocity;

    private AudioSource[] batSounds;

    /// <summary>
    /// An extra scale on look speed that other components can set.
    /// </summary>
    [System.NonSerialized] public float sensitivityMultiplier = 1f;

    public float CurrentSpeed {get{return speed;}}
    public float AnimSpeed {get{return animSpeed;}}
    public bool Brake => brake;
    public bool CanGlide => canGlide;
    public Vector3 LinearVelocity => linear_velocity;


    float echoChargeStart = -1f;
    /// <summary>
    /// Hold time as a fraction of maxChargeTime, not clamped here; the Lerp in OnEmit clamps it, so
    /// longer holds give maxAmplitude. For example, a 0.5-second hold with maxChargeTime 1 gives
    /// 0.5 and an amplitude of 1.75 with the defaults. A value of -1 marks no charge in progress.
    /// </summary>
    public float EchoCharge => echoChargeStart != -1f ? (Time.timeSinceLevelLoad - echoChargeStart) / maxChargeTime : 0f;

    public delegate void SoundEvent(ref Sound sound);
    public static event SoundEvent OnWaveEmitted;

    float animSpeed = 1f;

    void Awake()
    {
        batSounds = GetComponents<AudioSource>();
        // Every AudioSource on this object is cut once to a tenth of its set volume.
        foreach (AudioSource bat_sound in batSounds) bat_sound.volume *= 0.1f;
    }

    void Start()
    {
        // The y sensitivity is negated once, so positive look input lowers Euler x, which pitches
        // the nose up.
        look_sensitivity = new Vector2(look_sensitivity.x, -look_sensitivity.y);
        soundSource = GetComponent<SoundSource>();
        emitLocation = transform.GetChild(0);
        speed = move_defaultSpeed;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    void Update()
    {
        
        if(!GameManager.IsRunning)
            return;

        // Rotation
        Vector2 tgt_velocity = input * look_sensitivity * sensitivityMultiplier;
        // Each axis's look rate moves toward its target at look_acceleration degrees per second
        // squared.
        velocity = new Vector2(Mathf.MoveTowards(velocity.x, tgt_velocity.x, look_acceleration.x * Time.deltaTime),
                               Mathf.MoveTowards(velocity.y, tgt_velocity.y, look_acceleration.y * Time.deltaTime));

        // Both the smoothed rate and the raw target rate are added, so the response starts at once
        // and builds further as velocity catches up; for example, input 1 with sensitivity 10
        // settles at 20 degrees per second.
        rotation += velocity * Time.deltaTime;
        rotation += tgt_velocity * Time.deltaTime;
        // Only pitch is clamped; yaw keeps accumulating without wrapping.
        rotation.y = ClampVerticalAngle(rotation.y);
 
        // rotation.y is pitch and goes to Euler x; rotation.x is yaw and goes to Euler y; roll is
        // always zero here.
        transform.localEulerAngles = new Vector3(rotation.y, rotation.x, 0);


        // Movement

        float tgtAnimSpeed;
        if(moveSlow)
        {
            // Slow: the bat brakes down to move_slowSpeed at move_deceleration per second; for
            // example, from 15 to 5 at 20 per second takes 0.5 seconds.
            if(speed > move_slowSpeed)
            {
                speed = Mathf.Max(speed - move_deceleration * Time.deltaTime, move_slowSpeed);
                brake = true;
                canGlide = false;
            }
            else
            {
                brake = false; // Makes the bat only glide after it's slowed down
                canGlide = true;
            }
            tgtAnimSpeed = 1;
        }
        else if(moveFast)
        {
            // Fast: the speed climbs to move_fastSpeed, for example from 15 to 25 at 5 per second
            // in 2 seconds, with gliding off until then.
            if(speed < move_fastSpeed)
            {
                speed = Mathf.Min(speed + move_acceleration * Time.deltaTime, move_fastSpeed);
                canGlide = false;
            }
            else
            {
                canGlide = true;
            }

            // Calories drain at move_fastCaloryConsumption per second for as long as fast is held,
            // even at top speed, and never go below zero.
            GameManager.Instance.calories = Mathf.Max(GameManager.Instance.calories - move_fastCaloryConsumption * Time.deltaTime, 0);
            brake = false;

            tgtAnimSpeed = move_fast_animSpeed;
        }
        else
        {
            // Default: the speed returns to move_defaultSpeed from either side, accelerating from
            // below and decelerating from above.
            if(speed < move_defaultSpeed)
            {
                speed = Mathf.Min(speed + move_acceleration * Time.deltaTime, move_defaultSpeed);
                tgtAnimSpeed = move_fast_animSpeed; // Bat flaps fast when accelerating from slow speed
                brake = false;
                canGlide = true;
            }
            else if(speed > move_defaultSpeed)
            {
                speed = Mathf.Max(speed - move_deceleration * Time.deltaTime, move_defaultSpeed);
                tgtAnimSpeed = 1; // Bat returns to idle speed when decelerating from fast speed
                brake = true;
                canGlide = false;
            }
            else
            {
                tgtAnimSpeed = 1;
                brake = false;
                canGlide = true;
            }
        }

        animSpeed = Mathf.Lerp(animSpeed, tgtAnimSpeed, Time.deltaTime * 10.0f); // Smooth out changes in target speed
        // GameManager's SpeedAdd is added to the flight speed, so LinearVelocity, which
        // BatBehaviour reads, includes it.
        linear_velocity = (speed + GameManager.Instance.SpeedAdd) * transform.forward;
        transform.position += linear_velocity * Time.deltaTime;


    }

    void OnEnable()
    {
        // Re-seeding the smoothed rate and angles from the current transform keeps re-enabling
        // from snapping to stale values.
        velocity = Vector2.zero;
        Vector3 rotation_euler = transform.localEulerAngles;
        // A Euler x above 180 is turned into a negative pitch before clamping; for example, 350
        // becomes -10.
        if (rotation_euler.x >= 180f) rotation_euler.x -= 360f;
        // rotation.y is later applied directly as Euler x, so it takes the pitch as it is; the
        // order flip matches that use.
        rotation_euler.x = ClampVerticalAngle(rotation_euler.x);
        rotation = new Vector2(rotation_euler.y, rotation_euler.x);
    }

    void OnLookAround(InputValue inputVal)
    {
        // Zeroing while paused or stopped keeps the last stick value from steering after play
        // resumes.
        if(GameManager.IsRunning && !IngameMenu.IsPaused)
        {
            input = inputVal.Get<Vector2>();
        }
        else
        {
            input = Vector2.zero;
        }
        
    }

    void OnEmit(InputValue inputVal)
    {
        if(IngameMenu.IsPaused)
        {
            // Pausing cancels any charge in progress.
            echoChargeStart = -1;
            return;
        }

        if(GameManager.Instance.State == GameManager.GAMESTATE.WAITING) // Another way to start
        {
            if(hideOnStartObject != null)
                hideOnStartObject.SetActive(false);
            GameManager.Instance.Begin();
        }

        if(!GameManager.IsRunning)
            return;

        if(inputVal.Get<float>() > 0.5f) // Pressed
        {
            echoChargeStart = Time.timeSinceLevelLoad;
        }
        else // Released
        {
            // A release without a recorded press, such as one pressed while paused, sees an
            // EchoCharge of 0 and emits at minAmplitude.
            EmitSound(Mathf.Lerp(minAmplitude, maxAmplitude, EchoCharge));
            echoChargeStart = -1;
        }
    }

    void OnFast(InputValue inputVal) {
        if(GameManager.IsRunning && !IngameMenu.IsPaused)
        {
            // Analog inputs count as held from 0.2 upward.
            moveFast = inputVal.Get<float>() >= 0.2;
        }
        else
        {
            moveFast = false;
        }
    }

    void OnSlow(InputValue inputVal) {
        if(GameManager.IsRunning && !IngameMenu.IsPaused)
        {
            moveSlow = inputVal.Get<float>() >= 0.2;
        }
        else
        {
            moveSlow = false;
        }
    }

    float ClampVerticalAngle(float angle)
    {
        return Mathf.Clamp(angle, -maxVerticalAngleFromHorizon, maxVerticalAngleFromHorizon);
    }

    void EmitSound(float amplitude)
    {
        // The integer Random.Range excludes its upper bound, so the index can reach every
        // AudioSource found in Awake.
        int idx = Random.Range(0, batSounds.Length);
        batSounds[idx].pitch = Random.Range(.8f, 1.2f);
        batSounds[idx].Play();

        // The sound's velocity is the forward direction times the default speed, not the current
        // speed.
        Sound sound = new Sound(emitLocation.position, transform.forward * move_defaultSpeed, frequency, amplitude);
        // Listeners receive the Sound by ref before SoundSource does, so any changes they make
        // reach Emit.
        OnWaveEmitted?.Invoke(ref sound);
        soundSource.Emit(ref sound);
    }
}
