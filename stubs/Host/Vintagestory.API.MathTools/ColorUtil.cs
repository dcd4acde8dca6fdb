// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>Packs colour channels into one int.</summary>
    public static class ColorUtil
    {
        /// <summary>Alpha in the top byte, then red, green and blue.</summary>
        public static int ToRgba(int a, int r, int g, int b) => (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);

        /// <summary>Red in the low byte, then green, blue and alpha in the top byte.</summary>
        public static int ColorFromRgba(int r, int g, int b, int a) => (a & 0xff) << 24 | (b & 0xff) << 16 | (g & 0xff) << 8 | (r & 0xff);

        /// <summary>The channels of a colour made by ToRgba.</summary>
        /// <summary>r, g, b, a fractions (0..1) as ColorFromRgba.</summary>
        public static int ColorFromRgba(double[] rgba) => ColorFromRgba((int)(rgba[0] * 255), (int)(rgba[1] * 255), (int)(rgba[2] * 255), (int)(rgba[3] * 255));
        public static int ColorA(int color) => (color >> 24) & 0xff;
        /// <summary>The colour's bytes from the lowest: b, g, r, a.</summary>
        /// <summary>Blends color1 toward color2 by weight (0 keeps color1), each channel alike.</summary>
        public static int ColorOverlay(int color1, int color2, float weight)
        {
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                int a = (color1 >> shift) & 0xFF, b = (color2 >> shift) & 0xFF;
                result |= ((int)(a + (b - a) * weight) & 0xFF) << shift;
            }
            return result;
        }

        /// <summary>Two light colours (hue, saturation, value) merged: the brighter's hue weighted by value, the larger value.</summary>
        public static byte[] MergeLightHSV(byte[] hsv1, byte[] hsv2)
        {
            int v1 = hsv1[2], v2 = hsv2[2];
            int total = System.Math.Max(1, v1 + v2);
            return new byte[] { (byte)((hsv1[0] * v1 + hsv2[0] * v2) / total), (byte)((hsv1[1] * v1 + hsv2[1] * v2) / total), (byte)System.Math.Max(v1, v2) };
        }

        public static byte[] ToBGRABytes(this int color) => new[] { (byte)color, (byte)(color >> 8), (byte)(color >> 16), (byte)(color >> 24) };
        public static int ColorR(int color) => (color >> 16) & 0xff;
        public static int ColorG(int color) => (color >> 8) & 0xff;
        public static int ColorB(int color) => color & 0xff;

        public static readonly int WhiteArgb = ToRgba(255, 255, 255, 255);
        public static readonly Vec4f WhiteArgbVec = new Vec4f(1, 1, 1, 1);
        public static readonly Vec3f WhiteRgbVec = new Vec3f(1, 1, 1);
        public static readonly double[] WhiteArgbDouble = { 1, 1, 1, 1 };
        public static readonly double[] BlackArgbDouble = { 0, 0, 0, 1 };

        /// <summary>The r, g, b of an argb int as fractions (0..1) into outVal.</summary>
        public static Vec3f ToRGBVec3f(int color, ref Vec3f outVal) => outVal.Set(((color >> 16) & 0xff) / 255f, ((color >> 8) & 0xff) / 255f, (color & 0xff) / 255f);

        /// <summary>Glow colour (r, g, b, a in 0..1) of something at that temperature: none below 500 degrees, then dark red through orange to pale yellow at 1500.</summary>
        public static float[] GetIncandescenceColorAsColor4f(int temperature)
        {
            if (temperature < 500) return new float[] { 0, 0, 0, 0 };
            float t = System.Math.Min(1f, (temperature - 500) / 1000f);
            return new float[] { 0.5f + 0.5f * t, 0.1f + 0.8f * t * t, 0.6f * t * t * t, t };
        }

        /// <summary>"#rrggbb" or "#aarrggbb" (the # optional) as an int, alpha in the top byte (0 when not given).</summary>
        /// <summary>"#rrggbb" as r, g, b (0..1) and the given opacity.</summary>
        public static double[] Hex2Doubles(string hex) => Hex2Doubles(hex, 1);
        public static double[] Hex2Doubles(string hex, double opacity)
        {
            int c = Hex2Int(hex);
            return new double[] { ((c >> 16) & 0xff) / 255.0, ((c >> 8) & 0xff) / 255.0, (c & 0xff) / 255.0, opacity };
        }

        /// <summary>HsvToRgb with the alpha in bits 24-31.</summary>
        public static int HsvToRgba(int h, int s, int v, int a) => (a & 0xff) << 24 | HsvToRgb(h, s, v);
        /// <summary>HsvToRgba, fully opaque.</summary>
        public static int HsvToRgba(int h, int s, int v) => HsvToRgba(h, s, v, 255);
        /// <summary>The colour with its red and blue bytes swapped (rgba to bgra and back); alpha and green stay.</summary>
        public static int ReverseColorBytes(int color) => (int)((uint)color & 0xff00ff00) | (color & 0xff) << 16 | (color >> 16) & 0xff;

        /// <summary>Hue, saturation and value (each 0..255) as an rgb int (red in bits 16-23).</summary>
        public static int HsvToRgb(int h, int s, int v)
        {
            if (s == 0) return v << 16 | v << 8 | v;
            int region = h / 43, rem = (h - region * 43) * 6;
            int p = v * (255 - s) >> 8, q = v * (255 - (s * rem >> 8)) >> 8, t = v * (255 - (s * (255 - rem) >> 8)) >> 8;
            var (r, g, b) = region switch { 0 => (v, t, p), 1 => (q, v, p), 2 => (p, v, t), 3 => (p, q, v), 4 => (t, p, v), _ => (v, p, q) };
            return r << 16 | g << 8 | b;
        }

        /// <summary>Red, green and blue (each 0..255) as hue, saturation and value (each 0..255), the inverse of HsvToRgb.</summary>
        public static int[] RgbToHsvInts(int r, int g, int b)
        {
            int max = System.Math.Max(r, System.Math.Max(g, b)), min = System.Math.Min(r, System.Math.Min(g, b)), d = max - min;
            if (max == 0 || d == 0) return new[] { 0, 0, max };
            int s = 255 * d / max;
            int h = max == r ? 43 * (g - b) / d : max == g ? 85 + 43 * (b - r) / d : 171 + 43 * (r - g) / d;
            return new[] { (h + 256) % 256, s, max };
        }

        /// <summary>Turns a block light value (hue index in bits 10 and up, brightness index in bits 5-9) and a saturation index into a colour.</summary>
        public class LightUtil
        {
            /// <summary>Brightness by index (0..31), hue by index (0..63) and saturation by index (0..7), each from 0 to 1.</summary>
            public float[] BlockLightLevels, HueLevels, SatLevels;

            public LightUtil(float[] blockLightLevels, float[] hueLevels, float[] satLevels) { BlockLightLevels = blockLightLevels; HueLevels = hueLevels; SatLevels = satLevels; }

            /// <summary>The colour as argb, fully opaque.</summary>
            public int ToRgba(uint lightrgbs, int lightSat)
            {
                int h = (int)(lightrgbs >> 10) & 63, v = (int)(lightrgbs >> 5) & 31;
                int rgb = HsvToRgb((int)(HueLevels[h] * 255), (int)(SatLevels[lightSat & 7] * 255), (int)(BlockLightLevels[v] * 255));
                return unchecked((int)0xff000000) | rgb;
            }
        }

        public static int Hex2Int(string hex) => int.Parse(hex.TrimStart('#'), System.Globalization.NumberStyles.HexNumber);

        /// <summary>An argb int as red, green, blue and alpha from 0 to 1.</summary>
        public static double[] ToRGBADoubles(int color) => new double[] { ((color >> 16) & 0xff) / 255.0, ((color >> 8) & 0xff) / 255.0, (color & 0xff) / 255.0, ((color >> 24) & 0xff) / 255.0 };

        /// <summary>A new vector of the int's red, green, blue and alpha from 0 to 1.</summary>
        public static Vec4f ToRGBAVec4f(int color) { var v = new Vec4f(); return ToRGBAVec4f(color, ref v); }
        /// <summary>Fills the vector with the int's red, green, blue and alpha (argb) from 0 to 1.</summary>
        public static Vec4f ToRGBAVec4f(int color, ref Vec4f outVal)
        {
            var d = ToRGBADoubles(color);
            outVal ??= new Vec4f();
            return outVal.Set((float)d[0], (float)d[1], (float)d[2], (float)d[3]);
        }
    }
}
