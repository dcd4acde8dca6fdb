// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    public static class GameMath
    {
        public const float Pi = (float)System.Math.PI;
        /// <summary>Calls onPlot for each cell of the line from (x0, y0) to (x1, y1).</summary>
        public static void BresenHamPlotLine2d(int x0, int y0, int x1, int y1, PlotDelegate2D onPlot)
        {
            int dx = System.Math.Abs(x1 - x0), sx = x0 < x1 ? 1 : -1, dy = -System.Math.Abs(y1 - y0), sy = y0 < y1 ? 1 : -1, err = dx + dy;
            while (true)
            {
                onPlot(x0, y0);
                if (x0 == x1 && y0 == y1) break;
                int e2 = 2 * err;
                if (e2 >= dy) { err += dy; x0 += sx; }
                if (e2 <= dx) { err += dx; y0 += sy; }
            }
        }
        /// <summary>Rounds down or up at random, up with the chance of the fraction (2.3 gives 3 three times in ten).</summary>
        public static int RoundRandom(System.Random rand, float value) => (int)value + (rand.NextDouble() < value - (int)value ? 1 : 0);
        public const float PI = (float)Math.PI;
        public const float TWOPI = (float)(Math.PI * 2);
        public const float PIHALF = (float)(Math.PI / 2);
        public const float DEG2RAD = (float)(Math.PI / 180);
        public const float RAD2DEG = (float)(180 / Math.PI);

        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static double Clamp(double v, double min, double max) => v < min ? min : v > max ? max : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
        public static float Mix(float a, float b, float t) => a + (b - a) * t;
        public static double Lerp(double a, double b, double t) => a + (b - a) * t;
        /// <summary>A well mixed hash of three ints (MurmurHash3 finaliser steps).</summary>
        public static int MurmurHash3(int x, int y, int z)
        {
            uint h = 0x9747b28c;
            foreach (int k0 in new[] { x, y, z })
            {
                uint k = (uint)k0 * 0xcc9e2d51; k = (k << 15) | (k >> 17); k *= 0x1b873593;
                h ^= k; h = (h << 13) | (h >> 19); h = h * 5 + 0xe6546b64;
            }
            h ^= 12; h ^= h >> 16; h *= 0x85ebca6b; h ^= h >> 13; h *= 0xc2b2ae35; h ^= h >> 16;
            return (int)h;
        }

        /// <summary>Bilinear lerp of four corner values (top left, top right, bottom left, bottom right).</summary>
        public static float BiLerp(float topLeft, float topRight, float botLeft, float botRight, float x, float z) => Lerp(Lerp(topLeft, topRight, x), Lerp(botLeft, botRight, x), z);
        public static double BiLerp(double topLeft, double topRight, double botLeft, double botRight, double x, double z) => Lerp(Lerp(topLeft, topRight, x), Lerp(botLeft, botRight, x), z);
        /// <summary>Bilinear lerp of four packed colours, each byte channel on its own.</summary>
        public static int BiLerpRgbColor(float x, float z, int topLeft, int topRight, int botLeft, int botRight)
        {
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                float v = BiLerp((topLeft >> shift) & 0xff, (topRight >> shift) & 0xff, (botLeft >> shift) & 0xff, (botRight >> shift) & 0xff, x, z);
                result |= ((int)Math.Round(v) & 0xff) << shift;
            }
            return result;
        }
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static double Sqrt(double v) => Math.Sqrt(v);
        public static float Sin(float v) => (float)Math.Sin(v);
        public static double Sin(double v) => Math.Sin(v);
        public static double Cos(double v) => Math.Cos(v);
        public static float Cos(float v) => (float)Math.Cos(v);
        public static int Mod(int k, int n) => ((k % n) + n) % n;
        public static float Mod(float k, float n) => ((k % n) + n) % n;
        public static double Mod(double k, double n) => ((k % n) + n) % n;
        public static int Min(params int[] values) { int m = values[0]; foreach (var v in values) m = Math.Min(m, v); return m; }
        public static int Max(params int[] values) { int m = values[0]; foreach (var v in values) m = Math.Max(m, v); return m; }
        public static float Min(params float[] values) { float m = values[0]; foreach (var v in values) m = Math.Min(m, v); return m; }
        public static float Max(params float[] values) { float m = values[0]; foreach (var v in values) m = Math.Max(m, v); return m; }
        public static double Max(params double[] values) { double m = values[0]; foreach (var v in values) m = Math.Max(m, v); return m; }
        public static float AngleRadDistance(float start, float end) => Mod(end - start + PI, TWOPI) - PI;
        /// <summary>
        /// Unlike the host game's GameMath, which takes this value from its MurmurHash3 of the
        /// three numbers, this stub never calls MurmurHash3 here and instead mixes the coordinates
        /// with three multiplied primes joined by XOR, so the same position gives a different
        /// result than in the game.
        /// </summary>
        public static int MurmurHash3Mod(int x, int y, int z, int mod) => Mod(unchecked((x * 73856093) ^ (y * 19349663) ^ (z * 83492791)), mod);
    }
}
