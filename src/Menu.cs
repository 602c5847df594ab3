/*
 * Main menu actions. Play fades out through FadeInOut and loads playSceneName when the fade
 * completes. Quit exits the application. The menu button clicks the first active submenu back
 * button, and gamepad input focuses the first active default button when nothing is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Menu : MonoBehaviour{
    #pragma warning disable 0649
    [SerializeField] private string playSceneName = "DemoScene";
    [SerializeField] List<Button> submenuBackButtons;
    [SerializeField] List<Button> onGamepadSelectButtons;
    #pragma warning restore 0649

    public void PlayButton(){
        // Removing before adding keeps a single registration even if Play is pressed repeatedly.
        FadeInOut.Instance.OnFullFadedOut.RemoveListener(PlayButtonFadeFinished);
        FadeInOut.Instance.OnFullFadedOut.AddListener(PlayButtonFadeFinished);
        FadeInOut.Instance.FadeOutScene();
            
        FadeInOut.KillAllControls();
    }

    void PlayButtonFadeFinished(){
        SceneManager.LoadScene(playSceneName);
    }

    public void QuitButton(){
        Application.Quit();
    }
    
    public void MenuButton(){
        foreach (var button in submenuBackButtons){
            if (button.gameObject.activeInHierarchy){
                button.onClick.Invoke();
                break;
            }
        }
    }
    
    public void OnGamepadANY(){
        // Acts only when nothing is selected, so an existing gamepad focus is kept.
        if (EventSystem.current.currentSelectedGameObject == null){
            foreach (var button in onGamepadSelectButtons){
                if (button.gameObject.activeInHierarchy){
                    button.Select();
                    break;
                }
            }
        }
    }
}
