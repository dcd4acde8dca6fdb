/*
 * Registers the mod's Harmony patches at start and removes them on dispose.
 */
using HarmonyLib;
using Vintagestory.API.Common;

namespace SteadyGreenHouses
{
    public class SteadyGreenHouses : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            
            // A second Start in the same process finds the existing patches and skips applying
            // them again.
            if (!Harmony.HasAnyPatches(Mod.Info.ModID))
            {
                new Harmony(Mod.Info.ModID).PatchAllUncategorized();
            }
        }
        
        public override void Dispose()
        {
            new Harmony(Mod.Info.ModID).UnpatchAll(Mod.Info.ModID);
        }
    }
}
