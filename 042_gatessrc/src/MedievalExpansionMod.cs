/*
 * Registers the mod's block, block entity, block entity behavior and item classes with the game
 * API, then applies its Harmony patches in Start, which runs on each side. The client side creates
 * the RoomRefridgePositionManager singleton and disposes it when the player leaves the world. The
 * server side sets up the repairer, writes default config and power data through FileManager, and
 * creates the same position manager. All of these shared helpers are disposed at server shutdown.
 * Dispose removes the Harmony patches only if this instance applied them.
 */
using gates.src.block;
using gates.src.blockentity;
using HarmonyLib;
using medievalexpansion.src.block;
using medievalexpansion.src.blockentity;
using medievalexpansion.src.busineslogic;
using medievalexpansion.src.interfaces;
using medievalexpansion.src.item;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using BlockGrasIceMixPile = medievalexpansion.src.block.BlockGrasIceMixPile;
using BEGrasIceMixPile = medievalexpansion.src.blockentity.BEGrasIceMixPile;
using BEBehaviorRoomRefridge = medievalexpansion.src.blockentity.BEBehaviorRoomRefridge;
using ItemGrasIceMix = medievalexpansion.src.item.ItemGrasIceMix;
using Streetlight = medievalexpansion.src.block.Streetlight;
using BlockStreetLightLantern = medievalexpansion.src.block.BlockStreetlightLantern;
using BEStreetLightLantern = medievalexpansion.src.blockentity.BEStreetlightLantern;
using WaterWheel = medievalexpansion.src.block.mechanical.WaterWheel;
using BEWaterWheel = medievalexpansion.src.blockentity.mechanical.BEWaterWheel;
using BEBehaviorWaterWheel = medievalexpansion.src.blockentity.mechanical.BEBehaviorWaterWheel;
using WaterWheelPenstock = medievalexpansion.src.block.mechanical.WaterWheelPenstock;
using BEWaterWheelPenstock = medievalexpansion.src.blockentity.mechanical.BEWaterWheelPenstock;
using BEBehaviorWaterWheelPenstock = medievalexpansion.src.blockentity.mechanical.BEBehaviorWaterWheelPenstock;
using FloorPlate = gates.src.block.FloorPlate;
using FloorPlateEntity = gates.src.blockentity.FloorPlateEntity;

namespace gates.src
{
    public class MedievalExpansionMod : ModSystem
    {
        /// <summary>
        /// ASSET_DOMAIN is built from MOD_ID once, when the type is initialized, so assigning
        /// MOD_ID later does not change ASSET_DOMAIN.
        /// </summary>
        public static string MOD_ID = "medievalexpansion";
        public static string ASSET_DOMAIN = MOD_ID + ":";
        private ICoreServerAPI sapi;
        private Harmony harmony;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            // Each class is registered under its nameof name, and block, item and entity JSON must
            // refer to that exact string.
            api.RegisterBlockClass(nameof(BlockGrasIceMixPile), typeof(BlockGrasIceMixPile));
            api.RegisterBlockEntityClass(nameof(BEGrasIceMixPile), typeof(BEGrasIceMixPile));
            api.RegisterBlockEntityBehaviorClass(nameof(BEBehaviorRoomRefridge), typeof(BEBehaviorRoomRefridge));
            api.RegisterBlockClass(nameof(BlockFireBrazier), typeof(BlockFireBrazier));
            api.RegisterBlockEntityClass(nameof(BEFireBrazier), typeof(BEFireBrazier));
            api.RegisterBlockClass(nameof(Portcullis), typeof(Portcullis));
            api.RegisterBlockEntityClass(nameof(PortcullisEntity), typeof(PortcullisEntity));
            api.RegisterBlockClass(nameof(Gate), typeof(Gate));
            api.RegisterBlockEntityClass(nameof(GateEntity), typeof(GateEntity));
            api.RegisterBlockClass(nameof(Drawbridge), typeof(Drawbridge));
            api.RegisterBlockEntityClass(nameof(DrawbridgeEntity), typeof(DrawbridgeEntity));
            api.RegisterBlockClass(nameof(Streetlight), typeof(Streetlight));
            // nameof on a using alias gives the alias identifier, so this class is registered as
            // "BlockStreetLightLantern" with a capital L, not under its declared name.
            api.RegisterBlockClass(nameof(BlockStreetLightLantern), typeof(BlockStreetLightLantern));
            api.RegisterBlockEntityClass(nameof(BEStreetLightLantern), typeof(BEStreetLightLantern));
            api.RegisterBlockClass(nameof(WaterWheel), typeof(WaterWheel));
            api.RegisterBlockEntityClass(nameof(BEWaterWheel), typeof(BEWaterWheel));
            api.RegisterBlockEntityBehaviorClass(nameof(BEBehaviorWaterWheel), typeof(BEBehaviorWaterWheel));
            api.RegisterBlockClass(nameof(WaterWheelPenstock), typeof(WaterWheelPenstock));
            api.RegisterBlockEntityClass(nameof(BEWaterWheelPenstock), typeof(BEWaterWheelPenstock));
            api.RegisterBlockEntityBehaviorClass(nameof(BEBehaviorWaterWheelPenstock), typeof(BEBehaviorWaterWheelPenstock));
            api.RegisterItemClass(nameof(ItemRepairKit), typeof(ItemRepairKit));
            api.RegisterItemClass(nameof(ItemGrasIceMix), typeof(ItemGrasIceMix));

            // Register FloorPlate and its entity
            api.RegisterBlockClass(nameof(FloorPlate), typeof(FloorPlate));
            api.RegisterBlockEntityClass(nameof(FloorPlateEntity), typeof(FloorPlateEntity));


            // --- Debug: confirm mod is loading ---
            api.World.Logger.Event("Medieval Expansion Mod Patch v1.4.1 loading");

            // --- Apply Harmony Patches ---
            if (!Harmony.HasAnyPatches("de.syvolor.medievalexpansion.patch"))
            {
                // Start runs for each side's API, and both can share one process. The
                // HasAnyPatches check lets only the first instance patch. The second instance
                // leaves harmony null, so its Dispose does not unpatch.
                harmony = new Harmony("de.syvolor.medievalexpansion.patch");
                // PatchAll applies every Harmony patch class found in the calling assembly.
                harmony.PatchAll();
            }
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            // The client keeps its own position manager instance, which lives until LeftWorld
            // fires.
            RoomRefridgePositionManager.Instance();
            api.Event.LeftWorld += OnWorldLeft;
        }

        private void OnWorldLeft()
        {
            RoomRefridgePositionManager.Dispose();
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            medievalexpansion.src.util.Repairer.Create(api);
            // The default general config is written first. EnsureNewToggleKeys then runs on the
            // existing config, and the power data comes last.
            FileManager.Instance(api).CreateDefaultGeneralConfig();
            FileManager.Instance(api).EnsureNewToggleKeys();
            FileManager.Instance(api).CreateDefaultPowerData();
            RoomRefridgePositionManager.Instance();
            // Server-side singletons are torn down in the Shutdown run phase, not in Dispose.
            sapi.Event.ServerRunPhase(EnumServerRunPhase.Shutdown, OnShutDown);
        }

        private void OnShutDown()
        {
            medievalexpansion.src.util.Repairer.Dispose();
            FileManager.Dispose();
            WaterwheelHelper.Dispose();
            RoomRefridgePositionManager.Dispose();
        }

        public override void Dispose()
        {
            // UnpatchAll with this instance's id removes only the patches registered under that
            // id.
            harmony?.UnpatchAll(harmony.Id);
            harmony = null;
            base.Dispose();
        }
    }
}
