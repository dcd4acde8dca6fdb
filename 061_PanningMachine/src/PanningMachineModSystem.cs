/*
 * Registers the panning machine's block, block entity and behaviour classes under names prefixed
 * with the mod ID, then loads the settings into a shared static Config. Config starts as defaults
 * and is replaced only once loading has produced a result.
 */
using PanningMachine.src;
using System;
using Vintagestory.API.Common;

namespace PanningMachine {
    public class PanningMachineModSystem : ModSystem {
        public static PanningMachineConfigData Config {
            get; private set;
        } = new();

        private const string configFilename = "PanningMachineConfigData.json";

        public override void Start(ICoreAPI api) {
            base.Start(api);
            api.RegisterBlockEntityClass(Mod.Info.ModID + ".BEPanningMachine", typeof(BEPanningMachine));
            api.RegisterBlockClass(Mod.Info.ModID + ".BlockPanningMachine", typeof(BlockPanningMachine));
            api.RegisterBlockClass(Mod.Info.ModID + ".BlockMPMultiblockPanningMachine", typeof(BlockMPMultiblockPanningMachine));
            api.RegisterBlockEntityBehaviorClass(Mod.Info.ModID + ".BEBehaviorPanningMachine", typeof(BEBehaviorPanningMachine));
            TryToLoadConfig(api);
        }

        /// <summary>
        /// A null result from LoadModConfig means no saved settings were found, so defaults are
        /// written out to create the file.
        /// </summary>
        void TryToLoadConfig(ICoreAPI api) {
            try {
                Config = api.LoadModConfig<PanningMachineConfigData>(configFilename);
                if(Config is null) {
                    Config = new PanningMachineConfigData();
                    api.StoreModConfig(Config, configFilename);
                }
            } catch(Exception e) {
                Mod.Logger.Error("Could not load config! Loading default settings instead.");
                Mod.Logger.Error(e);
                Config = new PanningMachineConfigData();
            }
        }
    }
}
