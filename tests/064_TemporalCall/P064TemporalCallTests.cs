using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TemporalCall;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P064
{
    public class P064TemporalCallTests : System.IDisposable
    {
        static readonly string[] HarmonyIds = { "lansatia.temporalcall", "temporalcall.hidehotbargear", "temporalcall.hidegearrenderer", "lansatia.temporalcall.chatsilencer", "temporalcall.thunderlord" };

        // The part patches once per process and never unpatches: each test clears the flags, and takes the patches off again.
        static void ResetPatchFlags()
        {
            const BindingFlags S = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(TemporalCallHarmonyBootstrap).GetField("_isPatched", S).SetValue(null, false);
            typeof(ClientTemporalCallEffects).GetField("harmonyPatched", S).SetValue(null, false);
            foreach (var name in new[] { "TemporalCall.HotbarTemporalGearHider", "TemporalCall.MachineGearRendererHider" })
                typeof(TemporalCallModSystem).Assembly.GetType(name).GetField("patched", S).SetValue(null, false);
        }

        public void Dispose()
        {
            foreach (var id in HarmonyIds) new Harmony(id).UnpatchAll(id);
            ResetPatchFlags();
        }

        static GameHost Start(string clientConfigJson = null)
        {
            ResetPatchFlags();
            var host = TestHost.Start(typeof(TemporalCallModSystem), "064_TemporalCall", h =>
            {
                if (clientConfigJson == null) return;
                var dir = Path.Combine(h.DataPath, "ModConfig");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "TemporalSymphonyConfig.json"), clientConfigJson);
            });
            host.Join("Tom");
            return host;
        }

        static SystemTemporalStability Stability(ICoreAPI api) => api.ModLoader.GetModSystem<SystemTemporalStability>();

        [Fact]
        public void ApproachingStormSendsWarningThatStartsClientEffects()
        {
            using var host = Start();
            var storm = Stability(host.Server).StormData;
            storm.nextStormTotalDays = host.Server.World.Calendar.TotalDays + 0.2;
            host.Tick(3000);
            Assert.Contains(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.EndsWith("tempwarning1.ogg"));
            Assert.True(host.Client.RenderImpl.ShaderUniforms.GlitchStrength > 0f);
        }

        [Fact]
        public void TempsymImminentCommandWarnsAfterFiveSeconds()
        {
            using var host = Start();
            Assert.Equal("Imminent warning debug scheduled in 5 seconds.", host.RunLine("/tempsym imminent"));
            host.Tick(4000);
            Assert.DoesNotContain(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.EndsWith("tempwarning2.ogg"));
            host.Tick(1500);
            Assert.Contains(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.EndsWith("tempwarning2.ogg"));
        }

        [Fact]
        public void VanillaStormChatIsSilenced()
        {
            using var host = Start();
            var storm = Stability(host.Server).StormData;
            storm.stormDayNotify = 1;
            storm.nextStormTotalDays = host.Server.World.Calendar.TotalDays + 0.5;
            host.Tick(2500);
            Assert.Equal(-1, storm.stormDayNotify);
            Assert.DoesNotContain(((ServerPlayer)host.Server.World.PlayerByUid("uid-Tom")).Messages, m => m.Contains("temporal storm"));
        }

        [Fact]
        public void MusicEngineIsBlockedWhileEffectsRun()
        {
            using var host = Start();
            var blockMusic = typeof(TemporalCallModSystem).Assembly.GetType("TemporalCall.TemporalCallRuntime").GetField("BlockMusic");
            blockMusic.SetValue(null, true);
            try
            {
                host.Tick(1500);
                Assert.Null(host.Client.CurrentMusicTrack);
            }
            finally { blockMusic.SetValue(null, false); }
            host.Tick(1000);
            Assert.NotNull(host.Client.CurrentMusicTrack);
        }

        [Fact]
        public void HotbarGearIsHiddenWhenConfigured()
        {
            using var host = Start("{ \"HideHotbarGear\": true }");
            var hud = new HudHotbar(host.Client);
            host.Client.RenderImpl.Drawn.Clear();
            hud.OnRenderGUI(0.05f);
            Assert.Empty(host.Client.RenderImpl.Drawn);
        }
    }
}
