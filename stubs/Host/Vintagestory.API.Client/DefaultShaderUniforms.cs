// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>Values the shaders read each frame; the stand-in only keeps them.</summary>
    public class DefaultShaderUniforms
    {
        public float GlobalWorldWarp;
        public float GlitchStrength;
        public float GlitchWaviness;
        public float ExtraBloom;
        public float SunlightExtraBrightness;
        public float PerceptionEffectIntensity;
        public float SepiaLevel;
        public float ExtraContrastLevel;
        public float NightVisionStrength;
        public int PerceptionEffectId;
        /// <summary>Added ambient bloom (r, g, b, level).</summary>
        public float[] AmbientBloomLevelAdd = new float[4];
    }
}
