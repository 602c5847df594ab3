/*
 * Serializable player preferences, saved to and loaded from JSON by SettingsManager; the field
 * initializers are the defaults for a new file.
 */
using UnityEngine;

[System.Serializable]
public class Settings {
    public bool invertYMouse = false;
    public bool invertYController = false;
    public bool showFirstTimeTutorial = true;
    public bool speedRampUp = true;
    public float sensitivity = 0.4f;
    public float controllerSensitivity = 10f;
    public float volume = 1.0f;
    public float volumeMusic = 1.0f;
}
