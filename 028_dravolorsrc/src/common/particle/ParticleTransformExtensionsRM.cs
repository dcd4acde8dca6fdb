using Vintagestory.API.MathTools;

namespace dravolor.src.common.particle
{
    /// <summary>
    /// Turns a transform function's number into the function, so that 0.UnEvolve() is the
    /// function that leaves a particle value unchanged over its life (IDENTICAL).
    /// </summary>
    public static class ParticleTransformExtensionsRM
    {
        public static EnumTransformFunction UnEvolve(this int functionIn) => (EnumTransformFunction)functionIn;
    }
}
