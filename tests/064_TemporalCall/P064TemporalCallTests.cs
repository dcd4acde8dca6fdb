/*
 * Exercises the TemporalCall mod system inside a test host, driving it with chat commands and
 * simulated ticks. The tests check the results in sounds, camera shake, rendering, music and
 * config files. Each test starts a fresh host, optionally with client and server config JSON,
 * after clearing the mod's static Harmony patch flags through reflection. Dispose unpatches every
 * Harmony id and clears the flags again, so the next host patches from scratch. Tests needing two
 * hosts call Dispose by hand between them. Storm timing is steered by writing
 * SystemTemporalStability's StormData fields directly and then ticking.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TemporalCall;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P064
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, which is what keeps
    /// patches from leaking between tests.
    /// </summary>
    public class P064TemporalCallTests : System.IDisposable
    {
        /// <summary>
        /// Dispose unpatches only these owner ids, so patches applied under any other id would
        /// survive into the next test.
        /// </summary>
        static readonly string[] HarmonyIds = { "lansatia.temporalcall", "temporalcall.hidehotbargear", "temporalcall.hidegearrenderer", "lansatia.temporalcall.chatsilencer", "temporalcall.thunderlord" };

        // The part patches once per process and never unpatches: each test clears the flags, and takes the patches off again.
        static void ResetPatchFlags()
        {
            // The flags are private statics, so lookup needs NonPublic and Static; if a field is
            // renamed, GetField returns null and SetValue throws NullReferenceException.
            const BindingFlags S = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(TemporalCallHarmonyBootstrap).GetField("_isPatched", S).SetValue(null, false);
            typeof(ClientTemporalCallEffects).GetField("harmonyPatched", S).SetValue(null, false);
            // These two types are found by full name in the mod's assembly rather than with
            // typeof.
            foreach (var name in new[] { "TemporalCall.HotbarTemporalGearHider", "TemporalCall.MachineGearRendererHider" })
                typeof(TemporalCallModSystem).Assembly.GetType(name).GetField("patched", S).SetValue(null, false);
        }

        public void Dispose()
        {
            // UnpatchAll(id) removes only patches owned by that id; the flags are reset afterwards
            // so the mod's guards let it patch again.
            foreach (var id in HarmonyIds) new Harmony(id).UnpatchAll(id);
            ResetPatchFlags();
        }

        /// <summary>
        /// Each argument is raw JSON written verbatim before the mod loads; null writes no file,
        /// leaving the mod to its own defaults.
        /// </summary>
        static GameHost Start(string clientConfigJson = null, string serverConfigJson = null)
        {
            ResetPatchFlags();
            var host = TestHost.Start(typeof(TemporalCallModSystem), "064_TemporalCall", h =>
            {
                var dir = Path.Combine(h.DataPath, "ModConfig");
                Directory.CreateDirectory(dir);
                // The client file is TemporalSymphonyConfig.json and the server file
                // TemporalSymphonyServerConfig.json, the same names the config test reads back.
                if (clientConfigJson != null) File.WriteAllText(Path.Combine(dir, "TemporalSymphonyConfig.json"), clientConfigJson);
                if (serverConfigJson != null) File.WriteAllText(Path.Combine(dir, "TemporalSymphonyServerConfig.json"), serverConfigJson);
            });
            // A joined player gives commands a caller and client effects a player entity and
            // position.
            host.Join("Tom");
            // The stand-in's calendar starts past the storm's day: put the next storm 5 days ahead, so each test begins outside a storm.
            Stability(host.Server).StormData.nextStormTotalDays = host.Server.World.Calendar.TotalDays + 5;
            return host;
        }

        static SystemTemporalStability Stability(ICoreAPI api) => api.ModLoader.GetModSystem<SystemTemporalStability>();

        /// <summary>
        /// Null entries in the sound log are skipped, and prefix matching counts numbered variants,
        /// so "thunder/specialthunder" matches any suffix after it.
        /// </summary>
        static bool Heard(GameHost host, string prefix) => host.Client.WorldImpl.Sounds.Any(s => s != null && s.StartsWith(prefix));

        [Fact]
        public void QuakeCommandShakesEachFrameAndEndsWithItsLength()
        {
            using var host = Start();
            Assert.Equal("Debug quake 15s requested.", host.RunLine("/tempsym quake 15"));
            // Single also asserts the rumble was loaded exactly once.
            var rumble = host.Client.WorldImpl.LoadedSounds.Single(s => s.Params.Location.ToString() == "temporalsymphony:sounds/tempquake3");
            Assert.True(rumble.IsPlaying);
            // The shake callback sets the shake (at most 0.3) and registers itself again for the next frame.
            host.Client.WorldImpl.CameraShake = 5f;
            host.Tick(50);
            Assert.True(host.Client.WorldImpl.CameraShake <= 0.3f);
            // After 50 + 14850 = 14900 ms the 15 s quake is still running; 200 ms more reaches
            // 15100 ms, past its end.
            host.Tick(14850);
            Assert.False(rumble.IsDisposed);
            host.Tick(200);
            Assert.True(rumble.IsDisposed);
            Assert.Equal(0f, host.Client.WorldImpl.CameraShake);
        }

        [Fact]
        public void StrikeCommandSendsTenBrownBoltsWithTheirThunder()
        {
            using var host = Start();
            Assert.Equal("Debugging lightning strikes, brace yourself...", host.RunLine("/tempsym strike"));
            const string Thunder = "temporalsymphony:sounds/thunder/specialthunder";
            // At 950 ms nothing has sounded; the next 50 ms reaches the 1 s mark of the first
            // bolt.
            host.Tick(950);
            Assert.False(Heard(host, Thunder));
            // The first bolt falls after 1 s; the brown flash lives for less than a frame.
            host.Tick(50);
            Assert.Single(host.Client.WorldImpl.Sounds, s => s != null && s.StartsWith(Thunder));
            // The rest follow 1 to 5 s apart, each with its thunder.
            host.Tick(45000);
            Assert.Equal(10, host.Client.WorldImpl.Sounds.Count(s => s != null && s.StartsWith(Thunder)));
        }

        /// <summary>
        /// The static field is private, so the tripod's AnimationUtil is read by reflection; every
        /// call reads it afresh, so a second host gets its own value.
        /// </summary>
        static AnimationUtil Tripod() => (AnimationUtil)typeof(ThunderlordPatch).GetField("thunderlordAnimUtilInstance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        [Fact]
        public void ThunderlordShownOutsideAStormRoarsWalksAndHides()
        {
            using var host = Start();
            host.Tick(100);
            var tripod = Tripod();
            // The next storm lies 5 days ahead, so the tripod is not rendered.
            Assert.False(tripod.renderer.ShouldRender);

            Assert.Equal("Thunderlord forced visible.", host.RunLine("/tempsym thunderlord show"));
            host.Tick(1000);
            Assert.True(tripod.renderer.ShouldRender);
            // After 1 s of forced visibility its alpha has reached at least 0.65.
            Assert.True(tripod.renderer.renderColor.A >= 0.65f);

            Assert.Equal("Thunderlord roar requested.", host.RunLine("/tempsym thunderlord roar"));
            host.Tick(100);
            Assert.True(ThunderlordPatch.IsThunderlordRoaring());
            // One roar cycle, then it walks on with footsteps.
            host.Tick(3000);
            Assert.False(ThunderlordPatch.IsThunderlordRoaring());
            Assert.True(tripod.animator.GetAnimationState("walk").Running);
            Assert.True(Heard(host, "temporalsymphony:sounds/thunderlord/step"));

            Assert.Equal("Thunderlord visibility reset to vanilla.", host.RunLine("/tempsym thunderlord hide"));
            // Six seconds after hide, rendering is off again.
            host.Tick(6000);
            Assert.False(tripod.renderer.ShouldRender);
        }

        [Fact]
        public void GearHidersFollowTheirConfig()
        {
            // With no config file, drawing the hotbar produces draw calls, so the gear is not
            // hidden by default.
            using (var host = Start())
            {
                // The HUD is built directly and rendered once; Drawn is cleared first so only this
                // frame's draws are counted.
                var hud = new HudHotbar(host.Client);
                host.Client.RenderImpl.Drawn.Clear();
                hud.OnRenderGUI(0.05f);
                Assert.NotEmpty(host.Client.RenderImpl.Drawn);
            }
            // Without this call the second Start would find the first host's patches still applied
            // and their flags still set.
            Dispose();
            // The machine-gear hider skips the whole gear renderer, the Thunderlord with it.
            using (var host = Start("{ \"HideMachineGearRenderer\": true }"))
            {
                host.RunLine("/tempsym thunderlord show");
                host.Tick(1000);
                Assert.False(Tripod().renderer.ShouldRender);
            }
        }

        static void StartStorm(GameHost host)
        {
            // Putting the next storm at the current total day makes it due now; 2.5 s of ticks
            // lets server and client act on it.
            Stability(host.Server).StormData.nextStormTotalDays = host.Server.World.Calendar.TotalDays;
            host.Tick(2500);
        }

        [Fact]
        public void StormSoundtrackFadesInSwapsToBattleNearHostilesAndEndsWithTheStorm()
        {
            // Storm music is enabled here; the default-config test shows it is off otherwise.
            using var host = Start("{ \"TemporalStormMusic\": true }");
            StartStorm(host);
            var tracks = host.Client.WorldImpl.LoadedSounds;
            var idle = tracks.Single(s => s.Params.Location.Path == "sounds/music/stormmusic1.ogg");
            var battle = tracks.Single(s => s.Params.Location.Path == "sounds/music/stormmusic2.ogg");
            host.Tick(5000);
            // After 5 s the idle track plays at full volume and the battle track is silent.
            Assert.Equal(1f, idle.Params.Volume);
            Assert.Equal(0f, battle.Params.Volume);

            var me = host.Client.WorldImpl.Player.Entity.Pos;
            // The entity counts as hostile through its runtime spawn group "hostile"; it is placed
            // 5 blocks from the player along X.
            var drifter = new EntityAgent { Code = new AssetLocation("game:drifter"), Properties = new EntityProperties { Server = { SpawnConditions = new SpawnConditions { Runtime = new RuntimeSpawnConditions { Group = "hostile" } } } } };
            drifter.Pos.SetPos(me.X + 5, me.Y, me.Z);
            host.Client.WorldImpl.SpawnEntity(drifter);
            host.Tick(1000);
            Assert.Equal(0f, idle.Params.Volume);
            Assert.Equal(1f, battle.Params.Volume);

            var storm = Stability(host.Server).StormData;
            // Setting the active-until day to now ends the storm, after which both music tracks
            // are disposed.
            storm.stormActiveTotalDays = host.Server.World.Calendar.TotalDays;
            host.Tick(2500);
            Assert.True(idle.IsDisposed && battle.IsDisposed);
        }

        [Fact]
        public void StormMusicIsOffByDefaultButTheIntenseCuePlaysAmongFourHostiles()
        {
            using var host = Start();
            StartStorm(host);
            // With default config, no asset under sounds/music/ is loaded at all.
            Assert.DoesNotContain(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.StartsWith("sounds/music/"));
            var me = host.Client.WorldImpl.Player.Entity.Pos;
            for (int i = 0; i < 4; i++)
            {
                // These entities carry only the "mechanical" tag, not a hostile spawn group; four
                // are placed 1 block off on X and 0 to 1.5 blocks apart on Z.
                var mech = new EntityAgent { Code = new AssetLocation("game:mech"), Properties = new EntityProperties { Tags = new[] { "mechanical" } } };
                mech.Pos.SetPos(me.X + 1, me.Y, me.Z + i * 0.5);
                host.Client.WorldImpl.SpawnEntity(mech);
            }
            host.Tick(1000);
            Assert.Contains(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.StartsWith("sounds/tempintense") && s.IsPlaying);
        }

        [Fact]
        public void ConfigsPutBackMissingKeysAndRejectOutOfRangeValues()
        {
            // The client threshold -3 is out of range; 500 strikes, 5000 minimum and 20000 maximum
            // are the server-side bad values.
            using var host = Start("{ \"IntenseEnemyThreshold\": -3 }", "{ \"CommandStrikes\": 500, \"CommandMinDist\": 5000, \"CommandMaxDist\": 20000 }");
            var dir = Path.Combine(host.DataPath, "ModConfig");
            var client = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(dir, "TemporalSymphonyConfig.json")));
            // -3 comes back as 1.
            Assert.Equal(1, (int)client["IntenseEnemyThreshold"]);
            // HideHotbarGear was absent from the written JSON and is put back as false;
            // PreImminentTempQuakeHourlyChance is likewise restored as 0.2.
            Assert.False((bool)client["HideHotbarGear"]);
            var server = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(dir, "TemporalSymphonyServerConfig.json")));
            // A count out of range falls back to its default; a bad end of a pair too, and the pair is put in order.
            Assert.Equal(10, (int)server["CommandStrikes"]);
            Assert.Equal(300, (int)server["CommandMinDist"]);
            Assert.Equal(5000, (int)server["CommandMaxDist"]);
            Assert.Equal(0.2, (double)server["PreImminentTempQuakeHourlyChance"]);
        }

        [Fact]
        public void ApproachingStormSendsWarningThatStartsClientEffects()
        {
            using var host = Start();
            var storm = Stability(host.Server).StormData;
            // The storm is 0.2 days away; within 3 s the first warning sound is loaded and the
            // glitch shader uniform is raised.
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
            // At 4000 ms nothing has played; at 5500 ms the 5 s warning has sounded.
            host.Tick(4000);
            Assert.DoesNotContain(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.EndsWith("tempwarning2.ogg"));
            host.Tick(1500);
            Assert.Contains(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.EndsWith("tempwarning2.ogg"));
        }

        [Fact]
        public void SecondImminentWarningMidEffectRestartsItWithOneBassLineAndKeepsTheMusicHeld()
        {
            using var host = Start();
            host.RunLine("/tempsym imminent");
            // The second command comes at 3 s, so its warning is due at 8 s, while the first one's
            // effect is still running.
            host.Tick(3000);
            host.RunLine("/tempsym imminent");
            // At 5500 ms the first warning has fired and holds the current track at priority 9999.
            host.Tick(2500);
            var held = (MusicTrack)host.Client.CurrentMusicTrack;
            Assert.Equal(9999f, held.Priority);
            // The second warning comes at 8 s: the effect restarts and the music stays held, blocked from changing.
            host.Tick(4000);
            Assert.Same(held, host.Client.CurrentMusicTrack);
            // This ends at 41500 ms in total, long enough for the second warning's effect to
            // finish.
            host.Tick(32000);
            // Only the second warning's four bass cycles play; its end gives the track back its own priority.
            Assert.Equal(4, host.Client.WorldImpl.LoadedSounds.Count(s => s.Params.Location.Path == "sounds/bass1.ogg"));
            Assert.Equal(1f, held.Priority);
            Assert.False(held.ForceActive);
        }

        [Fact]
        public void ApocalypticEffectShowsInASecondWorldOfTheSameSession()
        {
            // A first host is started and disposed, then Dispose clears patches and flags, so the
            // second host must install the effect afresh.
            Start().Dispose();
            Dispose();
            using var host = Start();
            host.RunLine("/tempsym apocalyptic");
            host.Tick(3000);
            // Three seconds after the command the ambient modifier under this key is active.
            Assert.True(host.Client.Ambient.CurrentModifiers.ContainsKey("temporalsymphony-riftapoc"));
        }

        [Fact]
        public void ForcedThunderlordWalksOffWhenTheStormEnds()
        {
            using var host = Start();
            host.RunLine("/tempsym thunderlord show");
            StartStorm(host);
            // The idle command is given during the storm; ending the storm must switch the tripod
            // back to walking.
            host.RunLine("/tempsym thunderlord idle");
            host.Tick(1000);
            Stability(host.Server).StormData.stormActiveTotalDays = host.Server.World.Calendar.TotalDays;
            host.Tick(2500);
            var animator = Tripod().animator;
            // ?. turns a missing walk state into a failed assertion rather than an exception.
            Assert.True(animator.GetAnimationState("walk")?.Running == true);
            Assert.False(animator.GetAnimationState("idle").Running);
        }

        [Fact]
        public void VanillaStormChatIsSilenced()
        {
            using var host = Start();
            var storm = Stability(host.Server).StormData;
            // The test expects the mod to set this field to -1 and to send the player no message
            // mentioning a temporal storm.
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
            // The flag is a public static field found by name; the finally block clears it even if
            // the assertion fails, since a static value outlives the host.
            var blockMusic = typeof(TemporalCallModSystem).Assembly.GetType("TemporalCall.TemporalCallRuntime").GetField("BlockMusic");
            blockMusic.SetValue(null, true);
            try
            {
                host.Tick(1500);
                Assert.Null(host.Client.CurrentMusicTrack);
            }
            finally { blockMusic.SetValue(null, false); }
            // Once the flag is cleared, one second of ticks is enough for the music engine to pick
            // a track.
            host.Tick(1000);
            Assert.NotNull(host.Client.CurrentMusicTrack);
        }

        [Fact]
        public void HotbarGearIsHiddenWhenConfigured()
        {
            // The counterpart of the default case in GearHidersFollowTheirConfig: with the flag
            // set, the same render draws nothing.
            using var host = Start("{ \"HideHotbarGear\": true }");
            var hud = new HudHotbar(host.Client);
            host.Client.RenderImpl.Drawn.Clear();
            hud.OnRenderGUI(0.05f);
            Assert.Empty(host.Client.RenderImpl.Drawn);
        }
    }
}
