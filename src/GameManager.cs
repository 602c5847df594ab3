/*
 * Runs one round per scene as a singleton, moving from WAITING to RUNNING through Begin and then
 * to exactly one end state. Ate counts prey by type, adds capped calories, and checks the speedrun
 * target. Update drains calories in the do-not-starve mode. Each end path raises its own event and
 * then calls End, which stops the clock and raises OnEnd. End also records the result into the
 * Persistence statistics for the current mode, saves them, and opens the end menu two real seconds
 * later. Mode is static, so it carries over from the scene that chose it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public delegate void GameEvent();
    /// <summary>
    /// OnBegin is raised by Begin. OnEnd is raised by End, after the specific end-state event.
    /// </summary>
    public event GameEvent OnBegin;
    public event GameEvent OnEnd;
    public event GameEvent OnSuccess;
    public event GameEvent OnCrashed;
    public event GameEvent OnStarved;
    public delegate void GameEventOwl(Owl owl);
    public event GameEventOwl OnOwled;

    [Header("Speedrun Settings")]
    [SerializeField] int speedrunAmount = 100;
    [SerializeField] int flyPoints = 1;
    [SerializeField] int beetlePoints = 2;
    [SerializeField] int mothPoints = 5;

    [Header("Don't Starve Settings")]
    [Min(0)]
    public float maxCalories = 100;

    [SerializeField, Min(0)]
    float flyCalories = 5;
    [SerializeField, Min(0)]
    float beetleCalories = 10;
    [SerializeField, Min(0)]
    float mothCalories = 30;

    [Header("Debug")]
    [SerializeField]
    private bool canCrash = true;


    /// <summary>
    /// Singleton reference to a gamemanager, this will be set in Awake
    /// </summary>
    public static GameManager Instance { get; private set; }

    /// <summary>
    /// How many prey have been eaten.
    /// </summary>
    public long Prey { get; set; }

    /// <summary>
    /// The per-type counters feed the points total and the saved results, separately from the
    /// publicly settable Prey total.
    /// </summary>
    private long FlyCounter;
    public long Flies { get => FlyCounter; }

    private long BugCounter;
    public long Bugs { get => BugCounter; }

    private long MothCounter;
    public long Moths { get => MothCounter; }

    /// <summary>
    /// Static storage survives scene loads while the GameManager instance itself is recreated in
    /// each scene.
    /// </summary>
    private static GameMode gamemode = GameMode.NONE;
    public static GameMode Mode
    {
        get { return gamemode; }
        set
        {
            // Instance is checked first because IsRunning reads Instance.State.
            if (Instance != null && IsRunning)
            {
                Debug.LogError("Tried to set the game mode while a game was running");
                return;
            }

            gamemode = value;
        }
    }

    public enum GameMode { NONE, ALL_YOU_CAN_EAT, SPEEDRUN, DO_NOT_STARVE }

    // Calories are amount until starvation

    GAMESTATE gameState = GAMESTATE.WAITING;
    public GAMESTATE State => gameState;

    public enum GAMESTATE { WAITING, RUNNING, SUCCESS, CRASHED, OWLED, STARVED }

    /// <summary>
    /// A binary to see if a game is currently going
    /// </summary>
    public static bool IsRunning => Instance.State == GAMESTATE.RUNNING;

    [System.NonSerialized]
    public float calories;

    void Awake()
    {
        // Singleton behaviour (gamemanager is not persistant across scenes)
        if (Instance != null && Instance != this)
        {
            // Only this duplicate component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }

        Instance = this;
    }

    [SerializeField]
    GameMode defaultGameMode = GameMode.ALL_YOU_CAN_EAT;
    [SerializeField]
    bool forceTestInEditor = false;

    /// <summary>
    /// Resets all values and loads the persisted data
    /// </summary>
    void Start()
    {
        // Init defaults
        Prey = FlyCounter = BugCounter = MothCounter = 0;
        calories = maxCalories;

        // Check if Mode is set
        if (Mode == GameMode.NONE)
        {
            // An unset mode is only logged; start-up continues.
            Debug.LogError("Invalid gamemode", this);
        }

        // Statistics are loaded here so that End can add to them later.
        Persistence.Load();
    }

    void Update()
    {
        if (gamemode == GameMode.DO_NOT_STARVE && IsRunning)
        {
            // One calorie drains per second of scaled time, so with 100 calories and no food the
            // player starves after 100 seconds.
            calories -= Time.deltaTime;
            if (calories <= 0)
            {
                // Starved leaves the RUNNING state, so this check cannot fire twice.
                Starved();
            }
        }
    }

    void CheckSpeedrunWin()
    {
        if (gamemode != GameMode.SPEEDRUN) return;
        // With a target of 100 points, twenty moths at 5 points each end the run.
        if (IsRunning && GetAlreadyEaten() >= speedrunAmount)
            Success();
    }

    /// <summary>
    /// Starts the game
    /// </summary>
    public void Begin()
    {
        gameState = GAMESTATE.RUNNING;
        // The round clock uses scaled Time.time, unlike the real-time delay before the end menu.
        startTime = Time.time;
        OnBegin?.Invoke();
    }

    /// <summary>
    /// Triggers a PREY increment and sends
    /// state to success when speedrun is reached
    /// </summary>
    public void Ate(PreyType type)
    {
        Prey++;
        // A type not listed still raises Prey but adds no calories, points or type count.
        switch (type)
        {
            case PreyType.Fly:
                // Gains are capped at the maximum; 98 calories plus a 5-calorie fly gives 100.
                calories = Mathf.Min(calories + flyCalories, maxCalories);
                FlyCounter++;
                break;
            case PreyType.Bug:
                calories = Mathf.Min(calories + beetleCalories, maxCalories);
                BugCounter++;
                break;
            case PreyType.Moth:
                calories = Mathf.Min(calories + mothCalories, maxCalories);
                MothCounter++;
                break;
        }
        // The win check runs after the counters are updated, so the prey that reaches the target
        // counts.
        CheckSpeedrunWin();
    }

    /// <summary>
    /// Sends the state to success and ends the game
    /// </summary>
    public void Success()
    {
        gameState = GAMESTATE.SUCCESS;
        OnSuccess?.Invoke();
        End();
    }

    /// <summary>
    /// Sends the state to crashed and ends the game
    /// </summary>
    public void Crashed()
    {
        if (!canCrash) return;
        gameState = GAMESTATE.CRASHED;
        // Requires a RumbleManager instance in the scene.
        RumbleManager.Instance.Rumble(RumbleManager.RUMBLEPATTERN.Max_Long);
        OnCrashed?.Invoke();
        End();
    }

    public void Owled(Owl owl)
    {
        gameState = GAMESTATE.OWLED;
        OnOwled?.Invoke(owl);
        End();
    }

    // Starved
    public void Starved()
    {
        gameState = GAMESTATE.STARVED;
        OnStarved?.Invoke();
        End();
    }

    float startTime, endTime;

    // End current game
    void End()
    {
        // Storing endTime freezes GetElapsedTime at the moment the round ended.
        endTime = Time.time;
        OnEnd?.Invoke();
        // OnEnd listeners run before the statistics are updated and saved.
        UpdateHighScores();

        StartCoroutine(EndTriggerMenu());
    }

    IEnumerator EndTriggerMenu()
    {               
        // The real-time wait holds even if the time scale was set to zero when the round ended.
        yield return new WaitForSecondsRealtime(2);
        if (MenuGameEnded.Instance == null)
        {
            Debug.LogError("MenuGameEnded Instance not found");
            yield break;
        }
        MenuGameEnded.Instance.Trigger();
    }

    void UpdateHighScores()
    {        
        Statistics.GamemodeStats timingobject = null;
        switch (Mode)
        {
            case GameMode.ALL_YOU_CAN_EAT:
                timingobject = Persistence.Statistics.allyoucaneatStats;
                break;
            case GameMode.SPEEDRUN:
                timingobject = Persistence.Statistics.speedrunStats;
                break;
            case GameMode.DO_NOT_STARVE:
                timingobject = Persistence.Statistics.donotstarveStats;
                break;
        }

        // Every ended round updates these records, whatever caused it to end.
        timingobject.slowest = Mathf.Max(timingobject.slowest, GetElapsedTime());
        timingobject.fastest = Mathf.Min(timingobject.fastest, GetElapsedTime());
        timingobject.played++;
        // The stored score is the point total cast to int, not the prey count.
        timingobject.highestScore = Mathf.Max(timingobject.highestScore, (int)GetAlreadyEaten());

        timingobject.results.Add
        (
            new Statistics.GameResult
            {
                time = GetElapsedTime(),
                score = (int)GetAlreadyEaten(),                
                flies = (int)Flies,
                beetles = (int)Bugs,
                moths = (int)Moths,

                causeOfEnd = State.ToString()
            }
        );

        // Statistics are written to storage once per ended round.
        Persistence.Save();
    }

    public float GetElapsedTime()
    {
        // Before Begin the elapsed time is 0, which also keeps derived rates at 0.
        if (State == GAMESTATE.WAITING)
            return 0;

        if (IsRunning)
        {
            return Time.time - startTime;
        }
        else
        {
            return endTime - startTime;
        }
    }

    public long GetAlreadyEaten()
    {
        // Points are a weighted sum; 3 flies, 2 beetles and 1 moth give 3 + 4 + 5 = 12.
        return Flies * flyPoints + Bugs * beetlePoints + Moths * mothPoints;
    }

    public int GetSpeedrunAmount()
    {
        return speedrunAmount;
    }

    /// <summary>
    /// T is elapsed time measured in units of nine minutes, and 10T/(T+1) rises from 0 toward 10.
    /// After 9 minutes it gives 5, and after 18 minutes it gives about 6.67. Speedrun mode and a
    /// stopped round both give 0.
    /// </summary>
    public float SpeedAdd
    {
        get
        {
            if (!IsRunning) return 0;
            if (Mode == GameMode.ALL_YOU_CAN_EAT)
            {
                float T = GetElapsedTime() / 60f / 9f;
                return 10 * T / (T + 1);
            }
            if (Mode == GameMode.DO_NOT_STARVE)
            {
                float T = GetElapsedTime() / 60f / 9f;
                return 10 * T / (T + 1);
            }
            return 0;
        }
    }
}
