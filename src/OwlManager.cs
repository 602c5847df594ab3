/*
 * Spawns owlAmount owls evenly on a circle of owlRadius and each frame moves their targets around
 * that circle, so they fly around it together. When the bat is more than 125 units above the
 * terrain's origin or more than maxHeight above the estimated ground, a warning level rises and
 * every owl chases the bat's position and heading. Otherwise the level falls and the chase is
 * cleared. The level is passed to the bat's warning display each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OwlManager : MonoBehaviour{
    public OwlSettings owlSettings;

    public float maxHeight = 14;
    public float warnIncrease = 0.3f;
    public float warnDecrease = 3f;
    List<OwlRef> owls = new List<OwlRef>();
    GameObject bat;
    MarchingCubesBasic terrain;

    float warnLevel;

    private Tuple<Vector3, Vector3> targetOverride;

    public Tuple<Vector3, Vector3> TargetOverride {
        get => targetOverride;
        set{
            targetOverride = value;
            foreach (var r in owls){
                // The all-zero position is the no-chase value that Update sends.
                if (value.Item1.x == 0 && value.Item1.y == 0 && value.Item1.z == 0)
                    r.owlRef.overrideTarget = false;
                else r.owlRef.overrideTarget = true;
                r.owlRef.targetOverride = value.Item1;
                r.owlRef.targetOverrideHeading = value.Item2;
            }
        }
    }

    float radialSpeed;
    float radialOffset;
  
    void Start(){
        bat = GameObject.Find("Bat_Enhanced_Prefab");
        terrain = GameObject.FindObjectOfType<MarchingCubesBasic>();

        // Angular speed is linear speed over radius: speed 2 on radius 50 gives 0.04, which is 4
        // radians per second after the ×100 in Update.
        radialSpeed = owlSettings.owlSpeed / owlSettings.owlRadius;

        for(int i = 0; i < owlSettings.owlAmount; i++){
            // Even spacing: with 4 owls the angles are 0, π/2, π and 3π/2, plus the current
            // offset.
            float rad = (float)i / owlSettings.owlAmount * 2 * Mathf.PI + radialOffset;
            Vector3 spawnPos = new Vector3(Mathf.Cos(rad), 0, Mathf.Sin(rad)) * owlSettings.owlRadius + transform.position;
            // Tangent to the circle in the direction of rising angle, which is the way the targets
            // rotate.
            Vector3 spawnDir = new Vector3(-Mathf.Sin(rad), 0, Mathf.Cos(rad));
            var owl = Instantiate(owlSettings.owl, spawnPos, Quaternion.LookRotation(spawnDir, Vector3.up), transform);
            owls.Add(new OwlRef(owl, owl.GetComponent<Owl>()));
            // Gives each owl a speed within ±10% of owlSpeed.
            owls[owls.Count-1].owlRef.speed = owlSettings.owlSpeed * UnityEngine.Random.Range(0.9f, 1.1f);
            owls[owls.Count-1].owlRef.rotSpeed = owlSettings.maneuverability;
        }
    }
    
    void Update(){
        radialOffset += radialSpeed * Time.deltaTime * 100;
        // Owls are indexed by list position in spawn order, so owlAmount must not exceed the
        // number spawned in Start.
        for(int i = 0; i < owlSettings.owlAmount; i++){
            float rad = (float)i / owlSettings.owlAmount * 2 * Mathf.PI + radialOffset;
            Vector3 spawnPos = new Vector3(Mathf.Cos(rad), 0, Mathf.Sin(rad)) * owlSettings.owlRadius + transform.position + terrain.transform.position;
            owls[i].owlRef.target = spawnPos;
        }
        var pos = bat.transform.position;
        if (GameManager.IsRunning && (pos.y > 125f + terrain.transform.position.y ||
            pos.y > terrain.getHeightEstimate(pos.x, pos.z) + maxHeight)){
            // The level climbs at warnIncrease per second and drains at warnDecrease per second;
            // with the defaults it takes about 3.3 s to reach 1 and 0.33 s to clear.
            warnLevel = Mathf.MoveTowards(warnLevel, 1, warnIncrease * Time.deltaTime);
            TargetOverride = new Tuple<Vector3, Vector3>(pos, bat.transform.forward);
        }
        else{
            warnLevel = Mathf.MoveTowards(warnLevel, 0, warnDecrease * Time.deltaTime);
            TargetOverride = new Tuple<Vector3, Vector3>(Vector3.zero, Vector3.zero);
        }
        BatBehaviour.Instance.owlWarning.SetWarning(warnLevel);
    }

    [System.Serializable]
    public class OwlSettings{
        public GameObject owl;
        public int owlAmount;
        public float owlRadius;
        public float owlSpeed;
        public float maneuverability;
    }

    public class OwlRef{
        public GameObject self;
        public Owl owlRef;

        public OwlRef(GameObject self, Owl owlRef){
            this.self = self;
            this.owlRef = owlRef;
        }
    }
}
