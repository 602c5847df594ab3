using UnityEngine;

/// <summary>
/// Finds the ground of <see cref="SDF.DefaultSDF"/> inside the terrain box as a height map, moves
/// the terrain so the bat starts in the air, and scatters the foliage layers over the ground.
/// The box is centred on transform.position in x and z, with its bottom at transform.position.y,
/// and its size is terrainSizeMultiplier times 100x50x100; the SDF's origin lies at the box's
/// centre.
/// </summary>
public class MarchingCubesBasic : MonoBehaviour
{
    public TerrainOptions terrainOptions = new TerrainOptions();
    public FoliageOptions foliageOptions = new FoliageOptions();

    /// <summary>
    /// Ground height as a 0..1 fraction of the box height, in the red channel. Texel x runs along
    /// world x, texel y along world z, with the texel centres spread evenly over the box.
    /// </summary>
    public Texture2D HeightMap { get; private set; }

    private const int SpawnTriesPerObject = 10;

    // The same values as HeightMap's red channel, kept at full precision for lookups
    private float[] heights;
    private int heightMapWidth;
    private int heightMapHeight;
    private Vector3 terrainSize;
    private System.Random random;

    private Vector3 Corner => transform.position - new Vector3(terrainSize.x, 0, terrainSize.z) * 0.5f;

    void Start()
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        if (terrainOptions.generateRandomSeed)
        {
            var seedSource = new System.Random();
            terrainOptions.seed = ((uint)seedSource.Next(1 << 16) << 16) | (uint)seedSource.Next(1 << 16);
        }
        random = new System.Random(unchecked((int)terrainOptions.seed));

        terrainSize = Vector3.Scale(terrainOptions.terrainSizeMultiplier, new Vector3(100, 50, 100));

        int resX = Mathf.Max(2, (int)terrainOptions.terrainResolution.x);
        int resZ = Mathf.Max(2, (int)terrainOptions.terrainResolution.z);
        float[] ground = SampleGround(resX, resZ);
        BuildHeightMap(ground, resX, resZ);
        PlaceTerrainBelowStart();
        Debug.Log("Terrain (seed " + terrainOptions.seed + ") generated in " + stopwatch.ElapsedMilliseconds + " ms");

