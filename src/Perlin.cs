using UnityEngine;

/// <summary>
/// 3D gradient (Perlin) noise. Smooth, roughly in -1..1, zero at every integer lattice point, and
/// always the same for the same point.
/// </summary>
public static class Perlin
{
    // 0..255 shuffled once, stored twice so perm[i + 1] never needs wrapping
    private static readonly int[] perm = new int[512];

    static Perlin()
    {
        int[] p = new int[256];
        for (int i = 0; i < 256; i++)
        {
            p[i] = i;
        }

        // Fisher-Yates shuffle driven by a fixed-seed xorshift, so the table is identical on
        // every platform and every run (System.Random's sequence is not guaranteed to be).
        uint state = 0x2545F491u;
        for (int i = 255; i > 0; i--)
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            int j = (int)(state % (uint)(i + 1));
            int t = p[i];
            p[i] = p[j];
            p[j] = t;
        }

        for (int i = 0; i < 512; i++)
        {
            perm[i] = p[i & 255];
        }
    }

    /// <summary>
    /// Samples the noise at the given point
    /// </summary>
    /// <returns> A value in about -1..1 </returns>
    public static float Noise(float x, float y, float z)
    {
        int fx = Mathf.FloorToInt(x);
        int fy = Mathf.FloorToInt(y);
        int fz = Mathf.FloorToInt(z);
        // The lattice repeats every 256 cells; & also wraps negative cells into 0..255.
        int xi = fx & 255;
        int yi = fy & 255;
        int zi = fz & 255;
        // Position inside the cell, 0..1
        x -= fx;
        y -= fy;
        z -= fz;

        float u = Fade(x);
        float v = Fade(y);
        float w = Fade(z);

        // Hash each of the cell's 8 corners
        int a = perm[xi] + yi;
        int aa = perm[a] + zi;
        int ab = perm[a + 1] + zi;
        int b = perm[xi + 1] + yi;
        int ba = perm[b] + zi;
        int bb = perm[b + 1] + zi;

        float x00 = Lerp(Grad(perm[aa], x, y, z), Grad(perm[ba], x - 1, y, z), u);
        float x10 = Lerp(Grad(perm[ab], x, y - 1, z), Grad(perm[bb], x - 1, y - 1, z), u);
        float x01 = Lerp(Grad(perm[aa + 1], x, y, z - 1), Grad(perm[ba + 1], x - 1, y, z - 1), u);
        float x11 = Lerp(Grad(perm[ab + 1], x, y - 1, z - 1), Grad(perm[bb + 1], x - 1, y - 1, z - 1), u);

        return Lerp(Lerp(x00, x10, v), Lerp(x01, x11, v), w);
    }

    // 6t^5 - 15t^4 + 10t^3: flat first and second derivatives at 0 and 1, so cells join smoothly
    private static float Fade(float t)
    {
        return t * t * t * (t * (t * 6 - 15) + 10);
    }

    private static float Lerp(float a, float b, float t)
    {
        return a + t * (b - a);
    }

    // Dot product of (x, y, z) with one of the 12 cube-edge directions picked by the hash; the
    // last 4 cases repeat 4 of them so all 16 values of the low bits are used evenly.
    private static float Grad(int hash, float x, float y, float z)
    {
        switch (hash & 15)
        {
            case 0: return x + y;
            case 1: return -x + y;
            case 2: return x - y;
            case 3: return -x - y;
            case 4: return x + z;
            case 5: return -x + z;
            case 6: return x - z;
            case 7: return -x - z;
            case 8: return y + z;
            case 9: return -y + z;
            case 10: return y - z;
            case 11: return -y - z;
            case 12: return x + y;
            case 13: return -y + z;
            case 14: return -x + y;
            default: return -y - z;
        }
    }
}
