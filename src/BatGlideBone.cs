/*
 * Adds a small yaw wobble to a wing bone after animation, up to 10 degrees either way, taken from
 * Perlin noise at a random per-bone offset and scaled by BatBehaviour.GlideJitter.
 */
using UnityEngine;

public class BatGlideBone : MonoBehaviour
{
    [SerializeField] bool invert;
    private float perlin_x;
    void Start()
    {
        perlin_x = Random.Range(-1000f, 1000f);
    }
 
    private void LateUpdate()
    {
        Quaternion q = Quaternion.AngleAxis((Mathf.PerlinNoise(perlin_x, Time.timeSinceLevelLoad * 8) * 2 - 1) * 10 * (invert? -1:1) * BatBehaviour.GlideJitter, Vector3.up);
        transform.localRotation *= q;
    }
}
