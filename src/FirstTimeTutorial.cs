/*
 * Routes menu panels around a one-time tutorial. PlayButton sends the player to the tutorial if
 * the saved setting asks for it, and otherwise to the play panel. HowToPlayFinishButton clears and
 * saves that setting. It then returns to the play panel when the tutorial was reached through
 * Play, and to the main panel otherwise. isShowingFirstTimeTutorial carries that choice from the
 * first call to the second.
 */
using UnityEngine;

public class FirstTimeTutorial : MonoBehaviour
{
    [SerializeField]
    private GameObject mainPanel;
    [SerializeField]
    private GameObject playPanel;
    [SerializeField]
    private GameObject tutorialPanel;
    [SerializeField]
    private GameObject tutorialPanelLast;
    [SerializeField]
    private UnityEngine.UI.Button playPanelSelectButton;
    [SerializeField]
    private UnityEngine.UI.Button tutorialSelectButton;
    [SerializeField]
    private UnityEngine.UI.Button mainPanelSelectButton;

    /// <summary>
    /// This is true only while a tutorial opened through PlayButton is in progress; it is reset
    /// when the tutorial finishes.
    /// </summary>
    public bool isShowingFirstTimeTutorial = false;

    public void PlayButton()
    {        
        if(SettingsManager.currentSettings.showFirstTimeTutorial)
        {
            isShowingFirstTimeTutorial = true;
            tutorialPanel.SetActive(true);
            mainPanel.SetActive(false);
            // Each panel switch selects a button so keyboard and gamepad navigation have a focused
            // starting point.
            tutorialSelectButton.Select();
        }        
        else
        {
            playPanel.SetActive(true);
            mainPanel.SetActive(false);
            playPanelSelectButton.Select();
        }
    }

    public void HowToPlayFinishButton()
    {
        if(SettingsManager.currentSettings.showFirstTimeTutorial)
        {
            // The flag is cleared and saved once, so every later press of Play goes straight to
            // the play panel.
            SettingsManager.currentSettings.showFirstTimeTutorial = false;
            SettingsManager.Instance.SaveSettings();
        }
        // A tutorial opened from the menu rather than from Play leads back to the main panel
        // instead of into play setup.
        if (isShowingFirstTimeTutorial)
        {
            playPanel.SetActive(true);
            tutorialPanelLast.SetActive(false);
            playPanelSelectButton.Select();
        }
        else
        {
            mainPanel.SetActive(true);
            tutorialPanelLast.SetActive(false);
            mainPanelSelectButton.Select();            
        }
        isShowingFirstTimeTutorial = false;
    }
}
