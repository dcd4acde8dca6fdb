// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.MathTools
{
    public static class GameMath
    {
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
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static double Sqrt(double v) => Math.Sqrt(v);
        public static float Sin(float v) => (float)Math.Sin(v);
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
        public static int MurmurHash3Mod(int x, int y, int z, int mod) => Mod(unchecked((x * 73856093) ^ (y * 19349663) ^ (z * 83492791)), mod);
    }
}
