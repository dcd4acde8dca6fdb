/*
 * Tests for the AutoAtlas mod, whose effects on global state must last only as long as its host.
 * Starting it raises GlobalConstants.MaxAnimatedElements to 230, writes a config with MaxAtlasSize
 * 8192, answers 8192 for atlas-size settings and rebuilds the atlas managers at that limit.
 * Disposing the host restores the limit, the settings and 4096-wide managers. A config below the
 * defaults changes nothing and installs no patch.
 */
using System.IO;
using System.Linq;
using AutoAtlas;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Config;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Xunit;

namespace Tests.P002
{
    public class P002AutoAtlasTests
    {
        const string Part = "002_AutoAtlas";

        /// <summary>
        /// The config path the mod writes to and the test pre-writes in the setup callback.
        /// </summary>
        static string ConfigFile(GameHost host) => Path.Combine(host.DataPath, "ModConfig", "autoatlas.json");

        [Fact]
        public void StartRaisesAnimatedElementLimitAndStoresConfig()
        {
            // The limit is static, so it is read before start to check that it is restored after
            // disposal.
            int before = GlobalConstants.MaxAnimatedElements;
            using (var host = TestHost.Start(typeof(AutoAtlasModSystem), Part))
            {
                Assert.Equal(230, GlobalConstants.MaxAnimatedElements);
                var config = JObject.Parse(File.ReadAllText(ConfigFile(host)));
                Assert.Equal(8192, (int)config["MaxAtlasSize"]);
            }
            Assert.Equal(before, GlobalConstants.MaxAnimatedElements);
        }

        [Fact]
        public void PatchAnswersConfiguredSizeForAtlasKeysOnly()
        {
            // A settings object made before start shows that the patch also covers existing
            // instances.
            var settings = new SettingsBase();
            settings.IntSettings["maxTextureAtlasHeight"] = 512;
            settings.IntSettings["other"] = 7;
            using (TestHost.Start(typeof(AutoAtlasModSystem), Part))
            {
                Assert.Equal(8192, settings.GetIntSetting("maxTextureAtlasHeight"));
                Assert.Equal(8192, Vintagestory.Client.NoObf.ClientSettings.MaxTextureAtlasWidth);
                // Only atlas-size keys are answered, so other keys keep their stored value.
                Assert.Equal(7, settings.GetIntSetting("other"));
            }
            Assert.Equal(512, settings.GetIntSetting("maxTextureAtlasHeight"));
        }

        [Fact]
        public void AtlasManagersAreRebuiltWithRaisedLimitAndAgainOnDispose()
        {
            TextureAtlasManager old = null, raised;
            ClientMain game;
            // The callback captures the entity atlas manager before start so the test can check
            // that it was disposed and replaced.
            using (var host = TestHost.Start(typeof(AutoAtlasModSystem), Part, h => old = h.Client.Game.EntityAtlasManager))
            {
                game = host.Client.Game;
                raised = game.EntityAtlasManager;
                Assert.True(old.Disposed);
                Assert.Equal(8192, raised.MaxWidth);
                Assert.Equal(8192, game.BlockAtlasManager.MaxHeight);
            }
            Assert.True(raised.Disposed);
            // On disposal, the managers are rebuilt once more at 4096.
            Assert.Equal(4096, game.EntityAtlasManager.MaxWidth);
        }

        [Fact]
        public void ConfigBelowDefaultsChangesNothing()
        {
            TextureAtlasManager old = null;
            int before = GlobalConstants.MaxAnimatedElements;
            using var host = TestHost.Start(typeof(AutoAtlasModSystem), Part, h =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(h)));
                // Both values are below the defaults.
                File.WriteAllText(ConfigFile(h), "{\"MaxAtlasSize\":1024,\"MaxAnimatedElements\":10}");
                old = h.Client.Game.BlockAtlasManager;
            });
            Assert.Equal(before, GlobalConstants.MaxAnimatedElements);
            Assert.Same(old, host.Client.Game.BlockAtlasManager);
            // GetPatchInfo returns null for an unpatched method, so the null check counts that
            // case as no patch by AutoAtlas.
            Assert.False(Harmony.GetPatchInfo(AccessTools.Method(typeof(SettingsBase), "GetIntSetting"))?.Owners.Contains("AutoAtlas") ?? false);
        }
    }
}
