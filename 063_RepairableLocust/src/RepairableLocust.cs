/*
 * Mod entry point: applies Harmony patches before startup and registers the mod's entity,
 * behavior, item and AI task classes on both sides. On the server it loads
 * RepairableLocustConfig.json, or creates it, into the static Config that other classes read.
 */
using HarmonyLib;

using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace RepairableLocust
{
    public class RepairableLocust : ModSystem
    {
        public class RepairableLocustConfig
        {
            public bool DisableProspectAssist = false;
            public bool MustBeTinkererToPlaceLocusts = true;
            public int DamageCap = 5;
        }
        /// <summary>
        /// Only StartServerSide assigns this, so it stays null on a client; readers must supply
        /// their own default.
        /// </summary>
        public static RepairableLocustConfig Config { get; private set; }

        private Harmony harmony;
        private ICoreServerAPI sapi;

        public override void StartPre(ICoreAPI api)
        {
            // PatchAll applies every Harmony patch in this assembly under this id, here in
            // StartPre so they are in place before Start runs.
            harmony = new Harmony("allarix.repairablelocust");
            harmony.PatchAll();
        }

        public override void Start(Vintagestory.API.Common.ICoreAPI api)
        {
            api.RegisterEntityBehaviorClass("repairablelocustcommandable", typeof(EntityBehaviorRepairableLocustCommandable));
            api.RegisterEntity("EntityRepairableLocust", typeof(EntityRepairableLocust));
            api.RegisterItemClass("ItemPickupRepairableLocust", typeof(ItemPickupRepairableLocust));

            // These string codes are the names other assets use to refer to the tasks, so renaming
            // one breaks any reference to it.
            AiTaskRegistry.Register<AiTaskSeekTargetingEntityRepairableLocust>("seektargetingentityrepairablelocust");
            AiTaskRegistry.Register<AiTaskMeleeAttackTargetingEntityRepairableLocust>("meleeattacktargetingentityrepairablelocust");
            AiTaskRegistry.Register<AiTaskSeekDirectedTarget>("locustseekdirectedtarget");
            AiTaskRegistry.Register<AiTaskMeleeAttackDirectedTarget>("locustmeleeattackdirectedtarget");
            AiTaskRegistry.Register<AiTaskProspectingAssist>("locustprospectingassist");
            AiTaskRegistry.Register<AiTaskExcavateQueuedBlocks>("locustexcavatequeedblocks");
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            base.StartServerSide(api);
            sapi = api;

            try
            {
                Config = sapi.LoadModConfig<RepairableLocustConfig>("RepairableLocustConfig.json");
                // A null result means no config was found, so defaults are written out for
                // editing.
                if (Config == null)
                {
                    Config = new RepairableLocustConfig();
                    sapi.StoreModConfig(Config, "RepairableLocustConfig.json");
                }
            }
            catch (System.Exception ex)
            {
                sapi.Logger.Error("[RepairableLocustConfig] Error loading config, using defaults: {0}", ex);
                // After a load error the defaults are used but not saved, leaving the existing
                // file as it was.
                Config = new RepairableLocustConfig();
            }

            sapi.Logger.Notification($"[RepairableLocustConfig] Config loaded: DisableProspectAssist={Config.DisableProspectAssist}, DamageCap={Config.DamageCap}");
        }

        public override void Dispose()
        {
            // Unpatches only the patches registered under this mod's Harmony id.
            harmony?.UnpatchAll(harmony.Id);
            harmony = null;
            base.Dispose();
        }
    }
}
