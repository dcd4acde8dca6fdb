// Stand-in for the host game's API.
using Vintagestory.API.MathTools;
namespace Vintagestory.API.Common
{
    /// <summary>One weighted contribution to the client's ambient: fog colour and density, ambient colour.</summary>
    public class AmbientModifier
    {
        public WeightedFloatArray FogColor;
        public WeightedFloat FogDensity;
        public WeightedFloatArray AmbientColor;

        /// <summary>Fills every unset value with a zero-weight default, so the modifier can be blended.</summary>
        public AmbientModifier EnsurePopulated()
        {
            FogColor ??= new WeightedFloatArray(new float[] { 0, 0, 0, 1 }, 0);
            FogDensity ??= new WeightedFloat(0, 0);
            AmbientColor ??= new WeightedFloatArray(new float[] { 0, 0, 0, 1 }, 0);
            return this;
        }
    }
}
