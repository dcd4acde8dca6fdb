// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A value that changes over a particle's life by a transform function.</summary>
    public class EvolvingNatFloat
    {
        public EnumTransformFunction Transform;
        public float Factor;

        public EvolvingNatFloat(EnumTransformFunction transform, float factor)
        {
            Transform = transform;
            Factor = factor;
        }

        /// <summary>No change over the particle's life.</summary>
        public static EvolvingNatFloat NoValueSet => new EvolvingNatFloat(EnumTransformFunction.IDENTICAL, 0);

        public static EvolvingNatFloat create(EnumTransformFunction function, float factor) => new EvolvingNatFloat(function, factor);
    }
}
