using syvafen.src.legacy;
using Vintagestory.API.Common;


namespace syvafen
{
    /// <summary>
    /// Registers every holder class under a name prefixed with the mod ID, so block and item JSON
    /// must use that same prefixed class name or the type will not be found.
    /// </summary>
    public class syvafenModSystem : ModSystem
    {
        // Called on server and client
        // Useful for registering block/entity classes on both sides
        public override void Start(ICoreAPI api)
        {
            // Runs on both server and client, so every class below is known on each side before
            // assets load.
            base.Start(api); // Always include this for compatibility



            // Legacy Holders Item
            api.RegisterItemClass(Mod.Info.ModID + ".WoodenHolder", typeof(WoodenHolder));
            // Empty Holders
            api.RegisterBlockClass(Mod.Info.ModID + ".WallEmpty", typeof(WallEmpty));
            // Empty and filled variants are separate block classes; putting a torch in or taking
            // it out swaps one block for the other at the same position.
            api.RegisterBlockClass(Mod.Info.ModID + ".GroundEmpty", typeof(GroundEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".HangingEmpty", typeof(HangingEmpty));
            // Filled Holders
            api.RegisterBlockClass(Mod.Info.ModID + ".WallFilled", typeof(WallFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".GroundFilled", typeof(GroundFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".HangingFilled", typeof(HangingFilled));





            // Register Legacy Base Woooden Item
            api.RegisterItemClass(Mod.Info.ModID + ".LegacyBaseWoodenHolder", typeof(LegacyBaseWoodenHolder));
            // Register Legacy Empty Holders
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyWoodenHolderEmpty", typeof(LegacyWoodenHolderEmpty));
            // The legacy classes keep older block codes working next to the plank-variant holders
            // above.
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyGroundHolderEmpty", typeof(LegacyGroundHolderEmpty));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyHangingHolderEmpty", typeof(LegacyHangingHolderEmpty));
            // Register Legacy Filled Holders
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyWoodenHolderFilled", typeof(LegacyWoodenHolderFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyGroundHolderFilled", typeof(LegacyGroundHolderFilled));
            api.RegisterBlockClass(Mod.Info.ModID + ".LegacyHangingHolderFilled", typeof(LegacyHangingHolderFilled));
        }
    }
}
