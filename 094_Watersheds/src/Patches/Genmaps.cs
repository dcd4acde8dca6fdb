/*
 * Harmony prefixes on both GenMaps start methods: with DISABLE_MAPS off, only an exact
 * WatershedsGenMaps instance runs startup, so base GenMaps is skipped; with it on, every instance
 * starts normally.
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.ServerMods;

namespace Watersheds.Patches;

[HarmonyPatch(typeof(GenMaps), "StartServerSide")]
public class GenMapsStartServerSidePatch
{
    public static bool Prefix(GenMaps __instance, ICoreServerAPI api)
    {
        if (WatershedsMod.DISABLE_MAPS)
            return true;

        // Exact type match, so even subclasses of WatershedsGenMaps are skipped.
        return __instance.GetType() == typeof(Watersheds.WorldGen.GenMapsReplacement.WatershedsGenMaps);
    }
}

[HarmonyPatch(typeof(GenMaps), "StartClientSide")]
public class GenMapsStartClientSidePatch
{
    public static bool Prefix(GenMaps __instance, ICoreClientAPI api)
    {
        if (WatershedsMod.DISABLE_MAPS)
            return true;

        // Double check that the right class is replacing GenMaps
        return __instance.GetType() == typeof(Watersheds.WorldGen.GenMapsReplacement.WatershedsGenMaps);
    }
}
