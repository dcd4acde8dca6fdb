/*
 * Exercises the cave ambience client and its quake network channel through a test host, with
 * player P placed 30 blocks under sea level. Tests shape the surroundings by writing granite into
 * both worlds and setting client sunlight and wind. They then tick the host and inspect the
 * client's loaded sounds, camera shake and walk speed, the hub's message log and the server's
 * entities. Config files written before start tune a sound. Reflection swaps the server channel's
 * random source so a cave-in roll cannot fail, and client commands such as .triggerbats fire
 * single events.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CaveSymphony.Network;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P010
{
    public class P010CaveSymphonyTests
    {
        // 30 blocks below the stand-in's sea level (110).
        const int X = 512000, Y = 80, Z = 512000;

        /// <summary>Always 0: every chance roll passes and every random interval is its minimum.</summary>
        class P010ZeroRandom : Random
        {
            protected override double Sample() => 0;
            public override double NextDouble() => 0;
        }

        /// <summary>Starts the part (a world after an earlier one in the same process, as each test is), joins player P at X,Y,Z.</summary>
        static GameHost Start(Action<GameHost> beforeStart = null)
        {
            var host = TestHost.Start(typeof(CaveSymphony.Client.CaveSymphonyClient), "010_CaveSymphony", h =>
            {
                // Granite is added to both worlds before start so that Rock, which writes id 1 to
                // both, places this block on each side.
                h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
                h.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
                // Runs after granite is added, so blocks added here get later ids; the drip test
                // relies on water being id 2 on the client.
                beforeStart?.Invoke(h);
            });
            host.Join("P");
            // Pos and ServerPos of both the server and the client entity are set, so every check
            // reads the same spot.
            var sp = host.Server.WorldImpl.Players.First(p => p.PlayerName == "P").Entity;
            sp.ServerPos.SetPos(X + 0.5, Y, Z + 0.5);
            sp.Pos.SetPos(X + 0.5, Y, Z + 0.5);
            host.Client.WorldImpl.Player.Entity.Pos.SetPos(X + 0.5, Y, Z + 0.5);
            host.Client.WorldImpl.Player.Entity.ServerPos.SetPos(X + 0.5, Y, Z + 0.5);
            return host;
        }

        static void Rock(GameHost host, int x, int y, int z)
        {
            // Both worlds get the rock: client sound checks and the server cave-in each see it.
            host.Client.WorldImpl.BlockAccessorImpl.SetBlock(1, new BlockPos(x, y, z));
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(1, new BlockPos(x, y, z));
        }

        /// <summary>
        /// Matches on a substring of the asset location, so a short part like cave_hum matches
        /// whatever domain and folder precede it.
        /// </summary>
        static LoadedSound[] Sounds(GameHost host, string part) => host.Client.WorldImpl.LoadedSounds.Where(s => s.Params.Location.ToString().Contains(part)).ToArray();

        /// <summary>
        /// Casting truncates; positions here are positive, so a sound inside a block reports that
        /// block's integer coordinates.
        /// </summary>
        static (int, int, int) At(LoadedSound s) => ((int)s.Params.Position.X, (int)s.Params.Position.Y, (int)s.Params.Position.Z);

        [Fact]
        public void P010DarkDeepSpotStartsTheHumAndOpenSkyDoesNot()
        {
            using var host = Start();
            // With nothing overhead the spot counts as open sky and no hum starts.
            host.Tick(600);
            Assert.Empty(Sounds(host, "cave_hum"));

            // A single rock five blocks up roofs the spot; within the next second of ticks exactly
            // one hum is playing.
            Rock(host, X, Y + 5, Z);
            host.Tick(1000);
            var hum = Assert.Single(Sounds(host, "cavesymphony:sounds/cave/cave_hum"));
            Assert.True(hum.IsPlaying);
            Assert.True(hum.Params.Volume > 0);
            // One config file per sound kind is found under a CaveSymphony folder inside ModConfig
            // after start.
            var folder = Path.Combine(host.DataPath, "ModConfig", "CaveSymphony");
            foreach (var file in new[] { "CaveHUM.json", "TunnelHowl.json", "CaveDrip.json", "Bats.json", "Rats.json", "EarthQuake.json", "RockSlide.json" })
                Assert.True(File.Exists(Path.Combine(folder, file)), file);
        }

        [Fact]
        public void P010HowlStartsAtTheDimBlockBesideAnOpening()
        {
            using var host = Start();
            // The roof two blocks up keeps the spot dim; sunlight 12 at the player's block marks
            // it as bordering the opening.
            Rock(host, X, Y + 2, Z);
            // The player's block is half lit: the opening beside it is open sky.
            host.Client.WorldImpl.BlockAccessorImpl.SunLight[new BlockPos(X, Y, Z)] = 12;
            host.Tick(600);
            var howl = Sounds(host, "cavesymphony:sounds/hallway/hallway_wind").First();
            // The howl is placed at the player's own block, not at the opening.
            Assert.Equal((X, Y, Z), At(howl));
        }

        [Fact]
        public void P010HowlRecheckKeepsItInARoofedTunnelAndFadesItOnceTheTunnelCloses()
        {
            using var host = Start();
            var ba = host.Client.WorldImpl.BlockAccessorImpl;
            // Wind along +X, the way the tunnel runs.
            ba.WindSpeed = new Vec3d(1, 0, 0);
            // A dim tunnel of nine blocks east from the player under a one-block rock roof; open sky beside it.
            for (int dx = 0; dx <= 8; dx++)
            {
                Rock(host, X + dx, Y + 1, Z);
                ba.SunLight[new BlockPos(X + dx, Y, Z)] = 12;
            }
            // The howl starts at the player's block and is still playing after just over a second
            // of ticks.
            host.Tick(1100);
            var howl = Sounds(host, "cavesymphony:sounds/hallway/hallway_wind").First();
            Assert.Equal((X, Y, Z), At(howl));
            Assert.True(howl.IsPlaying);

            // Filling X+2 through X+8 at the player's height closes the tunnel, leaving only the
            // player's block and the one east of it open. Within 500 ms the howl is no longer
            // playing.
            for (int dx = 2; dx <= 8; dx++) Rock(host, X + dx, Y, Z);
            host.Tick(500);
            Assert.False(howl.IsPlaying);
        }

        [Fact]
        public void P010ServerRelaysAQuakeToNearbyPlayersOnlyAndTheyDoNotEchoIt()
        {
            using var host = Start();
            Rock(host, X, Y + 5, Z);
            // Ticking under the roof first lets P's hum start before the quake arrives.
            host.Tick(600);
            var near = host.Join("Near");
            near.Entity.Pos.SetPos(X + 20, Y, Z);
            host.Join("Far").Entity.Pos.SetPos(X + 80, Y, Z);
            // The log is cleared so the checks count only traffic caused by the quake.
            host.Hub.Log.Clear();

            // Near's client asks for a quake; P, within 50 blocks, is told, Far is not.
            var channel = host.Hub.ServerChannels["cavesymphony-quake"];
            ((Vintagestory.API.Server.NetworkClientMessageHandler<QuakeEventPacket>)channel.Handlers[typeof(QuakeEventPacket)])(near, new QuakeEventPacket());
            // The server's registered handler is called directly, as if Near's client had sent the
            // packet. Exactly one relay to a client is logged, and no client sends the quake back
            // to the server.
            Assert.Single(host.Hub.Log, l => l == "server->client cavesymphony-quake QuakeEventPacket");
            Assert.DoesNotContain(host.Hub.Log, l => l.StartsWith("client->server cavesymphony-quake"));
            // The shake is not immediate: it is still zero right after the relay and shows up
            // within six seconds of ticks.
            Assert.Equal(0f, host.Client.WorldImpl.CameraShake);
            host.Tick(6000);
            Assert.True(host.Client.WorldImpl.CameraShake > 0);
        }

        [Fact]
        public void P010ShelteredPoolGetsDrips()
        {
            using var host = Start(h =>
            {
                var dir = Path.Combine(h.DataPath, "ModConfig", "CaveSymphony");
                Directory.CreateDirectory(dir);
                // Nine water blocks clear MinClusterSize 7; one drip per body and a one-minute
                // loop keep the number of drip sounds small.
                File.WriteAllText(Path.Combine(dir, "CaveDrip.json"), "{ \"Enable\": true, \"MaxSunlightLevel\": 10, \"MinClusterSize\": 7, \"MinDripsPerBody\": 1, \"MaxDripsPerBody\": 1, \"LoopMinMs\": 60000, \"LoopMaxMs\": 60000 }");
                // The water block exists only in the client world, where the pool is placed.
                h.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:water-still-7"), LiquidCode = "water" });
            });
            // An 8 by 8 rock roof four blocks up shelters the pool.
            for (int dx = -3; dx <= 4; dx++)
                for (int dz = -3; dz <= 4; dz++) Rock(host, X + dx, Y + 4, Z + dz);
            // A 3 by 3 pool two blocks below the player, written with id 2, the water block.
            for (int dx = 1; dx <= 3; dx++)
                for (int dz = 1; dz <= 3; dz++) host.Client.WorldImpl.BlockAccessorImpl.SetBlock(2, new BlockPos(X + dx, Y - 2, Z + dz));
            host.Tick(3500);
            Assert.Contains(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path.StartsWith("sounds/environment/") && s.Params.Location.Path.Contains("drip"));
        }

        [Fact]
        public void P010BatsRatsAndRockslideCommandsPlayTheirSounds()
        {
            using var host = Start();
            // A ceiling spot 25 blocks away for bats; a rock wholly inside rock for rats.
            Rock(host, X + 25, Y + 1, Z);
            Rock(host, X + 5, Y, Z);
            // All six face neighbours are rock, so the block at X+5 is enclosed on every side.
            foreach (var f in BlockFacing.ALLFACES) Rock(host, X + 5 + f.Normali.X, Y + f.Normali.Y, Z + f.Normali.Z);

            // Each command plays its sound at once, so it is checked without ticking.
            host.RunLine(".triggerbats");
            var bat = Assert.Single(Sounds(host, "cavesymphony:sounds/animals/bats"));
            // The bat sound plays in the air block under that ceiling, 25 blocks east.
            Assert.Equal((X + 25, Y, Z), At(bat));
            host.RunLine(".triggerrats");
            // The rat sound is the one positioned at the enclosed rock, and it loops.
            var rat = Assert.Single(host.Client.WorldImpl.LoadedSounds, s => s.Params.Position != null && At(s) == (X + 5, Y, Z));
            Assert.True(rat.IsPlaying && rat.Params.ShouldLoop);
            host.RunLine(".triggerrockslide");
            Assert.NotEmpty(Sounds(host, "cavesymphony:sounds/environment/"));
        }

        [Fact]
        public void P010QuakeTellsTheServerAndShakesAfterTheHumEnds()
        {
            using var host = Start();
            Rock(host, X, Y + 5, Z);
            host.Tick(600);
            // The hum has to be running before the quake is triggered.
            Assert.Single(Sounds(host, "cave_hum"));

            host.RunLine(".triggerearthquake");
            // The client reports its quake to the server over the quake channel.
            Assert.Contains("client->server cavesymphony-quake QuakeEventPacket", host.Hub.Log);
            Assert.Equal(0f, host.Client.WorldImpl.CameraShake);
            host.Tick(6000);
            Assert.True(host.Client.WorldImpl.CameraShake > 0);
            // A blended walk speed below 1 shows the quake slows the player once it shakes.
            Assert.True(host.Client.WorldImpl.Player.Entity.Stats.GetBlended("walkspeed") < 1);
        }

        [Fact]
        public void P010ServerCaveInDropsTheGravelCeilingAboveTheSource()
        {
            // Gravel exists only on the server, where the cave-in is handled.
            using var host = Start(h => h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:gravel-granite") }));
            var gravel = host.Server.WorldImpl.GetBlock(new AssetLocation("game:gravel-granite"));
            // The unstable-falling behaviour lets the gravel come down as a falling-block entity.
            gravel.BlockBehaviors = new BlockBehavior[] { new BlockBehaviorUnstableFalling(gravel) };
            var ceiling = new BlockPos(X, Y + 3, Z);
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(gravel.BlockId, ceiling);
            // Reflection reaches the channel's static server instance and replaces its rand field
            // with the zero random. Every chance roll then passes and each delay is its shortest.
            var serverChannel = typeof(QuakeChannel).GetField("serverInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            serverChannel.GetType().GetField("rand", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(serverChannel, new P010ZeroRandom());

            ((Vintagestory.API.Client.ICoreClientAPI)host.Client).Network.GetChannel("cavesymphony-quake").SendPacket(new QuakeEventPacket());
            // The packet is sent through the client API, so it travels the channel like a real
            // quake report.
            host.Tick(7000);
            // Seven seconds after the report nothing has fallen yet, even with the shortest
            // delays.
            Assert.DoesNotContain(host.Server.WorldImpl.LoadedEntities.Values, e => e is EntityBlockFalling);
            host.Tick(5000);
            // By twelve seconds one falling block has left the ceiling position, which is now air
            // (id 0).
            var falling = Assert.Single(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityBlockFalling>());
            Assert.Equal(ceiling, falling.initialPos);
            Assert.Equal(0, host.Server.WorldImpl.BlockAccessor.GetBlockId(ceiling));
        }
    }
}
