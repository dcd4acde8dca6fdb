// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    /// <summary>Octaves of 2D simplex noise: the sum of amplitude * noise(x * frequency, y * frequency), each octave in about -1..1 and shuffled by the seed.</summary>
    public class SimplexNoise
    {
        static readonly double F2 = 0.5 * (Math.Sqrt(3) - 1), G2 = (3 - Math.Sqrt(3)) / 6;
        static readonly int[,] Grad = { { 1, 1 }, { -1, 1 }, { 1, -1 }, { -1, -1 }, { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
        readonly double[] amplitudes;
        readonly double[] frequencies;
        readonly int[][] perms;

        public SimplexNoise(double[] inputAmplitudes, double[] inputFrequencies, long seed)
        {
            amplitudes = inputAmplitudes;
            frequencies = inputFrequencies;
            perms = new int[amplitudes.Length][];
            for (int o = 0; o < perms.Length; o++)
            {
                var rnd = new Random(unchecked((int)(seed ^ (seed >> 32)) + o * 7919));
                var p = new int[256];
                for (int i = 0; i < 256; i++) p[i] = i;
                for (int i = 255; i > 0; i--) { int j = rnd.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
                perms[o] = p;
            }
        }

        public double Noise(double x, double y)
        {
            double sum = 0;
            for (int o = 0; o < perms.Length; o++) sum += amplitudes[o] * Octave(perms[o], x * frequencies[o], y * frequencies[o]);
            return sum;
        }

        static double Octave(int[] perm, double x, double y)
        {
            double s = (x + y) * F2;
            int i = (int)Math.Floor(x + s), j = (int)Math.Floor(y + s);
            double t = (i + j) * G2;
            double x0 = x - (i - t), y0 = y - (j - t);
            int i1 = x0 > y0 ? 1 : 0, j1 = 1 - i1;
            int ii = i & 255, jj = j & 255;
            return 70 * (Corner(perm[(ii + perm[jj]) & 255], x0, y0)
                + Corner(perm[(ii + i1 + perm[(jj + j1) & 255]) & 255], x0 - i1 + G2, y0 - j1 + G2)
                + Corner(perm[(ii + 1 + perm[(jj + 1) & 255]) & 255], x0 - 1 + 2 * G2, y0 - 1 + 2 * G2));
        }

        static double Corner(int hash, double x, double y)
        {
            double t = 0.5 - x * x - y * y;
            if (t < 0) return 0;
            t *= t;
            return t * t * (Grad[hash & 7, 0] * x + Grad[hash & 7, 1] * y);
        }
    }
}
