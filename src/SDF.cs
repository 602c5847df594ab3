using UnityEngine;

// This is an implementation of a signed distance function
// The value returned by the Eval function represents the distance between the given point and the implicit surface being constructed. A positive value means that the point is outside the solid and a negative value means that it is inside. A zero value simply means that the point lies right on an isosurface
// On some level, I think of a SDF not as a mathematical function, but as a body moulding clay or dirt i.e a form of creation
public class SDF
{
    // Integer hash used as a deterministic RNG
    // .... just don't change any of the parameters shown here. Seriously, I've put in so many hours of tweaking these. 
    private static uint GenRandomUint(uint x) {
        // The same input always gives the same output, so a given seed always rebuilds identical
        // terrain.
        x = ((x >> 16) ^ x) * 0x45d9f3bu;
        x = ((x >> 16) ^ x) * 0x45d9f3bu;
        x = (x >> 16) ^ x;
        return x;
    }
    
    /// <summary>
    /// Evaluates a signed distance function with interesting forms 
    /// </summary>
    /// <param name="x"> X position of query </param>
    /// <param name="y"> Y position of query </param>
    /// <param name="z"> Z position of query </param>
    /// <param name="seed"> Seed for deterministic random generation </param>
    /// <param name="scale"> XYZ scale of output <see cref="Vector3"/> </param>
    /// <returns> The distance to the closest point on the surface from the given point </returns>
    public static float DefaultSDF(float x, float y, float z, uint seed, Vector3 scale)
    {
        // Divide coordinates by the scale because the marching cubes algorithm has no way of accepting a scale value and needs to know about scale when calculating the core shape around which noise is added
        x /= scale.x;
        // A zero scale component divides by zero and yields infinite or NaN distances.
        y /= scale.y;
        z /= scale.z;
        
        // A plane
        float planeDist = y;
      
        // A cone shape
        float coneDist = -(x * x + z * z - 5000) * 0.0008f;
        
        // angle -> radians
        float angle = GenRandomUint(seed + 1); // +1 is just seed randomization
        // The hash can be any uint, but sine and cosine are periodic, so every value still maps to
        // a valid direction in the xz plane.
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        // The clamp keeps the divisor at 0.01 or more, so the point on the y axis gives no
        // division by zero.
        float xzDist = Mathf.Sqrt(Mathf.Max(0.0001f, x * x + z * z)); 
        float xzxComp = x / xzDist;
        float xzzComp = z / xzDist;
        // This is the unit direction's distance from the seeded line through the origin.
        // Multiplied by xzDist on the next line, it becomes the point's perpendicular distance
        // from that line.
        float xzCompDist = Mathf.Abs(xzxComp * sin - xzzComp * cos);
        coneDist -= xzCompDist * xzDist * 0.03f;
        
        // Cubing keeps the sign and steepens the slope. A coneDist of 4 at the origin becomes 64.
        float combDist = (coneDist * coneDist * coneDist);
            
        // Combine SDFs
        float s0 = Mathf.Min(planeDist, planeDist + combDist);
        
        // Make a noisy scale hehe lol
        float noiseScale = 0.020179696f;
        float noiseOffsetRandomized = GenRandomUint(seed + 2) % (1 << 16);
        // seperate layers of noise with different scales
        float[] layers = {1, 4, 8};
        // Layer weights are 25, 5 and 2 at frequencies 1, 4 and 8. The offsets of 100 and 1000
        // keep the layers from sampling the same noise.
        float s2 = Perlin.Noise((x * noiseScale * layers[0]) + noiseOffsetRandomized, (y * noiseScale * layers[0]) + noiseOffsetRandomized, (z * noiseScale * layers[0]) + noiseOffsetRandomized) * 25f + 
            Perlin.Noise((x * noiseScale * layers[1]) + 100 + noiseOffsetRandomized, (y * noiseScale * layers[1]) + 100 + noiseOffsetRandomized, (z * noiseScale * layers[1]) + 100 + noiseOffsetRandomized) * 5f  + 
            Perlin.Noise((x * noiseScale * layers[2]) + 1000 + noiseOffsetRandomized, (y * noiseScale * layers[2]) + 1000 + noiseOffsetRandomized, (z * noiseScale * layers[2]) + 1000 + noiseOffsetRandomized) * 2f; 
        
        return s0 + s2;
    }
}
