// Stand-in for the host game's API.
using Vintagestory.API.MathTools;
namespace Vintagestory.GameContent
{
    /// <summary>A surface of a display block that items are placed on: its shape element, size in voxels, position and display category.</summary>
    public class PlacementSurface
    {
        public string ElementName;
        public int Index;
        public Size3i Size;
        public Vec3f VoxelPosition;
        public string DisplayCategory;
    }
}
