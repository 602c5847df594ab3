/*
 * Reports a crash to GameManager when a foliage-tagged collider enters this trigger while the game
 * runs.
 */
using UnityEngine;

public class CollisionBehaviour : MonoBehaviour
{

    private void OnTriggerEnter(Collider other)
    {
        if(GameManager.IsRunning && other.CompareTag("foliage"))
        {
            GameManager.Instance.Crashed();
        }
    }
}
