/*
 * Loads three asset registries in a fixed order, and is the first step of
 * BnbDataFinalizer.FinalizeAssets.
 */
using AlteVik.Features.LittleThings;
using AlteVik.Features.MetalToolDisplay;
using AlteVik.Shared.Util;
using Vintagestory.API.Common;

namespace AlteVik.Systems;

public static class BnbDataLoader
{
    public static void LoadAssets(ICoreAPI api)
    {
        PatchableRestrictionRegistry.Load(api);
        BnbMetalToolDisplayRulesRegistry.Load(api);
        LittleThingsPresetRegistry.Load(api);
    }
}
