/*
 * Shows the other object only while a round is running in one of the listed game modes. It hides
 * the object at start and whenever a round ends, driven by the GameManager's OnBegin and OnEnd
 * events.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameStateVisibility : MonoBehaviour
{    
    [SerializeField]
    List<GameManager.GameMode> activeStates;
    [SerializeField]
    GameObject other;
    void Start()
    {
        // Hiding immediately keeps the object invisible until the first Begin.
        OnEnd();
        GameManager.Instance.OnBegin += OnBegin;
        GameManager.Instance.OnEnd += OnEnd;
    }

    private void OnDestroy()
    {
        GameManager.Instance.OnBegin -= OnBegin;
        GameManager.Instance.OnEnd -= OnEnd;
    }

    void OnBegin()
    {        
        if (other != null && GameManager.Instance != null)
        {
            // Visibility depends on the static mode, which is read here at the moment the round
            // begins.
            other.SetActive(activeStates.Contains(GameManager.Mode));
        }
    }

    void OnEnd()
    {
        other.SetActive(false);
    }
}
