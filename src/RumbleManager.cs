/*
 * Plays timed gamepad vibration patterns that fade linearly to zero. Rumble records the start time
 * plus the intensity and duration for each motor. Update then interpolates each motor from those
 * values toward zero every frame until both reach zero. Rumble does nothing unless the last
 * reported input came from a gamepad. While a rumble is running, only the same pattern or one
 * listed later can replace it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RumbleManager : MonoBehaviour {
    public static RumbleManager Instance { get; private set; }

    private bool isUsingGamepad = false;
    private bool isRumbling = false;

    /// <summary>
    /// Declaration order is meaningful: AllowRumble compares enum values, so members listed later
    /// outrank earlier ones.
    /// </summary>
    public enum RUMBLEPATTERN {
        Minimal,
        Slight,
        High,
        Max_Short,
        Max_Long
    }

    private RUMBLEPATTERN currentPattern;
    private float startTime;
    private float startIntensityHigh;
    private float startIntensityLow;
    private float durationHigh;
    private float durationLow;

    public void Rumble(RUMBLEPATTERN pattern) {
        if (!isUsingGamepad) return;
        if (!AllowRumble(pattern)) return;

        // Uses unscaled real time, so the fade continues while Time.timeScale is zero.
        startTime = Time.realtimeSinceStartup;
        isRumbling = true;
        currentPattern = pattern;

        switch (pattern) {
            case RUMBLEPATTERN.Minimal:
                startIntensityHigh = 0.3f;
                startIntensityLow = 0.0f;
                durationHigh = 0.5f;
                durationLow = 0.0f;
                break;
            case RUMBLEPATTERN.Slight:
                startIntensityHigh = 1.0f;
                startIntensityLow = 0.0f;
                durationHigh = 0.6f;
                durationLow = 0.0f;
                break;
            case RUMBLEPATTERN.High:
                startIntensityHigh = 0.7f;
                startIntensityLow = 0.7f;
                durationHigh = 0.6f;
                durationLow = 0.5f;
                break;
            case RUMBLEPATTERN.Max_Short:
                startIntensityHigh = 1.0f;
                startIntensityLow = 1.0f;
                durationHigh = 0.4f;
                durationLow = 0.4f;
                break;
            case RUMBLEPATTERN.Max_Long:
                startIntensityHigh = 1.0f;
                startIntensityLow = 1.0f;
                durationHigh = 1.5f;
                durationLow = 1.5f;
                break;
        }
    }

    private bool AllowRumble(RUMBLEPATTERN pattern) {
        if (!isRumbling) return true;
        // E.g. while High is running, Slight is rejected, Max_Short is accepted, and High itself
        // restarts from full strength.
        return pattern >= currentPattern;
    }

    public void OnNonGamepadANY() {
        isUsingGamepad = false;
    }

    public void OnGamepadANY() {
        isUsingGamepad = true;
    }

    void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
        } else {
            Instance = this;
            DontDestroyOnLoad(this);
        }
    }

    void Update() {
        // Null when no gamepad is connected; the ?. calls below then skip the motors while the
        // timing still advances.
        var device = Gamepad.current;

        if (isRumbling) {
            // Lerp clamps t to 0..1; e.g. Minimal at 0.25 s gives 0.3 halfway to 0, which is 0.15.
            // For a motor with duration 0, any positive elapsed time divides to infinity, which
            // clamps to the end value 0.
            float intensityHigh = Mathf.Lerp(startIntensityHigh, 0.0f, (Time.realtimeSinceStartup - startTime) / durationHigh);
            float intensityLow = Mathf.Lerp(startIntensityLow, 0.0f, (Time.realtimeSinceStartup - startTime) / durationLow);
            // Both values reach exactly 0 once the elapsed time passes the longer duration,
            // because of the clamping; the motors are then stopped and the flag is cleared.
            if (intensityHigh == 0.0f && intensityLow == 0.0f) {
                isRumbling = false;
                device?.SetMotorSpeeds(0, 0);
                return;
            }

            // SetMotorSpeeds takes the low-frequency motor first and the high-frequency motor
            // second.
            device?.SetMotorSpeeds(intensityLow, intensityHigh);
        }
    }


    void OnDestroy() {
        StopRumble();
    }

    public void StopRumble() {
        isRumbling = false;
        // Stops the current gamepad's motors at once, whether or not gamepad input is active.
        Gamepad.current?.SetMotorSpeeds(0, 0);
    }


}
