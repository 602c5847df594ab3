/*
 * Emits test sounds from the object's position with a fixed velocity and a random frequency and
 * amplitude drawn from the inspector ranges. With auto off, each press of the 1 key emits one
 * sound in Update. With auto on, a coroutine started in OnEnable emits one sound, waits a random
 * interval and repeats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[AddComponentMenu("Sound/Test Sound Source", 10)]
public class TestSoundSource : MonoBehaviour
{
    [Header("Wave Settings")]
    [SerializeField, Range(0, 1)]
    private float minFrequency = 0;
    [SerializeField, Range(0, 1)]
    private float maxFrequency = 1;

    [SerializeField, Range(0, 10)]
    private float minAmplitude = 0;
    [SerializeField, Range(0, 10)]
    private float maxAmplitude = 2;

    [SerializeField]
    private Vector3 linear_velocity = Vector3.zero;

    [Header("Auto Emit")]
    [SerializeField]
    private bool auto = false;

    /// <summary>
    /// The wait in seconds between pulses is drawn anew each cycle; the defaults give 1 to 2
    /// seconds.
    /// </summary>
    [SerializeField, Range(0, 10)]
    private float minPulseFreq = 1;
    [SerializeField, Range(0, 10)]
    private float maxPulseFreq = 2;

    private SoundSource noiseSource;
    private Coroutine pulseCoroutine;

    /// <summary>
    /// Each enable starts a new loop and stops the one before it, which disabling the component
    /// does not stop.
    /// </summary>
    private void OnEnable()
    {
        noiseSource = GetComponent<SoundSource>();
        if (auto)
        {
            if (pulseCoroutine != null) StopCoroutine(pulseCoroutine);
            pulseCoroutine = StartCoroutine(PulseLoop());
        }
    }

    private void Update()
    {
        // Keyboard.current is null when no keyboard is connected.
        if(!auto && UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.digit1Key.wasPressedThisFrame)
        {
            // auto is checked each frame, so turning it off at runtime enables the key at once,
            // while turning it on only starts the loop at the next OnEnable.
            Sound s = new Sound(transform.position,
                                linear_velocity,
                                Random.Range(minFrequency, maxFrequency),
                                Random.Range(minAmplitude, maxAmplitude));

            noiseSource.Emit(ref s);
        }
    }

    private IEnumerator PulseLoop()
    {
        // After the component is disabled, the loop finishes its current wait and then ends at
        // this check without emitting again; deactivating the GameObject stops it at once.
        while (enabled)
        {
            Sound s = new Sound(transform.position,
                                linear_velocity,
                                Random.Range(minFrequency, maxFrequency),
                                Random.Range(minAmplitude, maxAmplitude));

            noiseSource.Emit(ref s);

            yield return new WaitForSeconds(Random.Range(minPulseFreq, maxPulseFreq));
        }
    }
}
