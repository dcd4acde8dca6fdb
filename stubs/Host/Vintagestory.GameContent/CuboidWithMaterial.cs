// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A box of voxels (0..16 on each axis) made of one of the block's materials.</summary>
    public class CuboidWithMaterial
    {
        public int X1, Y1, Z1, X2, Y2, Z2;
        public byte Material;
    }
}
