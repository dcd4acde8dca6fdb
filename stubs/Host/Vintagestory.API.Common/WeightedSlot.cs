// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A slot proposed for a move, with how well it suits (0 and no slot = none).</summary>
    public class WeightedSlot
    {
        public ItemSlot slot;
        public float weight;
    }
}
