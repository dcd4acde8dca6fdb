// Replaces the outside thirst plug-in HydrateOrDiedrate: its prefix on finishing eating or drinking a held stack.
using Vintagestory.API.Common;

namespace HydrateOrDiedrate.patches
{
    public static class TryEatStopCollectibleObjectPatch
    {
        /// <summary>A finished use (server, 0.95 s) of a stack with hydration adds it to the eater's watched "hydration".</summary>
        public static void Prefix(float secondsUsed, ItemSlot slot, EntityAgent byEntity)
        {
            if (secondsUsed < 0.95f || slot?.Itemstack == null || byEntity?.World?.Side != EnumAppSide.Server) return;
            float hydration = HydrationManager.GetHydration(slot.Itemstack);
            if (hydration == 0) return;
            byEntity.WatchedAttributes.SetFloat("hydration", byEntity.WatchedAttributes.GetFloat("hydration") + hydration);
        }
    }
}