        PlaceFoliage();
    }

    /// <summary>
    /// Estimates the ground's world height under a world position; positions outside the terrain
    /// are clamped to its edge
    /// </summary>
    public float getHeightEstimate(float x, float z)
    {
        Vector3 origin = Corner;
        if (heights == null)
        {
            return origin.y;
        }
        return SampleHeight((x - origin.x) / terrainSize.x, (z - origin.z) / terrainSize.z) * terrainSize.y + origin.y;
    }

    /// <summary>
    /// Finds the ground's height above the box bottom for each column of a resX by resZ grid whose
    /// outer columns lie on the box's sides
    /// </summary>
    private float[] SampleGround(int resX, int resZ)
    {
        int resY = Mathf.Max(1, (int)terrainOptions.terrainResolution.y);
        uint seed = terrainOptions.seed;
        Vector3 scale = terrainOptions.terrainSizeMultiplier;
        Vector3 half = terrainSize * 0.5f;
        float stepY = terrainSize.y / resY;

        float[] ground = new float[resX * resZ];
        for (int z = 0; z < resZ; z++)
        {
            float pz = z / (float)(resZ - 1) * terrainSize.z - half.z;
            for (int x = 0; x < resX; x++)
            {
                float px = x / (float)(resX - 1) * terrainSize.x - half.x;

                // Walk down from the top to the first sample that is inside; a column inside at
                // the top keeps the top, one that never gets inside keeps the bottom.
                float prevY = half.y;
                float prev = SDF.DefaultSDF(px, prevY, pz, seed, scale);
                float surface = prev <= 0 ? half.y : -half.y;
                if (prev > 0)
                {
                    for (int k = 1; k <= resY; k++)
                    {
                        float py = half.y - k * stepY;
                        float value = SDF.DefaultSDF(px, py, pz, seed, scale);
                        if (value <= 0)
                        {
                            // Where the straight line between the two values crosses zero
                            surface = prevY + prev / (prev - value) * (py - prevY);
                            break;
                        }
                        prev = value;
                        prevY = py;
                    }
                }
                ground[z * resX + x] = surface + half.y;
            }
        }
        return ground;
    }

    private void BuildHeightMap(float[] ground, int resX, int resZ)
    {
        heightMapWidth = Mathf.Max(1, terrainOptions.heightmapResolution.x);
        heightMapHeight = Mathf.Max(1, terrainOptions.heightmapResolution.y);
        heights = new float[heightMapWidth * heightMapHeight];
        Color[] colors = new Color[heights.Length];

        for (int ty = 0; ty < heightMapHeight; ty++)
        {
            // Texel centre as a 0..1 fraction of the box, then in ground grid columns
            float gz = (ty + 0.5f) / heightMapHeight * (resZ - 1);
            for (int tx = 0; tx < heightMapWidth; tx++)
            {
                float gx = (tx + 0.5f) / heightMapWidth * (resX - 1);
                float h = Mathf.Clamp01(Bilinear(ground, resX, resZ, gx, gz) / terrainSize.y);
                int i = ty * heightMapWidth + tx;
                heights[i] = h;
                colors[i] = new Color(h, 0, 0, 1);
            }
        }

        HeightMap = new Texture2D(heightMapWidth, heightMapHeight);
        HeightMap.SetPixels(colors);
    }

    /// <summary>
    /// Moves the terrain down (or up) so that the highest ground in the centre square of the height
    /// map lies at the terrain's starting height, which the bat starts above
    /// </summary>
    private void PlaceTerrainBelowStart()
    {
        int maxSide = Mathf.Min(heightMapWidth, heightMapHeight);
        int side = terrainOptions.checkTerrainHeightCenterSize >= maxSide ? maxSide : Mathf.Max(1, (int)terrainOptions.checkTerrainHeightCenterSize);
        int startX = (heightMapWidth - side) / 2;
        int startY = (heightMapHeight - side) / 2;

        float highest = 0;
        for (int ty = startY; ty < startY + side; ty++)
        {
            for (int tx = startX; tx < startX + side; tx++)
            {
                highest = Mathf.Max(highest, heights[ty * heightMapWidth + tx]);
            }
        }

        Vector3 position = transform.position;
        transform.position = new Vector3(position.x, position.y - highest * terrainSize.y, position.z);
    }

    private void PlaceFoliage()
    {
        if (foliageOptions == null || foliageOptions.layers == null)
        {
            return;
        }

        Vector3 origin = Corner;
        float centreX = origin.x + terrainSize.x * 0.5f;
        float centreZ = origin.z + terrainSize.z * 0.5f;

        foreach (FoliageLayer layer in foliageOptions.layers)
        {
            if (layer == null || layer.objects == null || layer.objects.Length == 0)
            {
                continue;
            }
            FoliageIntrinsics slope = layer.slopeBehavior ?? new FoliageIntrinsics();
            float minDistSqr = layer.exclusionDistance * layer.exclusionDistance;

            int placed = 0;
            for (int n = 0; n < layer.count; n++)
            {
                GameObject prefab = layer.objects[random.Next(layer.objects.Length)];
                if (prefab == null)
                {
                    continue;
                }

                float tolerance = slope.tolerance;
                for (int attempt = 0; attempt < SpawnTriesPerObject; attempt++)
                {
                    float u = (float)random.NextDouble();
                    float v = (float)random.NextDouble();
                    float x = origin.x + u * terrainSize.x;
                    float z = origin.z + v * terrainSize.z;
                    float groundHeight = SampleHeight(u, v) * terrainSize.y;

                    float dx = x - centreX;
                    float dz = z - centreZ;
                    bool fits = dx * dx + dz * dz >= minDistSqr
                        && groundHeight + layer.maxObjectHeight <= layer.maxSpawnHeight
                        && Steepness(u, v) <= tolerance;
                    if (!fits)
                    {
                        // Never lowered, even if maxTolerance is below the starting tolerance
                        tolerance = Mathf.Max(tolerance, Mathf.Min(tolerance + slope.toleranceIncreaseOnFail, slope.maxTolerance));
                        continue;
                    }

                    Quaternion rotation = Quaternion.Euler(0, (float)random.NextDouble() * 360f, 0);
                    GameObject obj = Instantiate(prefab, new Vector3(x, origin.y + groundHeight, z), rotation, transform);
                    if (foliageOptions.treeMaterial != null)
                    {
                        foreach (Renderer r in obj.transform.GetComponentsInChildren<Renderer>())
                        {
                            r.material = foliageOptions.treeMaterial;
                        }
                    }
                    placed++;
                    break;
                }
            }
            Debug.Log("Foliage layer " + layer.name + ": placed " + placed + " of " + layer.count);
        }
    }

    /// <summary>
    /// Bilinear height (0..1 of the box height) at a position given as a 0..1 fraction of the box,
    /// clamped to the box's edge
    /// </summary>
    private float SampleHeight(float u, float v)
    {
        return Bilinear(heights, heightMapWidth, heightMapHeight, u * heightMapWidth - 0.5f, v * heightMapHeight - 0.5f);
    }

    /// <summary>
    /// 1 - normal.y of the ground at a 0..1 position in the box: 0 is level, 1 vertical
    /// </summary>
    private float Steepness(float u, float v)
    {
        // Central differences one texel each way
        float du = 1f / heightMapWidth;
        float dv = 1f / heightMapHeight;
        float slopeX = (SampleHeight(u + du, v) - SampleHeight(u - du, v)) * terrainSize.y / (2 * du * terrainSize.x);
        float slopeZ = (SampleHeight(u, v + dv) - SampleHeight(u, v - dv)) * terrainSize.y / (2 * dv * terrainSize.z);
        // The normal is (-slopeX, 1, -slopeZ) normalized
        return 1 - 1 / Mathf.Sqrt(1 + slopeX * slopeX + slopeZ * slopeZ);
    }

    /// <summary>
    /// Bilinear lookup in a row-major grid at fractional cell coordinates, clamped to the grid
    /// </summary>
    private static float Bilinear(float[] grid, int width, int height, float gx, float gy)
    {
        gx = Mathf.Clamp(gx, 0, width - 1);
        gy = Mathf.Clamp(gy, 0, height - 1);
        int x0 = Mathf.Min(Mathf.FloorToInt(gx), width - 1);
        int y0 = Mathf.Min(Mathf.FloorToInt(gy), height - 1);
        int x1 = Mathf.Min(x0 + 1, width - 1);
        int y1 = Mathf.Min(y0 + 1, height - 1);
        float tx = gx - x0;
        float ty = gy - y0;

        float bottom = Mathf.Lerp(grid[y0 * width + x0], grid[y0 * width + x1], tx);
        float top = Mathf.Lerp(grid[y1 * width + x0], grid[y1 * width + x1], tx);
        return Mathf.Lerp(bottom, top, ty);
    }
}
