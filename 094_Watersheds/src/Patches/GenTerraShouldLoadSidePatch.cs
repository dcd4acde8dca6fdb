/*
 * Harmony prefix that lets exactly one of GenTerra or WatershedsGenTerra run ShouldLoad, depending
 * on DISABLE_MAPS.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.ServerMods;

namespace Watersheds.Patches;

[HarmonyPatch(typeof(GenTerra), "ShouldLoad")]
public class GenTerraShouldLoadSidePatch
{
    public static bool Prefix(GenTerra __instance, EnumAppSide side)
    {
        // A false return skips the original ShouldLoad for that instance.
        if (WatershedsMod.DISABLE_MAPS)
            return __instance.GetType() != typeof(Watersheds.WorldGen.Terrain.WatershedsGenTerra);
        else
            return __instance.GetType() == typeof(Watersheds.WorldGen.Terrain.WatershedsGenTerra);
    }
}
