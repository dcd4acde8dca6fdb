// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>The standard shader with its uniforms as properties.</summary>
    public interface IStandardShaderProgram : IShaderProgram
    {
        int DontWarpVertices { set; }
        int AddRenderFlags { set; }
        Vec3f RgbaAmbientIn { set; }
        Vec4f RgbaFogIn { set; }
        float FogMinIn { set; }
        float FogDensityIn { set; }
        Vec4f RgbaTint { set; }
        Vec4f RgbaLightIn { set; }
        int ExtraGlow { set; }
        float ExtraZOffset { set; }
        int NormalShaded { set; }
        float ExtraGodray { set; }
        float SsaoAttn { set; }
        float AlphaTest { set; }
        float OverlayOpacity { set; }
        float[] ModelMatrix { set; }
        float[] ViewMatrix { set; }
        float[] ProjectionMatrix { set; }
        int Tex2D { set; }
        Vec4f AverageColor { set; }
        int TempGlowMode { set; }
        Vec4f RgbaGlowIn { set; }
    }
}
