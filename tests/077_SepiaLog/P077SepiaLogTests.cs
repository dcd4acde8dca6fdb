/*
 * Integration tests that start a host with the SepiaLog mod, drive server events, then run "/sl"
 * commands and assert on the text they return. The events include block breaks and places,
 * container use, damage, entity deaths and ticks. The helpers register and place blocks, fire
 * breaks, spawn entities at a fixed point, and insert rows straight into the mod's SQLite file to
 * fake aged entries. Each test starts its own host and disposes it when the test ends.
 */
using System;
using System.IO;
using HarmonyLib;
using Microsoft.Data.Sqlite;
using SepiaLog;
using SepiaLog.Config;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P077
{
    public class P077SepiaLogTests
    {
        const string Part = "077_SepiaLog";

        /// <summary>
        /// Minimal container block entity for the container test. Its two-slot inventory is created
        /// on first access of Inventory, using Api as it is at that moment.
        /// </summary>
        class P077Chest : BlockEntityContainer
        {
            InventoryGeneric inv;
            public override InventoryBase Inventory => inv ??= new InventoryGeneric(2, "p077chest", "1", Api);
        }

        /// <summary>
        /// The optional callback is passed through to TestHost.Start. The config test uses it to
        /// store SepiaLog.json before the mod starts.
        /// </summary>
        static GameHost Start(Action<GameHost> beforeStart = null) => TestHost.Start(typeof(SepiaLogCore), Part, beforeStart);

        static BlockPos PutBlock(GameHost host, string code, int x, int y, int z, string entityClass = null)
        {
            // Each call registers a new block type with the given code. An entityClass gives the
            // block a block entity, which the chest test relies on.
            var block = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation(code), EntityClass = entityClass });
            var pos = new BlockPos(x, y, z);
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(block.BlockId, pos);
            return pos;
        }

        static void Break(GameHost host, ServerPlayer player, BlockPos pos)
        {
            // TriggerBreakBlock requires a ref drop multiplier; its value afterwards is ignored.
            float mul = 1;
            host.Server.EventImpl.TriggerBreakBlock(player, new BlockSelection { Position = pos }, ref mul);
        }

        static EntityAgent Spawn(GameHost host, string code)
        {
            var e = new EntityAgent { Code = new AssetLocation(code) };
            // Fixed spot: the kill test expects "@ (10, 20, 30)", and the filter test looks up
            // this same position.
            e.ServerPos.SetPos(10, 20, 30);
            host.Server.WorldImpl.SpawnEntity(e);
            return e;
        }

        static void AddRow(GameHost host, string blockCode, long timestamp)
        {
            // The file under the host's data path where the mod keeps its log. Pooling=False means
            // disposing the connection releases the file.
            var db = Path.Combine(host.DataPath, "ModData", "SepiaLog", "actions.db");
            using var c = new SqliteConnection($"Data Source={db};Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            // Rows use action_type 0, which later searches render as "broke
            // <strong>code</strong>".
            cmd.CommandText = "INSERT INTO action_logs (timestamp, player_uid, player_name, action_type, x, y, z, block_code) VALUES (@ts, 'uid-old', 'Old', 0, 0, 0, 0, @code)";
            cmd.Parameters.AddWithValue("@ts", timestamp);
            cmd.Parameters.AddWithValue("@code", blockCode);
            cmd.ExecuteNonQuery();
        }

        [Fact]
        public void BlockBreaksAndPlacesAreLoggedAndLookedUp()
        {
            using var host = Start();
            var bob = host.Join("Bob");
            var pos = PutBlock(host, "game:rock-granite", 1, 2, 3);
            Break(host, bob, pos);
            // The place event fires at the same position as the break, so one position lookup
            // should show both.
            host.Server.EventImpl.TriggerDidPlaceBlock(bob, 0, new BlockSelection { Position = pos }, null);

            var atPos = host.RunLine("/sl lookup pos 1 2 3");
            Assert.Contains("Actions at (1, 2, 3)", atPos);
            Assert.Contains("broke <strong>rock-granite</strong>", atPos);
            Assert.Contains("placed <strong>rock-granite</strong>", atPos);

            // The trailing "place" filter must exclude the break logged just above.
            var placesOnly = host.RunLine("/sl lookup player Bob place");
            Assert.Contains("placed", placesOnly);
            Assert.DoesNotContain("broke", placesOnly);
        }

        [Fact]
        public void ContainerOpenItemChangesAndCloseAreLogged()
        {
            using var host = Start();
            var bob = host.Join("Bob");
            // The class is registered before PutBlock so the block placed there gets a P077Chest
            // entity.
            host.Server.RegisterBlockEntityClass("P077Chest", typeof(P077Chest));
            var pos = PutBlock(host, "game:chest", 5, 6, 7, "P077Chest");
            var flint = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:flint") });
            var chest = (P077Chest)host.Server.World.BlockAccessor.GetBlockEntity(pos);
            // Starting at 2 flint, raising the stack to 7 should log +5, and clearing the slot
            // should log -7.
            chest.Inventory[0].Itemstack = new ItemStack(flint, 2);

            host.Server.EventImpl.TriggerDidUseBlock(bob, new BlockSelection { Position = pos });
            chest.Inventory[0].Itemstack.StackSize = 7;
            // Ticks separate the changes, and the assertions expect each one as its own entry.
            host.Tick(500);
            chest.Inventory[0].Itemstack = null;
            host.Tick(500);
            // Removing the block entity is what the test expects to produce "closed container".
            host.Server.WorldImpl.BlockAccessorImpl.RemoveBlockEntity(pos);
            host.Tick(500);

            var log = host.RunLine("/sl lookup pos 5 6 7 container");
            Assert.Contains("opened container", log);
            Assert.Contains("+5x <strong>flint</strong>", log);
            Assert.Contains("-7x <strong>flint</strong>", log);
            Assert.Contains("closed container", log);
        }

        [Fact]
        public void PlayerDamageIsLoggedThroughTheHarmonyPatchAndOtherDamageIsNot()
        {
            using var host = Start();
            var bob = host.Join("Bob");
            var wolf = Spawn(host, "game:wolf-male");

            // This damage has no source entity, so it should not be logged.
            wolf.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Fall }, 1f);
            host.Tick(600); // past the post-hit immunity
            wolf.ReceiveDamage(new DamageSource { SourceEntity = bob.Entity }, 3f);

            var log = host.RunLine("/sl lookup entity wolf");
            // {3f:F1} formats with the current culture, the same way the expected text is built.
            Assert.Contains($"damaged <strong>wolf-male</strong> ({3f:F1} damage)", log);
            Assert.DoesNotContain($"{1f:F1} damage", log);
        }

        [Fact]
        public void KillByAPlayersProjectileIsLogged()
        {
            using var host = Start();
            var bob = host.Join("Bob");
            var wolf = Spawn(host, "game:wolf-male");

            // CauseEntity is set without SourceEntity, as for a kill by a player's projectile.
            host.Server.EventImpl.TriggerEntityDeath(wolf, new DamageSource { CauseEntity = bob.Entity });

            var log = host.RunLine("/sl lookup player Bob kill");
            Assert.Contains("killed <strong>wolf-male</strong>", log);
            Assert.Contains("@ (10, 20, 30)", log);
        }

        [Fact]
        public void EnumFilterNarrowsAndUnknownFilterWidens()
        {
            using var host = Start();
            var bob = host.Join("Bob");
            var pos = PutBlock(host, "game:rock-granite", 10, 20, 30);
            Break(host, bob, pos);
            // This kill uses SourceEntity, and the wolf spawns at (10, 20, 30), the same position
            // as the broken block.
            host.Server.EventImpl.TriggerEntityDeath(Spawn(host, "game:wolf-male"), new DamageSource { SourceEntity = bob.Entity });

            // An enum name as filter narrows the lookup to that action type.
            var kills = host.RunLine("/sl lookup pos 10 20 30 EntityKill");
            Assert.Contains("Filter: EntityKill", kills);
            Assert.DoesNotContain("broke", kills);

            // Text that is not an action type leaves the results unfiltered, so both the break and
            // the kill show.
            var all = host.RunLine("/sl lookup pos 10 20 30 bogus");
            Assert.Contains("broke", all);
            Assert.Contains("killed", all);
        }

        [Fact]
        public void RadiusIsACubeAroundTheCallerAndPagesHoldTen()
        {
            using var host = Start();
            var admin = host.Join(host.AdminName);
            var p = admin.Entity.ServerPos;
            // Truncates the admin's position to whole-block coordinates.
            int x = (int)p.X, y = (int)p.Y, z = (int)p.Z;
            // An offset of (5, -5, 5) stays inside a radius of 5 on every axis, although the
            // straight-line distance is about 8.7. This shows the radius is a cube.
            for (int i = 0; i < 10; i++) Break(host, admin, PutBlock(host, "game:log-" + i, x + 5, y - 5, z + 5));
            // Offset 6 on x falls outside radius 5 but inside radius 6.
            Break(host, admin, PutBlock(host, "game:far", x + 6, y, z));

            var page1 = host.RunLine("/sl lookup radius 5");
            Assert.Contains("Use page 2 to see more", page1);
            Assert.DoesNotContain("far", page1);
            // A page past the end reports that nothing was found.
            Assert.Contains("No actions found within 5 blocks", host.RunLine("/sl lookup radius 5 blocks 2"));
            // Radius 6 covers all 11 breaks, so with ten per page, page 2 holds exactly one.
            var page2 = host.RunLine("/sl lookup radius 6 break 2");
            Assert.Contains("Page 2", page2);
            // Splitting on the entry prefix and keeping pieces that contain "</strong>" counts the
            // broken-block entries.
            Assert.Single(page2.Split("broke <strong>"), s => s.Contains("</strong>"));
        }

        [Fact]
        public void CleanupCommandRemovesOnlyRowsPastRetention()
        {
            using var host = Start();
            var now = DateTimeOffset.UtcNow;
            // Ages of 31 and 29 days fall on either side of the 30-day retention.
            AddRow(host, "game:ancient", now.AddDays(-31).ToUnixTimeSeconds());
            AddRow(host, "game:recent", now.AddDays(-29).ToUnixTimeSeconds());

            Assert.Contains("Cleaned up 1 log entries older than 30 days", host.RunLine("/sl cleanup"));
            Assert.Contains("No actions found matching 'ancient'", host.RunLine("/sl search ancient"));
            Assert.Contains("broke <strong>recent</strong>", host.RunLine("/sl search recent"));
        }

        [Fact]
        public void DailyListenerCleansOldRows()
        {
            using var host = Start();
            AddRow(host, "game:ancient", DateTimeOffset.UtcNow.AddDays(-40).ToUnixTimeSeconds());
            Assert.Contains("broke <strong>ancient</strong>", host.RunLine("/sl search ancient"));

            // With a frame length of one day, the day-long tick below covers a full day.
            host.FrameMs = 24 * 60 * 60 * 1000;
            host.Tick(24 * 60 * 60 * 1000);

            Assert.Contains("No actions found matching 'ancient'", host.RunLine("/sl search ancient"));
        }

        [Fact]
        public void ConfigFlagsTurnLoggingOffAndStatsShowThem()
        {
            // Disables block breaking and entity damage logging and leaves the other flags at
            // their defaults.
            using var host = Start(h => h.Server.StoreModConfig(new ModConfig { LogBlockBreaking = false, LogEntityDamage = false }, "SepiaLog.json"));
            var bob = host.Join("Bob");
            var pos = PutBlock(host, "game:rock-granite", 1, 2, 3);
            Break(host, bob, pos);
            host.Server.EventImpl.TriggerDidPlaceBlock(bob, 0, new BlockSelection { Position = pos }, null);
            // GetPatchInfo returns null for an unpatched method, hence the empty fallback. With
            // damage logging off, no postfix owned by "sepialog" may exist.
            var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(Entity), nameof(Entity.ReceiveDamage)));
            Assert.DoesNotContain(patches?.Postfixes ?? new System.Collections.ObjectModel.ReadOnlyCollection<Patch>(new Patch[0]), p => p.owner == "sepialog");

            var log = host.RunLine("/sl lookup player Bob");
            Assert.Contains("placed", log);
            Assert.DoesNotContain("broke", log);
            var stats = host.RunLine("/sl stats");
            // Stats show each flag as Enabled in green or Disabled in red.
            Assert.Contains("Block Breaking:</font> <font color=\"#FF5555\">Disabled", stats);
            Assert.Contains("Block Placing:</font> <font color=\"#55FF55\">Enabled", stats);
        }
    }
}
