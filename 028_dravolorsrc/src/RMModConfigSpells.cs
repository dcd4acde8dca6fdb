/*
 * Reads the spell settings file, which sits in a subfolder named by the mod id when one is set. It
 * replaces the file with defaults when the file is absent or its stored fileversion differs from
 * the running mod version. Load and Save build the path the same way, so anything saved is found
 * on the next load. ApplyConfigs takes a loaded config but performs no action.
 */
using Cairo;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src
{
    public partial class RMModConfigSpells
    {
        //
        // File version.
        //

        public string fileversion = RMReferences.mod_version;

        //
        // File name.
        //

        public static string filename = "rbmspellconfig.json";

        //
        // Load mod config.
        //

        public static RMModConfigSpells Load(ICoreAPI api)
        {
            //
            // Try to load existing configuration.
            //

            List<string> list = new List<string>();
            // With an empty or null mod id the file goes straight into the config folder; an id of
            // abc gives abc/rbmspellconfig.json on a system using '/'.
            if (!string.IsNullOrEmpty(RMReferences.modid))
            {
                list.Add(RMReferences.modid);
            }
            list.Add(filename);
            string configPath = Path.Combine(list.ToArray());
            // A null result is treated below as a missing file.
            RMModConfigSpells rmModConfig = api.LoadModConfig<RMModConfigSpells>(configPath);

            //
            // Check mod config.
            //

            if (rmModConfig == null)
            {
                rmModConfig = new RMModConfigSpells();
                // Defaults are written at once so the next load finds a file stamped with the
                // current version.
                RMModConfigSpells.Save(api, rmModConfig);
                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("      Spell config created. (RBM)     ");
                RMReferences.Logger("<<<================================>>>");
            }
            else if (!rmModConfig.fileversion.Equals(RMReferences.mod_version))
            {
                // A version mismatch discards every stored value, including ones that are still
                // valid, and keeps only the defaults.
                rmModConfig = new RMModConfigSpells();
                RMModConfigSpells.Save(api, rmModConfig);
                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("       Reset spell config. (RBM)      ");
                RMReferences.Logger("<<<================================>>>");
            }

            //
            // Return result.
            //

            RMReferences.Logger("<<<================================>>>");
            // This message is logged on every path, including after a create or a reset.
            RMReferences.Logger("      Loaded spell config. (RBM)      ");
            RMReferences.Logger("<<<================================>>>");

            // The result is never null: it is either the stored settings or fresh defaults.
            return rmModConfig;
        }

        //
        // Save mod config.
        //

        public static void Save(ICoreAPI api, RMModConfigSpells config)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(RMReferences.modid))
            {
                list.Add(RMReferences.modid);
            }
            list.Add(filename);
            string configPath = Path.Combine(list.ToArray());
            // This must stay in step with Load's path building, or saved settings would not be
            // read back.
            api.StoreModConfig(config, configPath);
        }
        //
        //  Apply configs.
        //

        public static void ApplyConfigs(ICoreAPI api, RMModConfigSpells config)
        {
            //
            //  Execute
            //

            // None.

            //
            //  Exit.
            //

            return;
        }
    }
}
