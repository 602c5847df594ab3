/*
 * Fills an Image from the parent PC_Movement's EchoCharge and tints it from a start color toward a
 * color that blinks between two end shades. The random phase in fixedOffset keeps several bars
 * from blinking in sync.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class EchoChargeBar : MonoBehaviour
{
    [SerializeField]
    Color StartColor = Color.black * .1f;
    [SerializeField]
    Color EndColor = Color.white * .6f;
    [SerializeField]
    Color EndBlinkColor = Color.white * .7f;

    [SerializeField]
    bool useLinearScale = true;

    Image image;
    PC_Movement pc;

    [SerializeField]
    float blinkSpeed;

    float fixedOffset;

    void Awake()
    {
        image = GetComponent<Image>();
        pc = GetComponentInParent<PC_Movement>();

        fixedOffset =  Random.Range(0f, blinkSpeed);
    }

    void Update()
    {
        // Squaring the charge makes the bar grow slowly at first; a charge of 0.5 fills only 0.25.
        image.fillAmount = Mathf.Pow(pc.EchoCharge,2);

        // The squared sine swings between 0 and 1, and it completes one blink every 1/blinkSpeed
        // seconds.
        float blinkDelta = Mathf.Abs(
                                Mathf.Pow(Mathf.Sin(
                                    (fixedOffset + Time.time) * blinkSpeed * Mathf.PI), 2));

        Color fullColor = Color.Lerp(EndColor, EndBlinkColor, blinkDelta);
        // useLinearScale chooses between tinting by the raw charge and tinting by the squared
        // fill.
        image.color = Color.Lerp(StartColor, fullColor, useLinearScale ? pc.EchoCharge : image.fillAmount);
    }
}
