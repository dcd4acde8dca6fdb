// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>An amount of each of the three soil nutrients.</summary>
    public class NpkNutrients
    {
        public float N;
        public float P;
        public float K;

        public NpkNutrients Clone() => new NpkNutrients { N = N, P = P, K = K };

        public static NpkNutrients operator *(NpkNutrients a, float f) => new NpkNutrients { N = a.N * f, P = a.P * f, K = a.K * f };
    }
}
