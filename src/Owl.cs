/*
 * Steers one owl each frame: it turns toward its aim point at a capped rate and always moves
 * forward. While overrideTarget is set it aims ahead of the chased position and scales both rates
 * by distance from the origin and the player's speed. Touching an object tagged bat reports the
 * owl to GameManager.
 */
using System;
using UnityEngine;

public class Owl : MonoBehaviour{
    public float speed = 1;
    public float rotSpeed = 1;
    public Vector3 target;
    public bool overrideTarget;
    public Vector3 targetOverride;
    public Vector3 targetOverrideHeading;
    private float prediction_fac;
    private PC_Movement player_script;
  
    void Start() {
        // Integer Range excludes the max, so this is 0 or 1: some owls lead the target and the
        // rest aim straight at it.
        prediction_fac = UnityEngine.Random.Range(0, 2);
        player_script = GameObject.FindObjectOfType<PC_Movement>();
    }
    
    void Update() {
        Vector3 dir = target;
        
        float fac;
        if (overrideTarget){
            float dist = (targetOverride - transform.position).magnitude;
            // The lead is the smaller of 2·log10(dist/2) and dist/2; at dist 200 that is min(4,
            // 100) = 4 units ahead.
            dir = targetOverride + (Mathf.Min(2 * Mathf.Log10(dist / 2), dist / 2)) * prediction_fac * targetOverrideHeading;
        }
        
        if (overrideTarget){
            Vector3 playerPosition = targetOverride;
            // Example: at horizontal distance 600 from the origin and combined speed 25, fac = (1
            // + 1) · 1 = 2, doubling both turn and flight rates.
            fac = (Mathf.Sqrt(playerPosition.x * playerPosition.x + playerPosition.z * playerPosition.z) / 600.0f + 1) * (player_script.CurrentSpeed + GameManager.Instance.SpeedAdd) / 25.0f;
        }
        else fac = 1;
        // The guard avoids LookRotation on a zero vector when the owl is exactly at its aim point.
        if(dir != transform.position) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir - transform.position, Vector3.up), rotSpeed * Time.deltaTime * 100 * fac);
        transform.position += transform.forward * Time.deltaTime * speed * 100 * fac;
    }

    void OnTriggerEnter(Collider other) {
        if(other.CompareTag("bat")){
            GameManager.Instance.Owled(this);
        }
    }
}
