/*
 * Round-trips the mod's two JSON config files through Load and Save on a test host, then edits
 * only the stored "fileversion" field to check that a file from another version is thrown away. In
 * that case Load returns default values and rewrites the file stamped with the current version.
 * ConfigFile resolves the same path the loaders write to. SetFileVersion changes just that one
 * field, so any reset seen afterwards comes from the version alone and not from the saved content.
 */
using System.IO;
using dravolor.src;
using dravolor.src.system;
using Newtonsoft.Json.Linq;
using Vintagestory.Common;
using Xunit;

namespace Tests.P028
{
    public class P028ConfigTests
    {
        /// <summary>
        /// Joins the given parts under the host's data folder and its ModConfig folder, so the
        /// spell file resolves to ModConfig/dravolor/rbmspellconfig.json.
        /// </summary>
        static string ConfigFile(GameHost host, params string[] parts) => Path.Combine(host.DataPath, "ModConfig", Path.Combine(parts));

        /// <summary>
        /// Parses the whole file, replaces only "fileversion" and writes it back, so every other
        /// value stays exactly as Save left it.
        /// </summary>
        static void SetFileVersion(string file, string version)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            json["fileversion"] = version;
            File.WriteAllText(file, json.ToString());
        }

        [Fact]
        public void SpellConfigKeepsSavedValuesAndIsResetOnAnotherVersion()
        {
            using var host = new GameHost();
            var fresh = RMModConfigSpells.Load(host.Server);
            var file = ConfigFile(host, "dravolor", "rbmspellconfig.json");
            Assert.True(File.Exists(file));
            Assert.Equal(RMReferences.mod_version, fresh.fileversion);
            Assert.Equal(10, fresh.SUMMONOBJECTHOE1_BASE_MANACOST);

            fresh.DIG1_BASE_STATS = 2f;
            fresh.DIG1_BASE_MANACOST = 7;
            fresh.DIG1_BASE_RANGE = 4.5f;
            fresh.REGENERATION1_BASE_TIMETOLIVEBUBBLE = 9000L;
            RMModConfigSpells.Save(host.Server, fresh);
            var loaded = RMModConfigSpells.Load(host.Server);
            Assert.Equal(2f, loaded.DIG1_BASE_STATS);
            Assert.Equal(7, loaded.DIG1_BASE_MANACOST);
            Assert.Equal(4.5f, loaded.DIG1_BASE_RANGE);
            Assert.Equal(9000L, loaded.REGENERATION1_BASE_TIMETOLIVEBUBBLE);

            // The DIG1 values saved above are still in the file, so reading 0 back for both shows
            // that the stale version, not the content, decided the reset.
            SetFileVersion(file, "0.0.1");
            var reset = RMModConfigSpells.Load(host.Server);
            Assert.Equal(0f, reset.DIG1_BASE_STATS);
            Assert.Equal(0, reset.DIG1_BASE_MANACOST);
            Assert.Equal(RMReferences.mod_version, (string)JObject.Parse(File.ReadAllText(file))["fileversion"]);
        }

        [Fact]
        public void MainConfigKeepsSavedValuesAndIsResetOnAnotherVersion()
        {
            using var host = new GameHost();
            var config = RMModConfig.Load(host.Server);
            var file = ConfigFile(host, "dravolor", "DravoLorConfig.json");
            Assert.True(File.Exists(file));
            Assert.False(config.MAGICSYSTEM_PVP_ENABLED);

            config.MAGICSYSTEM_PVP_ENABLED = true;
            config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER = 2.5d;
            RMModConfig.Save(host.Server, config);
            var loaded = RMModConfig.Load(host.Server);
            Assert.True(loaded.MAGICSYSTEM_PVP_ENABLED);
            Assert.Equal(2.5d, loaded.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER);

            // Any version other than the current one resets the file; the last assertion reads
            // "4.0.0" from disk as the main file's current stamp.
            SetFileVersion(file, "3.9.9");
            var reset = RMModConfig.Load(host.Server);
            Assert.False(reset.MAGICSYSTEM_PVP_ENABLED);
            Assert.Equal(1.35d, reset.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER);
            Assert.Equal("4.0.0", (string)JObject.Parse(File.ReadAllText(file))["fileversion"]);
        }
    }
}
