/*
 * Reads and writes the spell configuration through the game API's mod config storage. Load and
 * Save build the same relative path, an optional config folder followed by filename, so the file
 * written is the one read back. Load writes a default config when none is stored, and replaces the
 * stored config with defaults when its version differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Vintagestory.API.Common;

namespace dravolor.src
{
    public partial class RMModConfigSpells
    {
        /// <summary>
        /// Appended to the path by both Load and Save; Path.Combine throws if it is null, so set it
        /// before either call.
        /// </summary>
        public static string filename;

        public static RMModConfigSpells Load(ICoreAPI api)
        {
            // create path
            List<string> subdirectories = new List<string>();

            // The folder is only prepended when it is non-empty, so folder "X" and filename
            // "f.json" give X/f.json, otherwise just f.json.
            if (!string.IsNullOrEmpty(ConfigurationLibraryCompat.ConfigLibraryConstants.ModConfigFolder))
            {
                subdirectories.Add(ConfigurationLibraryCompat.ConfigLibraryConstants.ModConfigFolder);
            }

            subdirectories.Add(filename);

            string text1 = Path.Combine(subdirectories.ToArray());

            // load config
            RMModConfigSpells modConfigRM = api.LoadModConfig<RMModConfigSpells>(text1);
            // A null result means nothing was loaded; a default is saved so the file exists next
            // time.
            if (modConfigRM == null)
            {
                modConfigRM = new RMModConfigSpells();
                Save(api, modConfigRM);

                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("      Spell config created. (RBM)     ");
                RMReferences.Logger("<<<================================>>>");
            }
            else if (!modConfigRM.fileversion.Equals("2.6.1"))
            {
                modConfigRM = new RMModConfigSpells();
                Save(api, modConfigRM);

                RMReferences.Logger("<<<================================>>>");
                RMReferences.Logger("       Reset spell config. (RBM)      ");
                RMReferences.Logger("<<<================================>>>");
            }

            // Logged on every path, including after a create or reset.
            RMReferences.Logger("<<<================================>>>");
            RMReferences.Logger("      Loaded spell config. (RBM)      ");
            RMReferences.Logger("<<<================================>>>");
            return modConfigRM;
        }


        public static void Save(ICoreAPI api, RMModConfigSpells config) {

            // create path
            List<string> subdirectories = new List<string>();

            if (!string.IsNullOrEmpty(ConfigurationLibraryCompat.ConfigLibraryConstants.ModConfigFolder))
            {
                subdirectories.Add(ConfigurationLibraryCompat.ConfigLibraryConstants.ModConfigFolder);
            }

            subdirectories.Add(filename);

            string text1 = Path.Combine(subdirectories.ToArray());
            api.StoreModConfig(config, text1);
        }

        public static void ApplyConfigs(ICoreAPI api, RMModConfigSpells config)
        {
        }

        /// <summary>
        /// Load compares this to "2.6.1" to decide whether stored values are kept.
        /// </summary>
        public string fileversion;
    }
}
