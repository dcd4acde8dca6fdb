// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>Renders an animated shape; the stand-in keeps its settings and draws nothing.</summary>
    public class AnimatableRenderer
    {
        public bool ShouldRender = true;
        public Vec4f renderColor = new Vec4f(1, 1, 1, 1);
        public Vec3f rotationDeg = new Vec3f();
        public float FogAffectedness = 1f;
    }
}
