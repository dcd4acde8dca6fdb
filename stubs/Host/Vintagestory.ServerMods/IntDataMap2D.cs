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
    }
}
