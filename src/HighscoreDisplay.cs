/*
 * Reloads saved statistics each time the object is enabled and writes one summary per game mode
 * into text fields. UpdateScores loads persistence, then hands each mode's results and its
 * inspector-set format string to GetScoreString. GetScoreString averages time, insects eaten and
 * score, then fills the string's numbered placeholders. Only speedrun counts successful games
 * alone and gets a success rate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class HighscoreDisplay : MonoBehaviour
{
    [TextArea(2, 5)]
    [SerializeField]
    private string stringSpeedrun;
    [TextArea(2, 5)]
    [SerializeField]
    private string stringAllYouCanEat;
    [TextArea(2, 5)]
    [SerializeField]
    private string stringDoNotStarve;

    [SerializeField]
    private TextMeshProUGUI displaySpeedrun;
    [SerializeField]
    private TextMeshProUGUI displayAllYouCanEat;
    [SerializeField]
    private TextMeshProUGUI displayDoNotStarve;

    void OnEnable()
    {
        UpdateScores();
    }

    public void UpdateScores()
    {
        Persistence.Load();
        // The null-conditional lets a display stay unassigned; that mode's text is then skipped.
        displaySpeedrun?.SetText(GetScoreString(Persistence.Statistics.speedrunStats, stringSpeedrun, true));
        displayAllYouCanEat?.SetText(GetScoreString(Persistence.Statistics.allyoucaneatStats, stringAllYouCanEat));
        displayDoNotStarve?.SetText(GetScoreString(Persistence.Statistics.donotstarveStats, stringDoNotStarve));
    }

    private string GetScoreString(Statistics.GamemodeStats gamemodeStats, string formatString, bool onlyOnSuccess = false)
    {
        float timeSum = 0;
        float eatenSum = 0;
        float scoreSum = 0;
        float gamesCounted = 0;
        foreach (Statistics.GameResult result in gamemodeStats.results)
        {
            // causeOfEnd is stored as a string, so it is compared against the enum value's name.
            if (onlyOnSuccess && result.causeOfEnd != GameManager.GAMESTATE.SUCCESS.ToString())
                continue;

            timeSum += result.time;
            eatenSum += result.flies + result.beetles + result.moths;
            scoreSum += result.score;
            gamesCounted++;
        }

        // With no counted games this returns early, before dividing by zero, and the display shows
        // blank text.
        if (gamesCounted == 0)
            return "";

        timeSum /= gamesCounted;
        eatenSum /= gamesCounted;
        scoreSum /= gamesCounted;
        // Example: 3 successes out of 4 results gives 100 * 3 / 4 = 75.
        float successRate = onlyOnSuccess ? (100 * gamesCounted / gamemodeStats.results.Count) : 0;

        string averageTime = HUDCounter.FormatTimeAccurate(timeSum);
        string averageScore = HUDCounter.FormatFloat(scoreSum);
        string averageEaten = HUDCounter.FormatFloat(eatenSum);
        string gamesAmount = HUDCounter.FormatFloat(gamesCounted);
        string successAmount = HUDCounter.FormatFloat(successRate);
        string fastestTime = HUDCounter.FormatTimeAccurate(gamemodeStats.fastest);
        string slowestTime = HUDCounter.FormatTimeAccurate(gamemodeStats.slowest);
        string highestScore = gamemodeStats.highestScore.ToString();

        // Placeholders {0} to {7} follow this argument order, from average time to highest score.
        return string.Format(formatString, averageTime, averageScore, averageEaten, gamesAmount, successAmount, fastestTime, slowestTime, highestScore);
    }
}
