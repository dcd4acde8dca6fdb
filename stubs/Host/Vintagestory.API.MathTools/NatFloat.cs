// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>A number drawn around an average with a variance and a distribution.</summary>
    public class NatFloat
    {
        /// <summary>Inverse-exponential distributions (small values likelier); this stand-in draws them uniformly.</summary>
        public static NatFloat createInvexp(float averagevalue, float variance) => new NatFloat(averagevalue, variance, EnumDistribution.UNIFORM);
        public static NatFloat createStrongerInvexp(float averagevalue, float variance) => new NatFloat(averagevalue, variance, EnumDistribution.UNIFORM);
        public float avg;
        public float var;
        public EnumDistribution dist;

        public NatFloat(float averagevalue, float variance, EnumDistribution distribution)
        {
            avg = averagevalue;
            var = variance;
            dist = distribution;
        }

        public NatFloat Clone() => new NatFloat(avg, var, dist);

        /// <summary>A value drawn from the distribution: avg plus var times a number in -1..1 (uniform, or the mean of three for gaussian), times multiplier.</summary>
        public float nextFloat(float multiplier, System.Random rand)
        {
            double r = dist == EnumDistribution.GAUSSIAN
                ? (rand.NextDouble() + rand.NextDouble() + rand.NextDouble()) / 3 * 2 - 1
                : rand.NextDouble() * 2 - 1;
            return (float)(avg + var * r) * multiplier;
        }

        static readonly System.Random rand = new System.Random();
        /// <summary>A value drawn with the shared random source.</summary>
        public float nextFloat() => nextFloat(1, rand);

        public static NatFloat createGauss(float averagevalue, float variance) => new NatFloat(averagevalue, variance, EnumDistribution.GAUSSIAN);
        public static NatFloat createUniform(float averagevalue, float variance) => new NatFloat(averagevalue, variance, EnumDistribution.UNIFORM);
    }
}
