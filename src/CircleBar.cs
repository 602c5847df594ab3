/*
 * Drives a radial UI Image from the GameManager every frame and places two bloom images at the two
 * ends of the filled arc. Update picks the fill source from the serialized mode. UpdateCircle runs
 * once at Start and afterwards only when the fill differs from lastFillAmount, which it records
 * itself. In time mode Update only logs an error and leaves the fill unchanged.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CircleBar : MonoBehaviour
{
    [SerializeField]
    Image maincircle;
    [SerializeField]
    Image endBloom, endBloom2;
    [SerializeField]
    ShowValue valueType;

    public enum ShowValue { TimeRemaining, ScoreRemaining, CaloriesRemaining }

    void Start()
    {
        UpdateCircle();
    }

    float lastFillAmount;

    // Update is called once per frame
    void Update()
    {
        switch (valueType)
        {
            case ShowValue.TimeRemaining:
                Debug.LogError("Currently no End Time existing");
                break;
            case ShowValue.ScoreRemaining:
                if (GameManager.Instance != null)
                {
                    // The float cast avoids integer division; for example, 30 points of a
                    // 100-point target gives 0.3 rather than 0.
                    maincircle.fillAmount = (float)GameManager.Instance.GetAlreadyEaten() / GameManager.Instance.GetSpeedrunAmount();
                }
                break;
            case ShowValue.CaloriesRemaining:
                if (GameManager.Instance != null)
                {
                    maincircle.fillAmount = GameManager.Instance.calories / GameManager.Instance.maxCalories;
                }
                break;
        }

        // Comparing against the last applied fill means the blooms are repositioned only when the
        // arc actually changed.
        if(lastFillAmount != maincircle.fillAmount)
        {
            UpdateCircle();
        }
    }

    void UpdateCircle()
    {
        // Blooms appear only for a partial arc; an empty or full circle has no visible ends to
        // mark.
        if (maincircle.fillAmount>0 && maincircle.fillAmount<1)
        {
            endBloom.gameObject.SetActive(true);
            endBloom2.gameObject.SetActive(true);
            endBloom2.color = endBloom.color = maincircle.color * 2;

            // The two blooms are mirrored opposite to each other, and the mirroring flips with the
            // fill direction so each one faces along the arc.
            endBloom.transform.localScale = new Vector3(maincircle.fillClockwise ? -1 : 1f, 1, 1);
            endBloom2.transform.localScale = new Vector3(maincircle.fillClockwise ? 1 : -1f, 1, 1);

            // The first bloom sits at the fill origin and does not move as the fill changes.
            float rot1 = RotationFromFillOrigin(maincircle.fillOrigin);

            endBloom.transform.localRotation = Quaternion.Euler(Vector3.forward * (rot1));

            // The second bloom is offset by the swept angle; for example, a clockwise fill of 0.25
            // adds -90 degrees to the origin rotation.
            float rot2 = (maincircle.fillClockwise ? -1 : 1) * (maincircle.fillAmount * 360);
            endBloom2.transform.localRotation = Quaternion.Euler(Vector3.forward * (rot1 + rot2));
        }
        else
        {
            endBloom.gameObject.SetActive(false);
            endBloom2.gameObject.SetActive(false);
        }

        lastFillAmount = maincircle.fillAmount;
    }

    float RotationFromFillOrigin(int fillOrigin)
    {
        // Each origin step adds a quarter turn to a base of 180; origin 0 gives 180 and origin 1
        // gives 270.
        return 180 + fillOrigin * 90;
    }
}
