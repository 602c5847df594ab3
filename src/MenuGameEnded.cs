/*
 * Shows the end-of-game screen at most once per instance. Awake keeps a single static Instance,
 * hides every mode-specific object and the menu, and reads the mixer fader. Trigger shows the
 * objects for the current GameManager.Mode, fires the event for the end state, starts a real-time
 * volume fade toward muteVolume and frees the cursor. Play and Quit are ignored for
 * blockedInteractionSecondsRealtime after Trigger unless mouse input clears the wait. When the
 * fade-out completes they stop the volume fade, load a scene and restore the fader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class MenuGameEnded : MonoBehaviour{
    #pragma warning disable 0649
    
    /// <summary>
    /// Per-mode settings; Trigger uses the first entry whose gameMode matches and ignores any later
    /// entries for the same mode.
    /// </summary>
    [Serializable]
    class GameModeObject {
        public GameManager.GameMode gameMode;
        public List<GameObject> gameObjects;
        public UnityEvent endEvent;
        public UnityEvent failByCrashEvent;
        public UnityEvent failByOtherEvent; // owl, starve
    }
    
    [SerializeField] private string playSceneName = "DemoScene";
    [SerializeField] private string menuSceneName = "MenuScene";
    /// <summary>
    /// Set by Trigger and never cleared, so the end screen is set up only once.
    /// </summary>
    private bool triggered;
    private float triggeredTime;
    /// <summary>
    /// Period after Trigger during which Play and Quit do nothing, measured in real time so a
    /// paused or slowed time scale doesn't stretch it.
    /// </summary>
    [SerializeField] private float blockedInteractionSecondsRealtime = 2;
    
    [SerializeField] private GameObject menuObject;
    [SerializeField] private GameObject menuFocusObject;

    [SerializeField] List<GameModeObject> gameModeObjects;

    [SerializeField] List<Button> onGamepadSelectButtons;

    [SerializeField] UnityEvent failByOwlEvent;

    [Header("Audio")]
    [SerializeField] AudioMixer mixer;
    [SerializeField] float muteVolume;
    [SerializeField] string volumeFaderName = "MuteInEndscreen";
    [SerializeField] float volumeFadeTime = 1;
    private float defaultVolume;
    private Coroutine volumeFadeCoroutine;
    #pragma warning restore 0649
    
    public static MenuGameEnded Instance { get; private set; }

    void Awake(){
        // A second instance destroys only this component, not its GameObject, and leaves the
        // existing Instance in place.
        if (Instance != null && Instance != this){
            Destroy(this);
            return;
        }
        Instance = this;
        
        var canvasGroup = GetComponent<CanvasGroup>();
        // With the CanvasGroup component disabled its settings have no effect; raycast blocking
        // and interactable are preset to true for when it is enabled.
        canvasGroup.enabled = false;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.interactable = true;
        
        foreach (var modeObject in gameModeObjects)
            foreach (var obj in modeObject.gameObjects)
                obj.SetActive(false);
        
        menuObject.SetActive(false);

        // Stores the unmuted fader level in decibels; VolumeFade starts from it and the scene-load
        // callbacks restore it.
        mixer.GetFloat(volumeFaderName, out defaultVolume);
    }

    public void OnGamepadANY(){
        if (triggered && EventSystem.current.currentSelectedGameObject == null){
            foreach (var button in onGamepadSelectButtons){
                if (button.gameObject.activeInHierarchy){
                    button.Select();
                    break;
                }
            }
        }
    }

    public void OnMouseANY(){
        if (triggered){
            // Zero puts the wait in the past: 0 + 2 is below realtimeSinceStartup once more than 2
            // s have passed since startup, so the buttons respond at once.
            triggeredTime = 0; // make interactable again
        }
    }
    
    public void PlayButton(){
        // Example: triggered at 30 s with the default 2 s wait, clicks are ignored until real time
        // passes 32 s.
        if (triggeredTime + blockedInteractionSecondsRealtime < Time.realtimeSinceStartup){
            FadeInOut.Instance.OnFullFadedOut.RemoveListener(PlayButtonFadeFinished);
            FadeInOut.Instance.OnFullFadedOut.AddListener(PlayButtonFadeFinished);
            FadeInOut.Instance.FadeOutScene();
            
            FadeInOut.KillAllControls();
        }
    }
    
    void PlayButtonFadeFinished(){
        // Stops the fade so it cannot overwrite the restored fader level.
        StopCoroutine(volumeFadeCoroutine);
        SceneManager.LoadScene(playSceneName);
        
        // Set the volume back up in case this is cancelled, in which case the scene should never be unloaded.
        mixer.SetFloat(volumeFaderName, defaultVolume);
    }
    
    public void QuitButton(){
        if (triggeredTime + blockedInteractionSecondsRealtime < Time.realtimeSinceStartup){
            FadeInOut.Instance.OnFullFadedOut.RemoveListener(QuitButtonFadeFinished);
            FadeInOut.Instance.OnFullFadedOut.AddListener(QuitButtonFadeFinished);
            FadeInOut.Instance.FadeOutScene();
            
            FadeInOut.KillAllControls();
        }
    }

    void QuitButtonFadeFinished(){
        StopCoroutine(volumeFadeCoroutine);
        SceneManager.LoadScene(menuSceneName);
        
        // Set the volume back up in case this is cancelled, in which case the scene should never be unloaded.
        mixer.SetFloat(volumeFaderName, defaultVolume);
    }
    
    public void Trigger(){
        if (triggered)
            return;
        triggered = true;

        // get corresponding section and enable it
        foreach (var modeObject in gameModeObjects){
            if (modeObject.gameMode == GameManager.Mode){
                foreach (var gobj in modeObject.gameObjects)
                    gobj.SetActive(true);
                
                // SUCCESS maps to endEvent, CRASHED to failByCrashEvent, and both OWLED and
                // STARVED to failByOtherEvent; any other state fires nothing.
                switch (GameManager.Instance.State){
                    case GameManager.GAMESTATE.SUCCESS:
                        modeObject.endEvent?.Invoke();
                        break;
                    case GameManager.GAMESTATE.CRASHED:
                        modeObject.failByCrashEvent?.Invoke();
                        break;
                    case GameManager.GAMESTATE.OWLED:
                        modeObject.failByOtherEvent?.Invoke();
                        break;
                    case GameManager.GAMESTATE.STARVED:
                        modeObject.failByOtherEvent?.Invoke();
                        break;
                }
                break;
            }
        }
        
        // Fires in addition to the mode's own event, whether or not any mode entry matched.
        if (GameManager.Instance.State == GameManager.GAMESTATE.OWLED)
            failByOwlEvent?.Invoke();

        triggeredTime = Time.realtimeSinceStartup;
        
        menuObject?.SetActive(true);
        volumeFadeCoroutine = StartCoroutine(VolumeFade());

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        EventSystem.current.SetSelectedGameObject(menuFocusObject);
    }

    private IEnumerator VolumeFade(){
        // Reverses SetVolume's mapping to get a 0 to 1 level: -20 dB gives (1 - 0.25)^2 = 0.5625,
        // and 0 dB gives 1.
        float defaultVolume01 = Mathf.Pow(1f - this.defaultVolume / -80, 2);
        // Counts down in unscaled time so the fade still runs when Time.timeScale is 0; the Lerp
        // factor falls from 1 to 0, moving from the default level to muteVolume.
        for (float time = volumeFadeTime; time >= 0f; time -= Time.unscaledDeltaTime){
            SetVolume(Mathf.Lerp(muteVolume, defaultVolume01, time / volumeFadeTime));
            yield return null;
        }
        // The loop can exit before time reaches exactly 0, so this final step lands on muteVolume.
        SetVolume(muteVolume);
    }
    
    private void SetVolume(float vol01){
        // The floor keeps the square root defined; an input of 0 becomes about -79.99 dB.
        vol01 = Mathf.Max(0.00000001f, vol01);
        // Square-root curve: 1 maps to 0 dB, 0.25 to -40 dB, and values near 0 to about -80 dB.
        var vol = (1f - Mathf.Sqrt(vol01)) * -80f;
        mixer.SetFloat(volumeFaderName, vol);
    }
}
