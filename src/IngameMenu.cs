/*
 * Runs the in-game pause menu. Pause and Unpause flip a shared static flag, show or hide the
 * canvas group, lower or restore one audio mixer fader, and switch cursor lock and UI focus. Time
 * stands at zero while paused. After Unpause, and on enable when TimeRampAtStart is set, Update
 * raises Time.timeScale along the timeRamp curve over timeRampDuration real seconds, never below
 * minimumTimeRampScale, and then snaps it to 1. MenuButton turns one input into unpausing, closing
 * the open submenu or pausing. Restart and quit start a FadeInOut fade and load a scene when its
 * fade-out event fires.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class IngameMenu : MonoBehaviour{
    #pragma warning disable 0649

    [SerializeField] CanvasGroup canvasGroup;
    [SerializeField] GameObject menuFocusObject;
    [SerializeField] private string menuSceneName = "MenuScene";
    [SerializeField] private string gameSceneName = "DemoScene";

    /// <summary>
    /// Checked in list order, and only the first button whose object is active in the hierarchy
    /// gets clicked, so the order decides which submenu closes when several are open.
    /// </summary>
    [SerializeField] System.Collections.Generic.List<Button> submenuBackButtons;
    /// <summary>
    /// Candidates for gamepad focus when nothing is selected; the first active one in list order is
    /// selected.
    /// </summary>
    [SerializeField] System.Collections.Generic.List<Button> onGamepadSelectButtons;
    [SerializeField] GameObject hudDisableWhilePaused;
    
    // How quickly to go back to full time after unpausing.
    [SerializeField] private float timeRampDuration = 1f;
    
    /// <summary>
    /// Sampled with ramp progress from 0 to 1 as input; its output becomes Time.timeScale, floored
    /// at minimumTimeRampScale.
    /// </summary>
    [SerializeField] private AnimationCurve timeRamp;
    [SerializeField] private float minimumTimeRampScale = 0.01f;
    [SerializeField] private bool TimeRampAtStart = true;

    [SerializeField] private AudioMixer mixer;
    [SerializeField] private float pauseVolume;
    [SerializeField] private string volumeFaderName = "MuteInEndscreen";
    /// <summary>
    /// Fader level in decibels, read from the mixer in Awake and written back on unpause and before
    /// scene loads.
    /// </summary>
    private float defaultVolume;
    
    #pragma warning restore 0649
    
    private bool isTimeRamping; // Is true while pause ended but time is ramping.
    private float pauseEndTimeReal; // When the pause has ended.
    /// <summary>
    /// Static, so every instance and all readers of IsPaused share one flag; Awake resets it
    /// because a static value outlives scene loads.
    /// </summary>
    private static bool isPaused;
    public static bool IsPaused {
        get => isPaused;
    }

    void Awake(){
        isPaused = false;
        SetCanvasGroupVisibility(false);
        if (!TimeRampAtStart)
            pauseEndTimeReal = -(timeRampDuration + 1f);
        
        // Captures the unpaused fader level before any pause changes it, since Unpause and the
        // scene-load callbacks restore this value.
        mixer.GetFloat(volumeFaderName, out defaultVolume);
    }
    
    void OnEnable(){
        if (TimeRampAtStart){
            // Starts the same ramp Unpause uses, so the scene opens at minimumTimeRampScale and
            // eases up to full speed.
            pauseEndTimeReal = Time.realtimeSinceStartup;
            isTimeRamping = true;
            Time.timeScale = minimumTimeRampScale;
        }
    }

    void Update(){
        // The ramp is held while paused so it cannot override the zero time scale; real time is
        // used because scaled time barely advances at a tiny time scale.
        if (!IsPaused && isTimeRamping){
            var passedTime = Time.realtimeSinceStartup - pauseEndTimeReal;
            if (passedTime <= timeRampDuration){
                // Example: with timeRampDuration 1 and 0.25 s passed, the curve is sampled at
                // 0.25; a curve output of 0.004 would be raised to the 0.01 floor.
                Time.timeScale = Mathf.Max(timeRamp.Evaluate(passedTime / timeRampDuration), minimumTimeRampScale);
            }
            else{
                isTimeRamping = false;
                Time.timeScale = 1f;
            }
        }
    }

    void OnApplicationFocus(bool hasFocus){
        // Losing window focus during a running game pauses automatically; other game states are
        // left alone.
        if (!hasFocus && GameManager.Instance.State == GameManager.GAMESTATE.RUNNING)
            Pause();
    }
    
    void SetCanvasGroupVisibility(bool isVisible){
        if (canvasGroup == null) return;

        if (isVisible){
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
        else{
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
    }

    public void MenuButton(bool isBackButton = false){
        // Ignored unless the game is running, so the button does nothing on end screens or in
        // other states.
        if (!GameManager.IsRunning) return;

        if (IsPaused){
            // An active main pause page means no submenu is open, so the button resumes play;
            // otherwise it backs out of the first active submenu.
            if (menuFocusObject.activeInHierarchy){
                Unpause();
            }
            else{
                foreach (var button in submenuBackButtons){
                    if (button.gameObject.activeInHierarchy){
                        button.onClick.Invoke();
                        break;
                    }
                }
            }
        }
        else if (!isBackButton)
            Pause();
    }
    
    public void Pause(){
        // The early return keeps repeated calls from lowering the audio again or resetting focus.
        if (isPaused)
            return;
        
        isPaused = true;
        
        hudDisableWhilePaused?.SetActive(false);
        SetCanvasGroupVisibility(true);

        // pauseVolume is treated as 0 to 1 and mapped to decibels: 1 gives 0 dB, 0 gives -80 dB,
        // and 0.25 gives (1 - 0.5) * -80 = -40 dB.
        mixer.SetFloat(volumeFaderName, (1f - Mathf.Sqrt(pauseVolume)) * -80f);
        
        Time.timeScale = 0f;
        EventSystem.current.SetSelectedGameObject(menuFocusObject);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void Unpause(){
        if (!isPaused)
            return;
        
        isPaused = false;
        
        hudDisableWhilePaused?.SetActive(true);
        SetCanvasGroupVisibility(false);
        
        mixer.SetFloat(volumeFaderName, defaultVolume);

        // Restarts the ramp from now at the minimum scale rather than 0, so game time starts
        // moving at once.
        pauseEndTimeReal = Time.realtimeSinceStartup;
        isTimeRamping = true;
        Time.timeScale = minimumTimeRampScale;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // Clearing the selection lets OnGamepadANY pick a default button again on the next pause.
        EventSystem.current.SetSelectedGameObject(null);
    }
    
    public void OnGamepadANY(){
        if (IsPaused && EventSystem.current.currentSelectedGameObject == null){
            foreach (var button in onGamepadSelectButtons){
                if (button.gameObject.activeInHierarchy){
                    button.Select();
                    break;
                }
            }
        }
    }

    public void PlayButton(){
        Unpause();
    }
    
    
    public void RestartButton(){
        // Removing before adding keeps at most one copy of this listener registered, even if the
        // button is pressed again before the fade ends.
        FadeInOut.Instance.OnFullFadedOut.RemoveListener(RestartButtonFadeFinished);
        FadeInOut.Instance.OnFullFadedOut.AddListener(RestartButtonFadeFinished);
        FadeInOut.Instance.FadeOutScene();
        
        FadeInOut.KillAllControls();
    }
    /// <summary>
    /// Runs when FadeInOut raises OnFullFadedOut after RestartButton.
    /// </summary>
    void RestartButtonFadeFinished(){
        SceneManager.LoadScene(gameSceneName);
        
        // Set the volume back up in case this is cancelled, in which case the scene should never be unloaded.
        mixer.SetFloat(volumeFaderName, defaultVolume);
    }
    
    public void QuitButton(){
        FadeInOut.Instance.OnFullFadedOut.RemoveListener(QuitButtonFadeFinished);
        FadeInOut.Instance.OnFullFadedOut.AddListener(QuitButtonFadeFinished);
        FadeInOut.Instance.FadeOutScene();
        
        FadeInOut.KillAllControls();
    }

    void QuitButtonFadeFinished(){
        SceneManager.LoadScene(menuSceneName);
        
        // Set the volume back up in case this is cancelled, in which case the scene should never be unloaded.
        mixer.SetFloat(volumeFaderName, defaultVolume);
    }
}
