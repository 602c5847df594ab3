/*
 * Fades a full-screen overlay Image between its color and transparent, using coroutines timed in
 * real seconds. It raises OnFullFadedIn or OnFullFadedOut when a fade completes. A fade-in can
 * start on its own at Start. The static KillAllControls removes every PlayerInput and the current
 * EventSystem.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class FadeInOut : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField, Tooltip("Fades the scene in automatically when it is loaded")]
    private bool fadeInAtLoad = false;
    [SerializeField, Min(0)]
    private float fadeInTime = 1f;
    [SerializeField, Min(0)]
    private float fadeOutTime = 1f;
    [SerializeField]
    private Color overlayColor = Color.black;

    [Header("References")]
    [SerializeField]
    private Image overlay;

    [Header("Events")]
    public UnityEvent OnFullFadedIn = new UnityEvent();
    public UnityEvent OnFullFadedOut = new UnityEvent();

    /// <summary>
    /// Set in Awake with no duplicate check, so the last FadeInOut to wake is the one referenced.
    /// </summary>
    public static FadeInOut Instance;

    private void Awake()
    {
        // Init singleton
        Instance = this;
    }

    private void Start()
    {
        if(fadeInAtLoad)
        {
            FadeInScene();
        }
    }

    /// <summary>
    /// Starts a fading-in animation of a scene
    /// </summary>
    public void FadeInScene()
    {
        StartCoroutine(FadeInCoroutine());        
    }

    /// <summary>
    /// Starts a fading-out animation of a scene
    /// </summary>
    public void FadeOutScene()
    {
        StartCoroutine(FadeOutCoroutine());
    }

    /// <summary>
    /// Performs fade-in over time
    /// </summary>
    /// <returns>An enumerator for unity coroutines</returns>
    IEnumerator FadeInCoroutine()
    {        
        // The overlay is shown at full color at once, so the scene starts hidden before the fade
        // begins.
        overlay.gameObject.SetActive(true);
        overlay.color = overlayColor;

        // Waiting one frame before reading the start time keeps the frame the fade was started in
        // out of its duration.
        yield return null;

        // Real time is used, so the fade still runs when Time.timeScale is zero.
        var startTime = Time.realtimeSinceStartup;

        while(Time.realtimeSinceStartup < startTime + fadeInTime)
        {
            // Progress runs from 0 toward 1; after 0.5 seconds of a 1-second fade it is 0.5.
            var value = (Time.realtimeSinceStartup - startTime) / fadeInTime;

            overlay.color = Color.Lerp(overlayColor, Color.clear, value);

            yield return null;
        }

        // The loop exits before progress reaches 1, so the final color is set here. A fade time of
        // 0 skips the loop entirely and lands here directly.
        overlay.color = Color.clear;
        // Only the fade-in hides the overlay again; the fade-out leaves it active and opaque.
        overlay.gameObject.SetActive(false);
        OnFullFadedIn.Invoke();
    }

    /// <summary>
    /// Performs fade-out over time
    /// </summary>
    /// <returns>An enumerator for unity coroutines</returns>
    IEnumerator FadeOutCoroutine()
    {
        overlay.gameObject.SetActive(true);
        overlay.color = Color.clear;

        yield return null;

        var startTime = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup < startTime + fadeOutTime)
        {
            var value = (Time.realtimeSinceStartup - startTime) / fadeOutTime;

            overlay.color = Color.Lerp(Color.clear, overlayColor, value);

            yield return null;
        }

        overlay.color = overlayColor;
        OnFullFadedOut.Invoke();
    }    

    /// <summary>
    /// Destroy all player inputs (This is not reversible in this scene)
    /// </summary>
    public static void KillAllControls()
    {
        Debug.Log("non-reversibly killing all inputs, are recreated if present in new scene");

        foreach(PlayerInput input in PlayerInput.all)
        {
            // Destroy removes the PlayerInput component itself, not its GameObject.
            Destroy(input);
        }

        // This requires a current EventSystem to exist.
        Destroy(EventSystem.current.gameObject);
    }
}
