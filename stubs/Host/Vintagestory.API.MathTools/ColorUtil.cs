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
    }
}
