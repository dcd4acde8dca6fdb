using Vintagestory.API.Common;
using HarmonyLib;

namespace BarkCanoe
{
    /// <summary>
    /// Registers the canoe entity, its ownership behavior and the wreck block entity on both sides,
    /// then patches EntityBoat through Harmony.
    /// </summary>
    public class BarkCanoeModSystem : ModSystem
    {
        private Harmony harmony;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            api.Logger.Notification("[BarkCanoe] Mod starting...");

            // Register entity classes
            api.RegisterEntity("EntityCanoe", typeof(EntityCanoe));
            api.RegisterEntityBehaviorClass("canoeownership", typeof(EntityBehaviorCanoeOwnership));
            api.RegisterBlockEntityClass("BlockEntityCanoeWreck", typeof(BlockEntityCanoeWreck));

            // Apply runtime patches
            harmony = new Harmony("com.barkcanoe.patches");
            // PatchAll applies every Harmony-attributed class in this assembly, including the
            // EntityBoat physics postfix. That postfix acts on the server only, and where both
            // sides run in one process a second PatchAll would apply it twice, so only the
            // server side patches.
            if (api.Side == EnumAppSide.Server) harmony.PatchAll();
            api.Logger.Notification("[BarkCanoe] Harmony patches applied!");
            api.Logger.Notification("[BarkCanoe] Block entities registered!");
            api.Logger.Notification("[BarkCanoe] Mod initialization complete!");
            api.Logger.Notification("[BarkCanoe] Config values are read from entity JSON (speedMultiplier, passengerEffect)");
        }

        public override void Dispose()
        {
            // Removes only patches under this Harmony id; the null check covers a Dispose that
            // runs before Start created the instance.
            harmony?.UnpatchAll("com.barkcanoe.patches");
            base.Dispose();
        }
    }
}
