// Stand-in for the host game's API.
namespace Vintagestory.ServerMods
{
    /// <summary>A square map of ints with padding on its top-left and bottom-right borders.</summary>
    public class IntDataMap2D
    {
        public int[] Data = new int[0];
        public int Size;
        public int TopLeftPadding;
        public int BottomRightPadding;

        public int InnerSize => Size - TopLeftPadding - BottomRightPadding;

        public static IntDataMap2D CreateEmpty() => new IntDataMap2D();

        public int GetInt(int x, int z) => Data[z * Size + x];
        public void SetInt(int x, int z, int value) { Data[z * Size + x] = value; }
        public int GetUnpaddedInt(int x, int z) => Data[(z + TopLeftPadding) * Size + x + TopLeftPadding];

        /// <summary>The packed colour at a fractional unpadded position, each byte channel lerped between its four cells.</summary>
        public int GetUnpaddedColorLerped(float x, float z)
        {
            int ix = (int)x, iz = (int)z;
            int x1 = System.Math.Min(ix + 1, InnerSize + BottomRightPadding - 1), z1 = System.Math.Min(iz + 1, InnerSize + BottomRightPadding - 1);
            return Vintagestory.API.MathTools.GameMath.BiLerpRgbColor(x - ix, z - iz, GetUnpaddedInt(ix, iz), GetUnpaddedInt(x1, iz), GetUnpaddedInt(ix, z1), GetUnpaddedInt(x1, z1));
        }
    }
}
