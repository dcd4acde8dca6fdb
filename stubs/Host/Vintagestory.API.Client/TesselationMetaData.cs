// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>What a shape is meshed with: its texture source and turn.</summary>
    public class TesselationMetaData
    {
        public ITexPositionSource TexSource;
        public string TypeForLogging;
        /// <summary>Shape elements left out when meshing.</summary>
        public string[] IgnoreElements;
        public string[] SelectiveElements;
        public int? QuantityElements;
        public bool WithJointIds;
        public bool WithDamageEffect;
        public Vec3f Rotation;
    }
}
