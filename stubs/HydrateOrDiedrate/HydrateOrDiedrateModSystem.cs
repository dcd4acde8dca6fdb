// Replaces the outside thirst plug-in HydrateOrDiedrate: its start, which puts its eating prefix in place.
using HarmonyLib;
using HydrateOrDiedrate.patches;
using Vintagestory.API.Common;

namespace HydrateOrDiedrate
{
    public class HydrateOrDiedrateModSystem : ModSystem
    {
        const string HarmonyId = "hydrateordiedrate";
        static int started;

        public override void Start(ICoreAPI api)
        {
            if (started++ > 0) return;
            new Harmony(HarmonyId).Patch(AccessTools.Method(typeof(CollectibleObject), "tryEatStop"), prefix: new HarmonyMethod(typeof(TryEatStopCollectibleObjectPatch), nameof(TryEatStopCollectibleObjectPatch.Prefix)));
        }

        public override void Dispose()
        {
            if (started > 0 && --started == 0) new Harmony(HarmonyId).UnpatchAll(HarmonyId);
        }
    }
}
