// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>What a fertilizer adds to farmland: nitrogen, phosphorus and potassium.</summary>
    public class FertilizerProps
    {
        public float N, P, K;
    }
}
