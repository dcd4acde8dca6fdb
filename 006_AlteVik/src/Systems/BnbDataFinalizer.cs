/*
 * Runs the late asset steps in a fixed order: first the data registries load, then every block in
 * the altevik domain gets PlacedPriorityInteract, then carry compatibility is applied.
 */
using AlteVik.Features.Compat;
using Vintagestory.API.Common;

namespace AlteVik.Systems;

public static class BnbDataFinalizer
{
    public static void FinalizeAssets(ICoreAPI api)
    {
        BnbDataLoader.LoadAssets(api);
        ApplyPlacedPriorityInteract(api);
        CarryOnCompatSystem.ApplyCarryables(api);
    }

    /// <summary>
    /// Counts only blocks that had the flag off, so the logged number is how many were changed.
    /// Returns early when no block list is available.
    /// </summary>
    private static void ApplyPlacedPriorityInteract(ICoreAPI api)
    {
        if (api?.World?.Blocks == null)
        {
            return;
        }

        var changed = 0;

        foreach (var block in api.World.Blocks)
        {
            if (block?.Code?.Domain != "altevik")
            {
                continue;
            }

            if (!block.PlacedPriorityInteract)
            {
                changed++;
            }

            block.PlacedPriorityInteract = true;
        }

        if (changed > 0)
        {
            api.Logger.Notification("[AlteVik.Code] Enabled priority block interaction for {0} block variants.", changed);
        }
    }
}
