// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>What a shape is meshed with: its texture source and turn.</summary>
    public class TesselationMetaData
    {
        public ITexPositionSource TexSource;
        public string TypeForLogging;
        public Vec3f Rotation;
    }
}
