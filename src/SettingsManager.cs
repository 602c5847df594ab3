/*
 * Owns the persistent player settings. A single surviving instance loads settings.json from the
 * persistent data folder during Awake and creates the file with defaults if it is absent. It keeps
 * the result in the static currentSettings, and SaveSettings writes them back.
 * UpdateAudioMixerValue converts the stored linear volumes into mixer decibel values.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Audio;

public class SettingsManager : MonoBehaviour {
    public static SettingsManager Instance { get; private set; }

    public static Settings currentSettings;

    string path;

    [SerializeField] AudioMixer audioMixer = null;

    private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
        } else {
            Instance = this;
            path = Application.persistentDataPath + Path.AltDirectorySeparatorChar + "settings.json";
            DontDestroyOnLoad(gameObject);

            // Loading in Awake sets currentSettings before any Start in the same scene load reads
            // it, such as SettingsPanel's.
            LoadSettings();
        }
    }

    private void Start() {
        UpdateAudioMixerValue();
    }

    public void UpdateAudioMixerValue() {
        if (!audioMixer) {
            Debug.LogError("AudioMixer not set");
            return;
        }
        // Maps volume 0..1 to -80..0 dB along a square-root curve; e.g. 0.25 gives (1 - 0.5) * -80
        // = -40 dB, 1 gives 0 dB and 0 gives -80 dB.
        float desiredVol = (1 - Mathf.Sqrt(currentSettings.volume)) * -80;
        float desiredVolMusic = (1 - Mathf.Sqrt(currentSettings.volumeMusic)) * -80;
        // The mixer must expose parameters named MasterVolume and MusicVolume; SetFloat returns
        // false for unknown names, and that result is ignored here.
        audioMixer.SetFloat("MasterVolume", desiredVol);
        audioMixer.SetFloat("MusicVolume", desiredVolMusic);
    }

    public void SaveSettings() {
        Debug.Log("Saving settings at '" + path + "'");

        string json = JsonUtility.ToJson(currentSettings);

        // StreamWriter creates or overwrites the file; the using block flushes and closes it
        // before returning.
        using (StreamWriter writer = new StreamWriter(path)) {
            writer.Write(json);
        }
    }

    private void LoadSettings() {
        if (!File.Exists(path)) {
            Debug.Log("Settings nonexistant, creating new at '" + path + "'");
            currentSettings = new Settings();
            // After writing the defaults, execution falls through and reads the file back, so
            // currentSettings always ends as the deserialized copy.
            SaveSettings();
        }

        Debug.Log("Loading settings at '" + path + "'");

        using (StreamReader reader = new StreamReader(path)) {
            currentSettings = JsonUtility.FromJson<Settings>(reader.ReadToEnd());
        }
    }
}
