/*
 * Plays a whoosh at a random pitch between 0.8 and 1.2, with a slight rumble, when a
 * foliage-tagged collider enters this trigger during the game; both are skipped while the whoosh
 * is still playing.
 */
using UnityEngine;

public class CloseToTree : MonoBehaviour
{
    [SerializeField] AudioSource WhooshSound;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "foliage"&&GameManager.IsRunning)
        {
            if (!WhooshSound.isPlaying)
            {
                WhooshSound.pitch = Random.Range(0.8f, 1.2f);
                WhooshSound.Play();

                // Rumble
                RumbleManager.Instance.Rumble(RumbleManager.RUMBLEPATTERN.Slight);
            }
        }
    }

}
