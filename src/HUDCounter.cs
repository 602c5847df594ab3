/*
 * Writes one GameManager value into a TextMeshPro text every frame. The static helpers format
 * counts, rates and times, and the serialized choice selects which value is shown.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class HUDCounter : MonoBehaviour
{
    TextMeshProUGUI tmpro;
    [SerializeField]
    ShowValue val;

    public enum ShowValue { Prey, Flies, Bugs, Moths, Prey_Per_Minute, AlreadyEaten, SpeedrunAmount, Calories, MaxCalories, PlayTime, PlayTimeAccurate, TimeRemaining }

    /// <summary>
    /// With no GameManager the result is an empty string.
    /// </summary>
    public static string GetShowValueResult(ShowValue sv, GameManager gm)
    {
        if (gm == null)
            return "";

        switch (sv)
        {
            case ShowValue.Prey:
                return gm.Prey.ToString();
            case ShowValue.Flies:
                return gm.Flies.ToString();
            case ShowValue.Bugs:
                return gm.Bugs.ToString();
            case ShowValue.Moths:
                return gm.Moths.ToString();
            // For example, 30 prey after 120 seconds gives 30 / 2 = 15 prey per minute.
            case ShowValue.Prey_Per_Minute:
                // At an elapsed time of 0, before a round starts, the rate is 0.
                return FormatFloat(gm.GetElapsedTime() > 0 ? gm.Prey / (gm.GetElapsedTime() / 60f) : 0);
            case ShowValue.AlreadyEaten:
                return gm.GetAlreadyEaten().ToString();
            case ShowValue.SpeedrunAmount:
                return gm.GetSpeedrunAmount().ToString();
            case ShowValue.Calories:
                // Calorie values are printed as raw floats, without FormatFloat.
                return gm.calories.ToString();
            case ShowValue.MaxCalories:
                return gm.maxCalories.ToString();
            case ShowValue.PlayTime:
                return FormatTime(gm.GetElapsedTime());
            case ShowValue.PlayTimeAccurate:
                return FormatTimeAccurate(gm.GetElapsedTime());
            case ShowValue.TimeRemaining:
                Debug.LogError("Currently no End Time existing");
                return "";
            default:
                return "";
        }
    }

    public static string FormatTime(float seconds)
    {
        // A value of -1 is treated as zero time.
        if (seconds == -1)
            return FormatTime(0);

        System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
        // Times of an hour or more show hours and minutes, so 3725 seconds reads "1h 02"; shorter
        // times show minutes and seconds, so 125 reads "2:05".
        if (time.Hours > 0)
            return string.Format("{0:D}h {1:D2}", time.Hours, time.Minutes);
        return string.Format("{0:D}:{1:D2}", time.Minutes, time.Seconds);
    }

    public static string FormatTimeAccurate(float seconds)
    {
        if (seconds == -1)
            return FormatTimeAccurate(0);

        System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
        if (time.Hours > 0)
            return string.Format("{0:D}h {1:D2}:{2:D2}.{3:D3}", time.Hours, time.Minutes, time.Seconds, time.Milliseconds);
        // Adds milliseconds; for example, 65.25 seconds reads "1:05.250".
        return string.Format("{0:D}:{1:D2}.{2:D3}", time.Minutes, time.Seconds, time.Milliseconds);
    }

    /// <summary>
    /// Truncates rather than rounds, keeping fewer decimals as the value grows: 3.14159 gives
    /// "3.141" and 123.9 gives "123". The Replace call forces a dot where the current culture uses
    /// a decimal comma.
    /// </summary>
    public static string FormatFloat(float f)
    {
        if (f < 1)
            return (Mathf.Floor(f * 10_000) / 10_000).ToString().Replace(',', '.');
        if (f < 10)
            return (Mathf.Floor(f * 1_000) / 1_000).ToString().Replace(',', '.');
        if (f < 100)
            return (Mathf.Floor(f * 100) / 100).ToString().Replace(',', '.');

        return Mathf.Floor(f).ToString();
    }

    void Awake()
    {
        tmpro = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        GameManager gm = GameManager.Instance;
        if (gm == null) return;

        tmpro.text = GetShowValueResult(val, gm);
    }
}
