// Stand-in for the host game's API.
using System.Globalization;
namespace Vintagestory.GameContent
{
    /// <summary>A display slot: the placement surface, the voxel position on it (X, Z) and the stacking level Y. Encoded as "surface-x-z" plus "-y" above level 0.</summary>
    public class SlotLocation
    {
        public int PlacementSurfaceIndex;
        public float X, Z;
        public int Y;

        public string EncodedLocation => PlacementSurfaceIndex + "-" + X.ToString(CultureInfo.InvariantCulture) + "-" + Z.ToString(CultureInfo.InvariantCulture) + (Y > 0 ? "-" + Y : "");

        /// <summary>The slot one level up.</summary>
        public SlotLocation UpCopy() => new SlotLocation { PlacementSurfaceIndex = PlacementSurfaceIndex, X = X, Z = Z, Y = Y + 1 };
    }
}
