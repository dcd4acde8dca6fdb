// Replaces the outside thirst plug-in HydrateOrDiedrate: how much hydration a stack gives.
using Vintagestory.API.Common;

namespace HydrateOrDiedrate
{
    public static class HydrationManager
    {
        /// <summary>The hydration of the stack: its collectible's "hydration" attribute (0 when absent).</summary>
        public static float GetHydration(ItemStack itemStack) => itemStack?.Collectible?.Attributes?["hydration"].AsFloat(0) ?? 0;
    }
}
