/*
 * Binds the settings sliders to SettingsManager.currentSettings. Start copies the stored values
 * into the sliders without firing their change callbacks. Each change handler writes its value
 * into the shared settings and marks them dirty, and OnDisable saves to disk once if anything
 * changed. Volume changes go to the audio mixer immediately.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour {

    bool settingsChanged = false;

    [SerializeField] Slider sensitivitySlider;
    [SerializeField] Slider controllerSensitivitySlider;
    [SerializeField] Slider invertVerticalSlider;
    [SerializeField] Slider volumeSlider;
    [SerializeField] Slider volumeSliderMusic;

    private void Start() {
        if (!SettingsManager.Instance) {
            Debug.LogError("Settings Manager missing!");
            return;
        }

        Settings settings = SettingsManager.currentSettings;

        // SetValueWithoutNotify keeps the handlers below from running, which would otherwise mark
        // unchanged settings dirty.
        sensitivitySlider.SetValueWithoutNotify(settings.sensitivity);
        controllerSensitivitySlider.SetValueWithoutNotify(settings.controllerSensitivity);
        // The slider acts as a toggle: 1 means inverted and 0 means normal. Only the controller
        // flag is read because the handler keeps both flags equal.
        invertVerticalSlider.SetValueWithoutNotify(settings.invertYController ? 1 : 0);
        volumeSlider.SetValueWithoutNotify(settings.volume);
        volumeSliderMusic.SetValueWithoutNotify(settings.volumeMusic);
    }

    private void OnDisable() {
        if (settingsChanged) {
            // Saving here writes at most once each time the panel closes, not on every slider
            // step.
            SettingsManager.Instance?.SaveSettings();
            settingsChanged = false;
        }
    }

    public void OnSettingChangedSensitivity(float value) {
        if (!IsValidChangeEvent(sensitivitySlider)) return;
        SettingsManager.currentSettings.sensitivity = value;
        settingsChanged = true;
    }

    public void OnSettingChangedControllerSensitivity(float value) {
        if (!IsValidChangeEvent(controllerSensitivitySlider)) return;
        SettingsManager.currentSettings.controllerSensitivity = value;
        settingsChanged = true;
    }

    public void OnSettingChangedInvertVertical(float value) {
        if (!IsValidChangeEvent(invertVerticalSlider)) return;
        SettingsManager.currentSettings.invertYController = value != 0;
        // Mouse inversion always follows controller inversion, so this one slider drives both.
        SettingsManager.currentSettings.invertYMouse = SettingsManager.currentSettings.invertYController;
        settingsChanged = true;
    }

    public void OnSettingChangedVolume(float value) {
        if (!IsValidChangeEvent(volumeSlider)) return;
        SettingsManager.currentSettings.volume = value;
        // Pushes the new level to the mixer right away, while the slider is still being dragged.
        SettingsManager.Instance.UpdateAudioMixerValue();
        settingsChanged = true;
    }

    public void OnSettingChangedVolumeMusic(float value) {
        if (!IsValidChangeEvent(volumeSliderMusic)) return;
        SettingsManager.currentSettings.volumeMusic = value;
        SettingsManager.Instance.UpdateAudioMixerValue();
        settingsChanged = true;
    }

    bool IsValidChangeEvent(Slider s) {
        // Returns true for any slider, so the guards in the handlers never skip an update.
        return true;
    }

}
