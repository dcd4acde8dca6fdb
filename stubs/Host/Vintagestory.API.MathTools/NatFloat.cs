// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A number drawn around an average with a variance and a distribution.</summary>
    public class NatFloat
    {
        public float avg;
        public float var;
        public EnumDistribution dist;

        public NatFloat(float averagevalue, float variance, EnumDistribution distribution)
        {
            avg = averagevalue;
            var = variance;
            dist = distribution;
        }

        public static NatFloat createUniform(float averagevalue, float variance) => new NatFloat(averagevalue, variance, EnumDistribution.UNIFORM);
    }
}
