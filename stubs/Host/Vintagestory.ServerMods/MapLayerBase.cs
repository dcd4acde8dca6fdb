// Stand-in for the host game's API.
namespace Vintagestory.ServerMods
{
    /// <summary>A generated map layer: an int value per cell of an area. Debug images are not drawn by the stand-in.</summary>
    public abstract class MapLayerBase : NoiseBase
    {
        public MapLayerBase(long seed) : base(seed) { }

        public abstract int[] GenLayer(int xCoord, int zCoord, int sizeX, int sizeZ);

        public virtual void SetInputMap(IntDataMap2D inputMap, IntDataMap2D outputMap) { }

        public virtual void DebugDrawBitmap(DebugDrawMode mode, int startX, int startZ, string name) { }

        public virtual void DebugDrawBitmap(DebugDrawMode mode, int startX, int startZ, int width, string name) { }
    }
}
