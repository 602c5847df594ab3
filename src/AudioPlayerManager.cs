/*
 * Keeps one persistent instance: the first to wake becomes Instance and survives scene loads, and
 * later copies destroy their own GameObject.
 */
using UnityEngine;

public class AudioPlayerManager : MonoBehaviour {
    public static AudioPlayerManager Instance { get; private set; }
   private void Awake() {
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
        } else {
            Instance = this;
            DontDestroyOnLoad(this);
        }
    }
}
