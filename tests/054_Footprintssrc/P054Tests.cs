/*
 * Exercises the footprints mod end to end on a test host. Start writes the client and server JSON
 * configs before launch, places a soil block under the spawn and joins Tom standing on it. Steps,
 * landings and animal movement are then triggered on entities. Results are read from the shared
 * Core.renderer.footprints collection and the static footprintsByBlock index. Most player tests
 * tick 2100 ms first, because prints appear only once the tracker has hooked the players. Config
 * tests read the rewritten files or the static Core configs, and the settings test drives the
 * ConfigLib page with Dear ImGui.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ConfigLib;
using Footprints.src.behaviors.client;
using Footprints.src.managers.rendering;
using Footprints.src.utils;
using ImGuiNET;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P054
{
    public class P054Tests
    {
        /// <summary>
        /// Position of the soil block. The player stands at Y 121, the top face of this block, so
        /// prints are expected just above 121.
        /// </summary>
        static readonly BlockPos Ground = new BlockPos(512000, 120, 512000);
        /// <summary>The watched attribute the server behaviour sets while a step animation plays.</summary>
        const string IsMoving = "footprintsIsMoving";

        /// <summary>Starts the part with the given client settings, a soil block under the spawn on the client, and Tom joined.</summary>
        static GameHost Start(string clientConfig = "{}", string serverConfig = "{}", string enabledMod = null, string role = null)
        {
            // The configs and an optional extra mod are set up in the callback, which runs before
            // the mods start, so the files written here are what the mod reads at load.
            var host = TestHost.Start(typeof(Core), "054_Footprintssrc", h =>
            {
                var dir = Path.Combine(h.DataPath, "ModConfig");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "Footprints-Client.json"), clientConfig);
                File.WriteAllText(Path.Combine(dir, "Footprints-Server.json"), serverConfig);
                // When a mod name such as "equus" is given, the test assembly is added as a mod
                // under that folder name. The horse test relies on this to get a horse print
                // region.
                if (enabledMod != null) h.AddMod(typeof(FactAttribute).Assembly, Path.Combine(h.DataPath, enabledMod));
            });
            // The soil block exists only in the client world, with a full-cube collision box,
            // since the prints under test are made on the client.
            var soil = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:soil-medium-none"), CollisionBoxes = new[] { new Cuboidf(0, 0, 0, 1, 1, 1) } });
            host.Client.WorldImpl.BlockAccessor.SetBlock(soil.BlockId, Ground);
            host.Join("Tom", role);
            var me = host.Client.WorldImpl.Player.Entity;
            // Both the server and client positions are set and OnGround is true, so a triggered
            // footstep starts from standing on the soil.
            me.ServerPos.SetPos(512000.5, 121, 512000.5);
            me.Pos.SetPos(512000.5, 121, 512000.5);
            me.OnGround = true;
            return host;
        }

        /// <summary>
        /// The client-side player entity, whose steps and impacts the tests trigger.
        /// </summary>
        static EntityPlayer Me(GameHost host) => (EntityPlayer)host.Client.WorldImpl.Player.Entity;

        /// <summary>
        /// Builds a client animal with the non-syncing footprints behaviour and the given
        /// properties JSON. Its "texture" attribute picks the print texture: the wolf test expects
        /// EPrintTexture.wolf from "wolf". ServerPos is set before spawning so the animal stands
        /// over the soil.
        /// </summary>
        static EntityAgent ClientAnimal(GameHost host, string code, string attributes)
        {
            var e = (EntityAgent)host.Client.CreateEntity("EntityAgent", new AssetLocation(code), "EntityFootprintsBehavior");
            e.Properties.Attributes = JsonObject.FromJson(attributes);
            e.ServerPos.SetPos(512000.5, 121, 512000.5);
            host.Client.WorldImpl.SpawnEntity(e);
            return e;
        }

        [Fact]
        public void PlayerFootstepLeavesAPrintOnSoilButNotWhenSneaking()
        {
            using var host = Start();
            // The tracker hooks the players two seconds after the start.
            host.Tick(2100);

            // Sneaking suppresses the print. The same step without sneaking then leaves exactly
            // one.
            Me(host).Controls.Sneak = true;
            Me(host).TriggerFootStep();
            Assert.Empty(Core.renderer.footprints);

            Me(host).Controls.Sneak = false;
            Me(host).TriggerFootStep();
            var print = Assert.Single(Core.renderer.footprints.Values);
            Assert.True(print.IsForPlayer);
            Assert.Equal(EPrintTexture.player, print.Texture);
            // The print sits on the block top at 121, lifted by at most 0.01.
            Assert.InRange(print.Position.Y, 121f, 121.01f);
        }

        [Fact]
        public void HardLandingLeavesTwoPrintsWithTheShippedDecalAndSoftOnesFewerOrNone()
        {
            using var host = Start();
            host.Tick(2100);
            var render = (RenderAPI)host.Client.Render;

            // An upward impact of 0.3 and a soft -0.1 landing leave nothing, while -0.2 leaves two
            // prints at once.
            Me(host).TriggerImpact(0.3);
            Me(host).TriggerImpact(-0.1);
            Assert.Empty(Core.renderer.footprints);

            Me(host).TriggerImpact(-0.2);
            Assert.Equal(2, Core.renderer.footprints.Count);
            // One tick lets the renderer draw, and a nonzero bound texture shows a decal texture
            // was bound while drawing.
            host.Tick(50);
            Assert.NotEqual(0, render.BoundTexture);

            // A landing just past the threshold while moving forward on both axes leaves one print.
            Me(host).Pos.SetPos(512000.9, 121, 512000.9);
            Me(host).Pos.Motion.Set(0.01, -0.12, 0.01);
            // A -0.12 landing goes past the threshold that -0.1 did not reach, so the count rises
            // from 2 to 3.
            Me(host).TriggerImpact(-0.12);
            Assert.Equal(3, Core.renderer.footprints.Count);
        }

        [Fact]
        public void APlayerWhoLeavesAndComesBackIntoRangeLeavesPrintsAgain()
        {
            using var host = Start();
            host.Tick(2100);
            var left = Me(host);
            // After despawning for range, the old entity is no longer tracked, so its step adds
            // nothing.
            host.Client.WorldImpl.DespawnEntity(left, new EntityDespawnData { Reason = EnumDespawnReason.OutOfRange });
            left.TriggerFootStep();
            Assert.Empty(Core.renderer.footprints);

            // A new entity with the same UID and code models the player coming back into range.
            // Spawning it is enough for its step to leave a print, with no further tick.
            var back = new EntityPlayer { PlayerUID = left.PlayerUID, Code = left.Code };
            back.Pos.SetPos(512000.5, 121, 512000.5);
            back.OnGround = true;
            host.Client.WorldImpl.SpawnEntity(back);
            back.TriggerFootStep();
            Assert.Single(Core.renderer.footprints);
        }

        [Fact]
        public void StartKeepsTheStoredMinimalStepDistance()
        {
            // The stored 1.5 must survive startup, so the file is read back after Start to check
            // it was not reset to a default.
            using var host = Start("{\"MinimalStepDistance\": 1.5}");
            var file = Path.Combine(host.DataPath, "ModConfig", "Footprints-Client.json");
            Assert.Equal(1.5f, (float)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["MinimalStepDistance"]);
        }

        [Fact]
        public void ServerTurnsPlayerPrintsOffOnJoin()
        {
            // With AffectPlayer false on the server, the join alone turns player prints off on the
            // client.
            using var host = Start(serverConfig: "{\"AffectPlayer\": false}");
            host.Tick(2100);

            Me(host).TriggerFootStep();

            Assert.Empty(Core.renderer.footprints);
        }

        [Fact]
        public void ServerBroadcastOverridesLifespansWhenTheClientAccepts()
        {
            // Broadcasting is on, so the server's lifespan and surface list replace the client
            // values by the time Start returns, without extra ticks.
            using var host = Start(serverConfig: "{\"BroadcastServerConfigs\": true, \"PlayerFootprintLifespan\": 2, \"SurfaceMaterials\": [\"game:sand\"]}");

            Assert.Equal(2, Core.ConfigClient.PlayerFootprintLifespan);
            Assert.Equal(new[] { "game:sand" }, Core.ConfigClient.SurfaceMaterials);
        }

        /// <summary>Sends a server config from the client on the "footprints_config" channel (its message type is internal).</summary>
        static void SendServerConfig(GameHost host, string json)
        {
            // The message class is internal and nested. It is found by its full name, and the
            // generic SendPacket is closed over it through reflection.
            var type = typeof(Core).Assembly.GetType("Footprints.src.configs.ClientServerConfigSync+NetworkApiConfigClientServerSync");
            var msg = Activator.CreateInstance(type);
            type.GetField("ConfigData").SetValue(msg, json);
            var channel = host.Client.Network.GetChannel("footprints_config");
            channel.GetType().GetMethod("SendPacket").MakeGenericMethod(type).Invoke(channel, new[] { msg });
        }

        [Fact]
        public void OnlyAServerControllerMaySendTheServerConfig()
        {
            // Tom joins without a role, so the packet is refused. The server config keeps
            // AffectPlayer true and Tom receives the missing-permission message.
            using (var host = Start())
            {
                SendServerConfig(host, "{\"AffectPlayer\": false}");
                Assert.True(Core.ConfigServer.AffectPlayer);
                Assert.Contains("footprints:missing-permission", host.Server.ServerImpl.Players.OfType<ServerPlayer>().Single(p => p.PlayerName == "Tom").Messages);
            }
            // As admin, the same packet changes both the live and the original server config and
            // is written to Footprints-Server.json.
            using (var host = Start(role: "admin"))
            {
                // Ticks first so the tracker is hooked; the later footstep then tests the
                // broadcast rather than an unhooked player.
                host.Tick(2100);
                SendServerConfig(host, "{\"AffectPlayer\": false}");
                Assert.False(Core.ConfigServer.AffectPlayer);
                Assert.False(Core.OriginalConfigServer.AffectPlayer);
                Assert.Contains("\"AffectPlayer\": false", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "Footprints-Server.json")));
                // The broadcast turns the player's prints off.
                Me(host).TriggerFootStep();
                Assert.Empty(Core.renderer.footprints);
            }
        }

        [Fact]
        public void WalkingAnimalSyncsItsMovingFlagAndLeavesPrints()
        {
            using var host = Start();
            // The server wolf carries the sync behaviour. A real AnimationManager is attached so
            // that starting and stopping "walk" drive the watched IsMoving flag.
            var wolf = (EntityAgent)host.Server.CreateEntity("EntityAgent", new AssetLocation("game:wolf-male"), "EntityFootprintsBehaviorSync");
            var anims = new AnimationManager();
            anims.Init(host.Server, wolf);
            wolf.AnimManager = anims;
            host.Server.WorldImpl.SpawnEntity(wolf);

            anims.StartAnimation("walk");
            Assert.True(wolf.WatchedAttributes.GetBool(IsMoving));

            // The client wolf is a separate entity, so its synced state is set by hand: a small
            // motion plus IsMoving marked dirty. After that, 150 ms of ticks yield one wolf print.
            var clientWolf = ClientAnimal(host, "game:wolf-male", "{\"attributes\": {\"texture\": \"wolf\"}}");
            clientWolf.ServerPos.Motion.Set(0.01, 0, 0);
            clientWolf.WatchedAttributes.SetBool(IsMoving, true);
            clientWolf.WatchedAttributes.MarkPathDirty(IsMoving);
            host.Tick(150);

            var print = Assert.Single(Core.renderer.footprints.Values);
            Assert.Equal(EPrintTexture.wolf, print.Texture);
            Assert.False(print.IsForPlayer);

            // Stopping the animation clears the flag on the server entity.
            anims.StopAnimation("walk");
            Assert.False(wolf.WatchedAttributes.GetBool(IsMoving));
        }

        [Fact]
        public void PrintsFadeOutAfterTheirLifespanAndGoWithTheirBlock()
        {
            // The lifespan is 6 in-game hours. Each 3-hour jump on the server calendar is followed
            // by a tick so the renderer updates.
            using var host = Start("{\"PlayerFootprintLifespan\": 6}");
            host.Tick(2100);
            Me(host).TriggerFootStep();
            var print = Core.renderer.footprints.Values.Single();

            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 3;
            host.Tick(50);
            // With 3 of 6 hours gone the fraction is 0.5, to two decimals. At 6 hours the print is
            // removed.
            Assert.Equal(0.5f, print.RemainingLifeFraction, 2);
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 3;
            host.Tick(50);
            Assert.Empty(Core.renderer.footprints);

            Me(host).TriggerFootStep();
            // A new print is also filed under its block in footprintsByBlock. Replacing the soil
            // with block id 0 drops it from both collections at once, without a tick.
            Assert.Single(FootprintRendererBlocks());
            host.Client.WorldImpl.BlockAccessor.SetBlock(0, Ground);
            Assert.Empty(Core.renderer.footprints);
            Assert.Empty(FootprintRendererBlocks());
        }

        /// <summary>
        /// Shortcut to the renderer's static index of prints grouped by block position.
        /// </summary>
        static System.Collections.Generic.Dictionary<BlockPos, System.Collections.Generic.List<Footprints.src.components.Footprints.Footprint>> FootprintRendererBlocks()
            => Footprints.FootprintRenderer.footprintsByBlock;

        [Fact]
        public void OldestPrintsGiveWayAtTheLimitAndOnlyPrintsWithARegionAreDrawn()
        {
            // MaxFootprints is 2 and three prints are added, so the first, oldest one is evicted.
            using var host = Start("{\"MaxFootprints\": 2}");
            host.Tick(2100);
            var drawn = ((RenderAPI)host.Client.Render).Drawn;
            // AddFootprint returns the print position, which is how the evicted print is
            // recognised afterwards.
            var first = Core.renderer.AddFootprint(Me(host), new Vec3f(512000.5f, 121, 512000.5f), 0, false, false, 1, EPrintTexture.wolf, 0);
            Core.renderer.AddFootprint(Me(host), new Vec3f(512000.4f, 121, 512000.5f), 0, false, false, 1, EPrintTexture.bear, 1);
            // Horse prints have no region unless a horse mod is there: kept, but not drawn.
            Core.renderer.AddFootprint(Me(host), new Vec3f(512000.6f, 121, 512000.5f), 0, false, false, 1, EPrintTexture.horse, -1);

            Assert.Equal(2, Core.renderer.footprints.Count);
            Assert.DoesNotContain(Core.renderer.footprints.Values, f => f.Position == first);
            // The drawn log is cleared so only the next frame counts. Of the remaining bear and
            // horse prints, only the bear is drawn as a mesh.
            drawn.Clear();
            host.Tick(50);
            Assert.Single(drawn, d => d == "mesh");
        }

        [Fact]
        public void HorseModBringsItsPrintRegionAndCustomPlayerPrintsTheirSize()
        {
            // The "equus" folder gives horse prints region index 0. Custom player prints of 16 by
            // 8 get a half size of 0.25 by 0.125, keeping the 2:1 shape.
            using var host = Start("{\"CustomPlayerPrints\": true, \"CustomPlayerTextureWidth\": 16, \"CustomPlayerTextureHeight\": 8}", enabledMod: "equus");
            host.Tick(2100);
            var drawn = ((RenderAPI)host.Client.Render).Drawn;

            Assert.Equal(0, UVCoordStorage.GetInitTextureIndex(EPrintTexture.horse, false));
            Assert.Equal((0.25, 0.125), Footprints.FootprintRenderer.GetDecalHalfSize(EPrintTexture.playerCustom, 0));
            Me(host).TriggerFootStep();
            // With custom prints on, a step uses playerCustom, and that print is drawn as one
            // mesh.
            Assert.Equal(EPrintTexture.playerCustom, Core.renderer.footprints.Values.Single().Texture);
            drawn.Clear();
            host.Tick(50);
            Assert.Single(drawn, d => d == "mesh");
        }

        [Fact]
        public void FarPrintsAreMarkedInvisibleByTheBackgroundPass()
        {
            // A render distance of 10, with a print placed 100 blocks away on X.
            using var host = Start("{\"RenderDistance\": 10}");
            host.Tick(2100);
            var far = Core.renderer.AddFootprint(Me(host), new Vec3f(512100.5f, 121, 512000.5f), 0, false, false, 1, EPrintTexture.wolf, 0);
            // The loop below waits up to 200 × 50 ms, 10 s in all, for the background pass to
            // clear Visible.
            var print = Core.renderer.footprints.Values.Single(f => f.Position == far);

            // The pass runs on its own thread about once a second.
            for (int i = 0; i < 200 && print.Visible; i++) Thread.Sleep(50);

            Assert.False(print.Visible);
        }

        [Fact]
        public void SettingsPageSavesRestoresAndResetsTheClientConfig()
        {
            using var host = Start();
            // ConfigLib is expected to list the server page under "footprints:footprints-server".
            // The client page is the one drawn below.
            var configLib = host.Client.ModLoader.GetModSystem<ConfigLibModSystem>();
            Assert.Contains("footprints:footprints-server", configLib.CustomConfigs);
            var file = Path.Combine(host.DataPath, "ModConfig", "Footprints-Client.json");
            // The page draws with Dear ImGui. Its native library needs a newer C library than some
            // machines have; the buttons are handled before anything is drawn.
            bool imgui = false;
            try
            {
                // ImGui needs a context, a display size and a built font atlas before NewFrame. If
                // the native library is missing, imgui stays false and no frame is begun.
                ImGui.CreateContext();
                imgui = true;
                var io = ImGui.GetIO();
                io.DisplaySize = new System.Numerics.Vector2(800, 600);
                io.Fonts.GetTexDataAsRGBA32(out IntPtr _, out int _, out int _);
            }
            catch (DllNotFoundException) { }
            // Draws one frame of the client page with the given button pressed. Without the native
            // library, the draw call's DllNotFoundException is swallowed because the buttons were
            // already handled.
            void Frame(ControlButtons buttons)
            {
                if (imgui) ImGui.NewFrame();
                try { configLib.DrawCustomConfig("footprints:footprints-client", buttons); }
                catch (DllNotFoundException) when (!imgui) { }
                if (imgui) ImGui.EndFrame();
            }
            try
            {
                // Save writes the live value 77 to the file. Restore then reloads 77 over the
                // in-memory 5, and Defaults brings back 40.
                Core.ConfigClient.RenderDistance = 77;
                Frame(new ControlButtons { Save = true });
                Assert.Equal(77, (int)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["RenderDistance"]);

                Core.ConfigClient.RenderDistance = 5;
                Frame(new ControlButtons { Restore = true });
                Assert.Equal(77, Core.ConfigClient.RenderDistance);

                Frame(new ControlButtons { Defaults = true });
                Assert.Equal(40, Core.ConfigClient.RenderDistance);
            }
            finally { if (imgui) ImGui.DestroyContext(); }
        }
    }
}
