/*
 * Starts a test host with the DravoLor mod and drives four server-side scenarios. A devouring-void
 * station picks a creature and drains it, and a drone's hurt animation ends after a fatal hit. The
 * Rust Watcher behaviour starts an encounter on a mage, and each essence-generator station accepts
 * only its matching crystal. Stations are placed through P028StationTests.Station at the shared
 * position At. Time moves only through host.Tick, so every assertion reads state after a fixed
 * tick span.
 */
using System.Linq;
using dravolor.src;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.entity;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item.tool;
using dravolor.src.system.enums.watchers;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    /// <summary>028's creatures, the devouring void that drains them, the Rust Watcher, and the essence generators' crystal slots.</summary>
    public class P028CreatureTests
    {
        /// <summary>
        /// Shared anchor for station placement; the crystal-slot test lines further stations up
        /// from it, 3 blocks apart along X.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512003, 120, 512000);

        [Fact]
        public void DevouringVoidHoldsACreatureInSightAndDrainsItIntoEssence()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            P028StationTests.Station(host.Server, world, BlockStationDevouringVoidRM.NAME, "magicstationdevouringvoid-north", BlockEntityStationDevouringVoidRM.NAME, At);
            // Cloned so that the empty Attributes set next change only this test's copy and not
            // the wolf type the world holds.
            var type = world.GetEntityType(new AssetLocation("game:wolf-male")).Clone();
            type.Attributes = JsonObject.FromJson("{}");
            // Spawns a wolf with a 1x1 selection box on the station's row, half a block into the Z
            // cell, at the given X.
            EntityAgent Wolf(double x)
            {
                var w = (EntityAgent)host.Server.ClassRegistry.CreateEntity(type);
                w.SetSelectionBox(1, 1);
                w.ServerPos.SetPos(x, At.Y, At.Z + 0.5);
                world.SpawnEntity(w);
                return w;
            }
            // A wolf behind a wall, found first, is passed over for the one in sight.
            world.BlockAccessor.SetBlock(world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") }).BlockId, At.WestCopy());
            // At X-1.5 this wolf sits beyond the granite placed at the station's west neighbour
            // (X-1), and it is spawned first; the wolf at X+2.5 has a clear line to the station.
            Wolf(At.X - 1.5);
            var wolf = Wolf(At.X + 2.5);
            host.Join("Mage");

            // After this span the station must hold the visible wolf's id, also written under
            // "sacrifice" in its saved tree, have stored some essence, and have brought that
            // wolf's health below 12.
            host.Tick(6000);
            var devouringVoid = (BlockEntityStationDevouringVoidRM)world.BlockAccessor.GetBlockEntity(At);
            Assert.Equal(wolf.EntityId, devouringVoid.DarkNexusSacrifice);
            var saved = new TreeAttribute();
            devouringVoid.ToTreeAttributes(saved);
            Assert.Equal(wolf.EntityId, saved.GetLong("sacrifice"));
            Assert.True(devouringVoid.StoredEssenceCurrent > 0);
            Assert.True(wolf.GetBehavior<EntityBehaviorHealth>().Health < 12);
        }

        [Fact]
        public void DroneStopsItsHurtAnimationOnceTheKillingHitLands()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var drone = (EntityDroneRM)host.Server.ClassRegistry.CreateEntity(EntityDroneRM.NAME);
            drone.Code = new AssetLocation("dravolor:elementaldrone-fire");
            drone.AddBehavior(new EntityBehaviorHealth(drone));
            drone.ServerPos.SetPos(At.X + 0.5, At.Y, At.Z + 0.5);
            host.Server.WorldImpl.SpawnEntity(drone);
            host.Join("Hunter");

            // A hit of 100 kills the drone within this single call, and the hurt animation it
            // started is still running right afterwards.
            drone.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, Type = EnumDamageType.Injury }, 100);
            Assert.False(drone.Alive);
            Assert.True(drone.AnimManager.IsAnimationActive("hurt"));
            // A short tick span is enough for the dead drone to stop the animation.
            host.Tick(100);
            Assert.False(drone.AnimManager.IsAnimationActive("hurt"));
        }

        [Fact]
        public void RustWatcherAppearsToAJoinedMageWhoseRustAttentionRose()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var mage = host.Join("Mage").Entity;
            var watcher = mage.GetBehavior<EntityBehaviorRustWatcherRM>();
            // Sets the watched max-mana attribute to 120 before any rust attention is added.
            mage.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 120);
            host.Tick(1000);
            watcher.AddRustAttention(40);

            // After 40 attention and 8000 more ticks an encounter must be running, and its type
            // must be anything but None.
            host.Tick(8000);
            Assert.True(watcher.RustInteractionActive);
            Assert.NotEqual(ERustWatcherEncounterType.None, watcher.CurrentRustInteraction);
        }

        [Fact]
        public void EssenceGeneratorCrystalSlotsTakeOnlyTheirOwnCrystal()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var hand = host.Join("Mage").InventoryManager.ActiveHotbarSlot;
            // Each tuple holds the block class, block code, block-entity class and the essence
            // kind that names the station's crystal.
            var stations = new[] { (BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, "neutral"),
                (BlockStationCelestialPrismRM.NAME, "magicstationcelestialprism-north", BlockEntityStationCelestialPrismRM.NAME, "light"),
                (BlockStationDevouringVoidRM.NAME, "magicstationdevouringvoid-north", BlockEntityStationDevouringVoidRM.NAME, "dark") };
            // One essence-lacrima item per kind, keyed by kind, so each station can be offered the
            // two other crystals and then its own.
            var crystals = stations.ToDictionary(s => s.Item4, s => world.AddItem(new ItemEssenceLacrimaRM { Code = new AssetLocation("dravolor:toolessencelacrima-" + s.Item4) }));
            for (int i = 0; i < stations.Length; i++)
            {
                var (cls, code, entityClass, kind) = stations[i];
                var pos = At.AddCopy(3 * i, 0, 0);
                P028StationTests.Station(host.Server, world, cls, code, entityClass, pos);
                // Slot index 1 of the station's container inventory is the crystal slot these
                // assertions target.
                var slot = ((BlockEntityContainer)world.BlockAccessor.GetBlockEntity(pos)).Inventory[1];
                foreach (var other in crystals.Where(c => c.Key != kind))
                {
                    hand.Itemstack = new ItemStack(other.Value);
                    // A foreign crystal moves 0 items; the hand gets a fresh single-item stack
                    // before every try.
                    Assert.Equal(0, hand.TryPutInto(world, slot));
                }
                hand.Itemstack = new ItemStack(crystals[kind]);
                Assert.Equal(1, hand.TryPutInto(world, slot));
            }
        }
    }
}
