/*
 * Generates seeded 2D Perlin noise: the constructor shuffles a 256-entry permutation table, Noise
 * hashes a point's cell corners through it and blends their gradient dot products with a smooth
 * fade, and OctaveNoise sums several such layers.
 */
using System;
using System.Linq;

namespace Watersheds.WorldGen.Terrain;

public class WatershedsPerlinNoise
{
    private readonly int[] permutation;

    public WatershedsPerlinNoise(int seed = 0)
    {
        Random r = new(seed);
        this.permutation = Enumerable.Range(0, 256).ToArray();

        // Fisher–Yates shuffle; the same seed gives the same table.
        for (int i = permutation.Length - 1; i > 0; i--)
        {
            int j = r.Next(i + 1);
            (this.permutation[j], this.permutation[i]) = (this.permutation[i], this.permutation[j]);
        }
    }

    /// <summary>
    /// Quintic fade 6t^5 - 15t^4 + 10t^3, whose first and second derivatives are zero at 0 and 1.
    /// </summary>
    static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
    static float Lerp(float t, float a, float b) => a + t * (b - a);

    static float Grad(int hash, float x, float y)
    {
        int h = hash & 15;
        float u = h < 8 ? x : y,
              v = h < 4 ? y : h == 12 || h == 14 ? x : 0f;
        return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
    }

    float Noise(float x, float y)
    {
        // Masking with 255 wraps cells into the table, so the noise repeats every 256 units.
        int xi = (int)MathF.Floor(x) & 255,
            yi = (int)MathF.Floor(y) & 255;
        x -= MathF.Floor(x);
        y -= MathF.Floor(y);
        float u = Fade(x), v = Fade(y);

        // Look up hashed corners
        int aa = permutation[(permutation[xi] + yi) & 255],
            ab = permutation[(permutation[xi] + yi + 1) & 255],
            ba = permutation[(permutation[(xi + 1) & 255] + yi) & 255],
            bb = permutation[(permutation[(xi + 1) & 255] + yi + 1) & 255];

        // Blend gradients
        return Lerp(v,
            Lerp(u, Grad(permutation[aa & 255], x, y), Grad(permutation[ba & 255], x - 1, y)),
            Lerp(u, Grad(permutation[ab & 255], x, y - 1), Grad(permutation[bb & 255], x - 1, y - 1)));
    }

    public float OctaveNoise(float x, float y, int octaves, float persistence, float lacunarity)
    {
        float total = 0f, freq = 1f, amp = 1f, maxVal = 0f;
        for (int i = 0; i < octaves; i++)
        {
            total += Noise(x * freq, y * freq) * amp;
            maxVal += amp;
            amp *= persistence;
            freq *= lacunarity;
        }

        // Dividing by the summed amplitudes keeps the result in Noise's range; with persistence
        // 0.5 and 3 octaves, maxVal is 1.75. Zero octaves gives 0/0, which is NaN.
        return total / maxVal;
    }
}
