/*
 * Tints a skinned mesh's material from its original colour toward warnColor as the owl warning
 * level rises, optionally pulsing with a sine-squared blink. SetWarning stores the level and plays
 * the owl sound when the level crosses soundWarnThreshold upward, at most once per
 * minDelayBetweenSounds. Update maps the level through intensityCurve and rumbles once each time
 * the blended intensity rises past rumbleThreshold.
 */
using UnityEngine;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class BatOwlWarning : MonoBehaviour
{
    private SkinnedMeshRenderer rend;
    string colorName = "_MainCol";
    public float currentWarnLevel = 0;

    Color initialColor;

    [SerializeField] Color warnColor;
    [SerializeField] bool blinking = true;
    [SerializeField] float blinkSpeed;
    [SerializeField] AnimationCurve intensityCurve;
    [SerializeField] AudioSource owlSound;
    [SerializeField] float soundWarnThreshold;
    [SerializeField] float minDelayBetweenSounds = 1;
    [SerializeField] bool enableRumble = true;
    [SerializeField] float rumbleThreshold = .2f;
    float fixedOffset;
    float canPlaySoundTime;

    float intensityBefore = 0;

    private void Awake()
    {
        rend = GetComponent<SkinnedMeshRenderer>();
        initialColor = rend.material.GetColor(colorName);
        // A random phase keeps several warning meshes from blinking in unison.
        fixedOffset = Random.Range(0, blinkSpeed);
    }

    public void SetWarning(float val)
    {
        if(currentWarnLevel < soundWarnThreshold && val > soundWarnThreshold && Time.time > canPlaySoundTime)
        {
            owlSound?.Play();
            canPlaySoundTime = Time.time + minDelayBetweenSounds;
        }
        currentWarnLevel = val;
    }

    void Update()
    {
        float intensity = intensityCurve.Evaluate(currentWarnLevel);
        // sin² of (t+offset)*blinkSpeed*π cycles between 0 and 1 with a period of 1/blinkSpeed
        // seconds; for example, blinkSpeed 2 gives two blinks a second.
        float periodicBlinking = blinking ? Mathf.Abs(Mathf.Pow(Mathf.Sin((fixedOffset + Time.time)*blinkSpeed*Mathf.PI), 2)) : 1;
        rend.material.SetColor(colorName, Color.Lerp(initialColor, warnColor, periodicBlinking*intensity));
        // Comparing against last frame's value makes only the rising edge across the threshold
        // rumble.
        if(enableRumble && intensityBefore < rumbleThreshold && periodicBlinking * intensity >= rumbleThreshold)
        {
            RumbleManager.Instance.Rumble(RumbleManager.RUMBLEPATTERN.Minimal);
        }
        intensityBefore = periodicBlinking * intensity;
    }
}
