/*
 * Tests of EntityResyncFixSystem, which compares client entities with the server's copies and
 * corrects those that drift. Start boots the host with the mod, optionally changes the server
 * before start, and joins Alice so there is a client world. Pair spawns one entity on the server
 * and a copy with the same id on the client, shifted along x. After ticking, each test reads the
 * client copy's x. If it is back at the server's x, the copy was teleported; if it is still
 * shifted, it was left alone. Other tests check that duplicate client player entities are removed
 * only when a mapped player exists.
 */
using System.IO;
using EntityResyncFix;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Xunit;

namespace Tests.P024
{
    public class P024Tests
    {
        /// <summary>
        /// File name of the config, read and written in the ModConfig folder on both sides.
        /// </summary>
        const string ConfigFile = "entityresyncfix.json";

        static GameHost Start(System.Action<GameHost> before = null)
        {
            var host = TestHost.Start(typeof(EntityResyncFixSystem), "024_EntityResyncFix", before);
            host.Join("Alice");
            return host;
        }

        /// <summary>The same entity on the server at (x, 120, z) and on the client drifted by drift blocks along x.</summary>
        static Entity Pair(GameHost host, Entity server, Entity client, double x, double z, double drift)
        {
            server.Code = client.Code = new AssetLocation("game:wolf");
            server.ServerPos.SetPos(x, 120, z);
            host.Server.WorldImpl.SpawnEntity(server);
            // The client copy must share the server entity's id so the two can be matched.
            client.EntityId = server.EntityId;
            client.ServerPos.SetPos(x + drift, 120, z);
            host.Client.WorldImpl.SpawnEntity(client);
            return client;
        }

        [Fact]
        public void SnapshotTeleportsDriftedClientEntityByTheServersThreshold()
        {
            // The client's own file (written once the server has started) would leave a 3-block drift alone.
            using var host = Start(h => h.Server.EventImpl.ServerRunPhase(EnumServerRunPhase.RunGame,
                () => h.Server.StoreModConfig(new EntityResyncFixConfig { OtherEntityResyncThreshold = 100 }, ConfigFile)));
            // The client copy starts 3 blocks east, at 512013; its x is read back after the tick.
            var wolf = Pair(host, new EntityAgent(), new EntityAgent(), 512010, 512000, 3);

            // 3500 ms spans several snapshot intervals at the default of 500 ms.
            host.Tick(3500);

            Assert.Equal(512010, wolf.Pos.X);
        }

        [Fact]
        public void ConfigFileIsWrittenWhenMissingAndItsSettingsAreUsed()
        {
            using (var host = Start())
                Assert.Equal(500, host.Server.LoadModConfig<EntityResyncFixConfig>(ConfigFile).SnapshotIntervalMs);

            using var wide = Start(h => h.Server.StoreModConfig(new EntityResyncFixConfig { OtherEntityResyncThreshold = 4 }, ConfigFile));
            var wolf = Pair(wide, new EntityAgent(), new EntityAgent(), 512010, 512000, 3);
            wide.Tick(3500);
            // A threshold of 4 is above the drift of 3, so the copy stays at 512013.
            Assert.Equal(512013, wolf.Pos.X);
        }

        [Fact]
        public void BrokenConfigFileIsReplacedWithTheDefaults()
        {
            // The file is cut off in the middle of its JSON, so it cannot be read.
            using var host = Start(h => File.WriteAllText(Path.Combine(h.Server.GetOrCreateDataPath("ModConfig"), ConfigFile), "{ ScanRadius: "));
            // The unreadable file is replaced by the defaults, whose threshold of 2.5 is below the
            // drift of 3, so the copy is moved back.
            Assert.Equal(2.5, host.Server.LoadModConfig<EntityResyncFixConfig>(ConfigFile).OtherEntityResyncThreshold);
            var wolf = Pair(host, new EntityAgent(), new EntityAgent(), 512010, 512000, 3);
            host.Tick(3500);
            Assert.Equal(512010, wolf.Pos.X);
        }

        [Fact]
        public void DriftBelowThresholdStaysAndPlayersGetTheWiderThreshold()
        {
            using var host = Start();
            var wolf = Pair(host, new EntityAgent(), new EntityAgent(), 512010, 512000, 2);
            var bob = (EntityPlayer)Pair(host, new EntityPlayer { PlayerUID = "uid-Bob" }, new EntityPlayer { PlayerUID = "uid-Bob" }, 512000, 512010, 4);

            host.Tick(3500);

            // The wolf's drift of 2 is below 2.5 and is kept, at 512012.
            Assert.Equal(512012, wolf.Pos.X);
            // The player's drift of 4 is kept as well, so the threshold for players is wider than
            // 4.
            Assert.Equal(512004, bob.Pos.X);
        }

        [Fact]
        public void DuplicatePlayerCopyIsRemovedAndTheMappedOneKept()
        {
            using var host = Start();
            host.Join("Bob");
            var bob = host.Client.WorldImpl.PlayerByUid("uid-Bob").Entity;
            // A second client entity with Bob's uid but a different entity id than Bob's mapped
            // player entity.
            var copy = new EntityPlayer { PlayerUID = "uid-Bob", Code = bob.Code };
            copy.ServerPos.SetPos(512000, 120, 512020);
            host.Client.WorldImpl.SpawnEntity(copy);

            host.Tick(3000);

            Assert.False(copy.Alive);
            // The duplicate is despawned with the Removed reason, while the entity mapped to Bob's
            // player stays alive.
            Assert.Equal(EnumDespawnReason.Removed, copy.DespawnReason.Reason);
            Assert.True(bob.Alive);
        }

        [Fact]
        public void DuplicatesWithoutSnapshotOrMappedPlayerAreLeftAlone()
        {
            using var host = Start();
            // No player and no server entity exist for this uid, so neither copy can be picked as
            // the one to keep.
            var a = new EntityPlayer { PlayerUID = "uid-ghost", Code = new AssetLocation("game:player") };
            var b = new EntityPlayer { PlayerUID = "uid-ghost", Code = new AssetLocation("game:player") };
            host.Client.WorldImpl.SpawnEntity(a);
            host.Client.WorldImpl.SpawnEntity(b);

            host.Tick(3000);

            Assert.True(a.Alive && b.Alive);
        }
    }
}
