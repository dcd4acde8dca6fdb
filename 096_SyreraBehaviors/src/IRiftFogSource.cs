using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace SyreraBehaviors
{
    /// <summary>Common surface of the two spire block entities
    /// (BlockEntityRiftSpire and BlockEntityCaveSpire), so
    /// RiftFogSystem can query them uniformly.</summary>
    public interface IRiftFogSource
    {
        /// <summary>
        /// RiftFogSystem drops a source on the next frame once this is null.
        /// </summary>
        ICoreAPI? Api { get; }            // BE.Api; null once the spire is removed.
        BlockPos Pos { get; }
        float Radius { get; }             // blocks
        float FogDensity { get; }         // vanilla fog density at full strength, attributes "fogDensity"
        float ParticleDensity { get; }    // particle multiplier, attributes "particleDensity"
        /// <summary>
        /// Only indices 0 to 2 are read, so the array must hold at least three values.
        /// </summary>
        float[] FogColor { get; }         // rgb 0..1 (length 3)
    }
}
