/*
 * Serializable settings for foliage placement. FoliageOptions holds an optional material that
 * overrides asset materials and an array of FoliageLayer entries. Each layer gives a spawn cap, an
 * exclusion radius around the origin, height limits, slope tolerance values and the prefabs to
 * place.
 */
using UnityEngine;

[System.Serializable]
public class FoliageIntrinsics {
    /// <summary>
    /// Min(0) clamps these only when they are edited in the inspector; values assigned from code
    /// are not clamped.
    /// </summary>
    [Min(0)] public float tolerance = 0;
    [Min(0)] public float toleranceIncreaseOnFail = 0.1f;
    [Min(0)] public float maxTolerance = 0.1f;
}

[System.Serializable]
public class FoliageOptions {
    [Tooltip("Override any materials in assets with this")]
    public Material treeMaterial;

    public FoliageLayer[] layers;
}

[System.Serializable]
public class FoliageLayer {
    public string name;

    [Tooltip("The maximum amount of objects which will be spawned")] [Min(0)]
    public int count = 0;

    [Tooltip("Keep the origin free of objects within this distance")] [Min(0)]
    public float exclusionDistance = 0;

    [Tooltip("The maximum height of the foliage in this layer")] [Min(0)]
    public float maxObjectHeight = 0;
    [Tooltip("The maximum height which these objects will touch (using Max Object Height)")] [Min(0)]
    public float maxSpawnHeight = 0;

    public FoliageIntrinsics slopeBehavior;

    public GameObject[] objects;
}
