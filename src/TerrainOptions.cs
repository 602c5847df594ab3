/*
 * Serializable terrain generation settings; Grass reads terrainSizeMultiplier and scales it by
 * 100, 50 and 100 to get the terrain's world extents.
 */
using UnityEngine;

[System.Serializable]
public class TerrainOptions {
    public bool generateRandomSeed = false;
    public uint seed = 0;
    public Vector3 terrainSizeMultiplier = Vector3.one;
    public Vector3 terrainResolution = new Vector3(200, 50, 200);
    public Vector2Int heightmapResolution = new Vector2Int(512, 512);
    public uint checkTerrainHeightCenterSize = 4;
}
