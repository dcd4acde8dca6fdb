/*
 * Runs xUnit checks of the dravolor mod's stations, utility blocks, talismans, crystals,
 * transmutation packets and creatures inside a started game host. Each test starts its own host
 * and disposes it through using, places blocks around the shared anchor At or spawns entities,
 * drives a joined player's hand or sends client packets, advances time with Tick, and then asserts
 * on block, inventory and entity state. Put and Rock are the placement helpers. Within a test, a
 * block must be placed before its block entity is fetched and cast to the concrete type.
 */
using System.Collections.Generic;
using System.Linq;
using dravolor.src;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.block.station;
using dravolor.src.common.block.utility;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.utility;
using dravolor.src.common.entity;
using dravolor.src.common.item.tool;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    /// <summary>028's essence generators, powered blocks, talismans, light sources and creatures in a started world.</summary>
    public class P028WorldJobTests
    {
        /// <summary>
        /// Anchor for every test; offsets such as AddCopy, EastCopy and UpCopy keep a test's blocks
        /// in separate cells, and because each test starts a fresh host the same coordinates never
        /// collide across tests.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512003, 120, 512000);

        /// <summary>
        /// Hands placement to P028StationTests.Station and returns the Block, which several tests
        /// then modify (SideOpaque, VariantStrict, Drops); entityClass stays null for blocks placed
        /// without a block entity, such as crystals and the runestone.
        /// </summary>
        static Block Put(Vintagestory.Common.GameHost host, string cls, string code, BlockPos pos, string entityClass = null)
            => P028StationTests.Station(host.Server, host.Server.WorldImpl, cls, code, entityClass, pos);

        static void Rock(Vintagestory.Common.GameHost host, BlockPos pos)
        {
            var world = host.Server.WorldImpl;
            // If the world has no granite registered, a bare Block with that code is added first,
            // so Rock works whatever assets are loaded; a later call finds the registered one and
            // reuses it.
            world.BlockAccessor.SetBlock((world.GetBlock(new AssetLocation("game:rock-granite")) ?? world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") })).BlockId, pos);
        }

        [Fact]
        public void ObeliskBurnsRustyDustIntoEssenceAndItsFuelSlotTakesOnlyFuel()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Put(host, BlockStationObeliskRM.NAME, "magicstationobelisk-north", At, BlockEntityStationObeliskRM.NAME);
            var obelisk = (BlockEntityStationObeliskRM)world.BlockAccessor.GetBlockEntity(At);
            var dust = world.AddItem(new Item { Code = new AssetLocation("dravolor:rustydust") });
            var granite = world.AddItem(new Item { Code = new AssetLocation("game:stone-granite") });
            var hand = host.Join("Mage").InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(granite, 3);
            // TryPutInto returns how many items moved, so 0 shows the fuel slot refusing granite.
            Assert.Equal(0, hand.TryPutInto(world, obelisk.Inventory[0], 3));
            hand.Itemstack = new ItemStack(dust, 2);
            // Both dust items are accepted, leaving the slot holding 2.
            Assert.Equal(2, hand.TryPutInto(world, obelisk.Inventory[0], 2));

            // After 16000 ms one dust is expected to be burnt: essence goes from 0 to 2 and the
            // slot drops from 2 to 1.
            host.Tick(16000);
            Assert.Equal(2, obelisk.StoredEssenceCurrent);
            Assert.Equal(1, obelisk.Inventory[0].StackSize);
        }

        [Fact]
        public void EssenceNexusServesTheEssenceOfTheCrystalInItsSlot()
        {
            // The furnace stands three cells east of the nexus, so they are linked by the
            // resonator rather than by adjacency.
            var furnacePos = At.AddCopy(3, 0, 0);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Put(host, BlockStationEssenceNexusRM.NAME, "magicstationessencenexus-north", At, BlockEntityStationEssenceNexusRM.NAME);
            Put(host, BlockStationArclightFurnaceRM.NAME, "magicstationarclightfurnace-north", furnacePos, BlockEntityStationArclightFurnaceRM.NAME);
            var nexus = (BlockEntityStationEssenceNexusRM)world.BlockAccessor.GetBlockEntity(At);
            var consumer = (BEMSEssenceConsumerRM)world.BlockAccessor.GetBlockEntity(furnacePos);
            var crystal = world.AddItem(new ItemEssenceLacrimaRM { Code = new AssetLocation("dravolor:toolessencelacrima-light") });
            // Clicking the nexus and then the furnace with the resonator is what the later
            // assertions depend on for the furnace to draw from the nexus.
            var (resonator, slot, player) = P028StationTests.HoldResonator(host, world, "Mage");
            P028StationTests.Click(resonator, slot, player, At);
            P028StationTests.Click(resonator, slot, player, furnacePos);

            // Its slot takes an essence crystal and nothing else.
            var hand = player.InventoryManager.GetHotbarInventory()[1];
            // The resonator goes into the crystal slot first, as the item that must be refused.
            hand.Itemstack = new ItemStack(resonator);
            Assert.Equal(0, hand.TryPutInto(world, nexus.Inventory[1]));
            var stack = new ItemStack(crystal);
            // The crystal's essence lives in this itemstack attribute, so 40 here is the whole
            // supply the nexus can serve.
            stack.Attributes.SetInt("itemstack-attribute-essencelacrima-stored_rm", 40);
            hand.Itemstack = stack;
            Assert.Equal(1, hand.TryPutInto(world, nexus.Inventory[1]));

            // One second of ticks lets the nexus pick up the crystal before the furnace queries
            // it.
            host.Tick(1000);
            Assert.Equal(40, consumer.GetConnectedProviderAvailableEssence());
            Assert.Equal("light", consumer.GetConnectedProviderEssenceType());
            // Consuming 30 of 40 succeeds, and the remainder is written back to the crystal: 40 −
            // 30 = 10.
            Assert.True(consumer.TryConsumeEssenceFromConnectedProvider(30));
            Assert.Equal(10, nexus.Inventory[1].Itemstack.Attributes.GetInt("itemstack-attribute-essencelacrima-stored_rm"));
        }

        [Fact]
        public void CelestialPrismGathersEssenceOnlyUnderTheOpenSky()
        {
            var covered = At.AddCopy(4, 0, 0);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            // The prism is no full cube: light reaches its own cell.
            foreach (var pos in new[] { At, covered })
                Put(host, BlockStationCelestialPrismRM.NAME, "magicstationcelestialprism-north", pos, BlockEntityStationCelestialPrismRM.NAME).SideOpaque = new Vintagestory.API.Datastructures.SmallBoolArray(0);
            // Granite two cells above the second prism cuts it off from the sky while the prism at
            // At stays open.
            Rock(host, covered.UpCopy(2));
            host.Join("Mage");

            host.Tick(16000);
            Assert.True(((BlockEntityStationCelestialPrismRM)world.BlockAccessor.GetBlockEntity(At)).StoredEssenceCurrent > 0);
            Assert.Equal(0, ((BlockEntityStationCelestialPrismRM)world.BlockAccessor.GetBlockEntity(covered)).StoredEssenceCurrent);
        }

        [Fact]
        public void EternalForgeRunsOnRustyDustOnlyOverARunestoneAndBurnsItDown()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var dust = world.AddItem(new Item { Code = new AssetLocation("dravolor:rustydust") });
            // Both state variants are placed at At in turn, so the "off" variant is the block left
            // there, and each keeps its own state in VariantStrict.
            var forges = new Dictionary<string, Block>();
            foreach (var state in new[] { "active", "off" })
            {
                forges[state] = Put(host, BlockUtilityEternalForgeRM.NAME, "utilityblocketernalforge-" + state, At, BlockEntityUtilityEternalForgeRM.NAME);
                forges[state].VariantStrict = new Dictionary<string, string> { ["state"] = state };
            }
            var player = host.Join("Smith");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(dust, 2);
            // One selection at At serves every interaction in the test.
            var click = new BlockSelection { Position = At.Copy() };

            // No runestone below: the dust is refused.
            world.BlockAccessor.GetBlock(At).OnBlockInteractStart(world, player, click);
            Assert.Equal(2, hand.StackSize);

            // With a runestone directly below, the same interaction now takes the dust.
            Put(host, BlockRunestoneRM.NAME, "runestone-basic", At.DownCopy());
            world.BlockAccessor.GetBlock(At).OnBlockInteractStart(world, player, click);
            var forge = (BlockEntityUtilityGenericRM)world.BlockAccessor.GetBlockEntity(At);
            // Fuelling swaps the placed block from the "off" variant to the "active" instance.
            Assert.Same(forges["active"], world.BlockAccessor.GetBlock(At));
            Assert.Equal(1, hand.StackSize);
            // The burn time is captured so the 2000 ms tick can be shown to lower it.
            float fuel = forge.FuelBurnTime;
            Assert.True(fuel > 0);
            host.Tick(2000);
            Assert.True(forge.FuelBurnTime < fuel);
        }

        [Fact]
        public void TalismanOfGraceHealsTheCreaturesAroundItAndAnUnstableOneRunsOut()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var player = host.Join("Mage");
            // The permanent talisman sits one cell east of the player so the player is inside its
            // reach.
            Put(host, BlockTalismanOfGraceRM.NAME, "talismanofgrace-permanent-north", player.Entity.ServerPos.AsBlockPos.EastCopy(), BlockEntityTalismanOfGraceRM.NAME);
            // The unstable talisman gets TimeLived equal to the configured duration, putting it at
            // the end of its life.
            Put(host, BlockTalismanOfGraceRM.NAME, "talismanofgrace-unstable2-north", At, BlockEntityTalismanOfGraceRM.NAME);
            ((BlockEntityTalismanOfGraceRM)host.Server.WorldImpl.BlockAccessor.GetBlockEntity(At)).TimeLived = (int)DravoLor.config.BLOCK_TALISMANOFGRACE_DURATION;
            var health = player.Entity.GetBehavior<EntityBehaviorHealth>();
            // Health starts at 5 and must rise above 5.15 within 3000 ms; block Id 0 at At shows
            // the unstable talisman has been removed.
            health.Health = 5;

            host.Tick(3000);
            Assert.True(health.Health > 5.15f);
            Assert.Equal(0, host.Server.WorldImpl.BlockAccessor.GetBlock(At).Id);
        }

        [Fact]
        public void BrokenCrystalDropsItsItemsOnceAndAnUnstableOneDropsNothing()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var player = host.Join("Mage");
            // The water crystal is given a drop of itself, so breaking it must yield exactly one
            // item entity.
            var water = Put(host, BlockElementalCrystalNeutralRM.NAME, "elementalcrystals-water-small-up", At);
            water.Drops = new[] { new BlockDropItemStack { ResolvedItemstack = new ItemStack(water) } };

            world.BlockAccessor.BreakBlock(At, player);
            Assert.Single(world.LoadedEntities.Values.OfType<EntityItem>());

            Put(host, BlockElementalCrystalLightRM.NAME, "elementalcrystals-fire-small-unstable-up", At);
            // Even with tool tier 5 the unstable fire crystal yields no drops.
            Assert.Empty(world.BlockAccessor.GetBlockDropsWithToolTier(player, 5, At, 1));
        }

        [Fact]
        public void CrystalConversionSentByTheClientChangesOnlyTheElementOfARustCrystalThePlayerMayChange()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            host.Join("Mage");
            // The three Puts at At.UpCopy() register the fire-small, fire-large and rust-small
            // blocks; the last one, rust, is what stays in that cell.
            var fire = Put(host, BlockElementalCrystalRM.NAME, "elementalcrystals-fire-small-up", At.UpCopy());
            Put(host, BlockElementalCrystalRM.NAME, "elementalcrystals-fire-large-up", At.UpCopy());
            var rust = Put(host, BlockElementalCrystalRM.NAME, "elementalcrystals-rust-small-up", At.UpCopy());
            world.BlockAccessor.SetBlock(rust.BlockId, At);
            world.BlockAccessor.SetBlock(rust.BlockId, At.EastCopy());
            Rock(host, At.WestCopy());
            var granite = world.BlockAccessor.GetBlock(At.WestCopy());
            // The cell east of At is claimed by another uid, so the player sending the packet may
            // not change it.
            world.ClaimsImpl.Areas.Add((At.EastCopy(), At.EastCopy(), "uid-someone"));

            // Rust-small to fire-small at an unclaimed cell changes only the element and is
            // applied.
            dravolor.src.system.RMHelpers.SendPacketSpellTransmutationBlockChange(host.Client.World, "dravolor:", "elementalcrystals-fire-small-up", At.X, At.Y, At.Z);
            Assert.Same(fire, world.BlockAccessor.GetBlock(At));

            // The west target is granite, not a rust crystal, so it is left untouched.
            dravolor.src.system.RMHelpers.SendPacketSpellTransmutationBlockChange(host.Client.World, "dravolor:", "elementalcrystals-fire-small-up", At.X - 1, At.Y, At.Z);
            // Neither granite nor fire-large is a same-size crystal of another element, so the
            // rust above At stays rust after both packets.
            dravolor.src.system.RMHelpers.SendPacketSpellTransmutationBlockChange(host.Client.World, "game:", "rock-granite", At.X, At.Y + 1, At.Z);
            dravolor.src.system.RMHelpers.SendPacketSpellTransmutationBlockChange(host.Client.World, "dravolor:", "elementalcrystals-fire-large-up", At.X, At.Y + 1, At.Z);
            // The claimed rust crystal east of At must also survive this packet.
            dravolor.src.system.RMHelpers.SendPacketSpellTransmutationBlockChange(host.Client.World, "dravolor:", "replacewithair", At.X + 1, At.Y, At.Z);
            Assert.Same(granite, world.BlockAccessor.GetBlock(At.WestCopy()));
            Assert.Same(rust, world.BlockAccessor.GetBlock(At.UpCopy()));
            Assert.Same(rust, world.BlockAccessor.GetBlock(At.EastCopy()));
        }

        [Fact]
        public void BlockTransmutedIntoItemsGivesOnlyWhatTheBlockDrops()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            host.Join("Mage");
            var nugget = world.AddItem(new Item { Code = new AssetLocation("game:nugget-copper") });
            world.AddItem(new Item { Code = new AssetLocation("game:gear-temporal") });
            // NatFloat.createUniform(2, 0) has no spread, so the ore always drops exactly 2 copper
            // nuggets.
            var ore = world.AddBlock(new Block { Code = new AssetLocation("game:ore-copper"), Drops = new[] { new BlockDropItemStack { ResolvedItemstack = new ItemStack(nugget), Quantity = NatFloat.createUniform(2, 0) } } });
            world.BlockAccessor.SetBlock(ore.BlockId, At);
            world.BlockAccessor.SetBlock(ore.BlockId, At.EastCopy());
            // Builds the transmutation packet and sends it on the client channel, giving block
            // position and requested stack separately.
            void Transmute(string item, int amount, BlockPos pos) => dravolor.src.system.NetworkHandlerRM.clientChannel.SendPacket(new dravolor.src.system.PCSpellTransmutationDropItemStack
            { inputStringModID = "game:", inputStringBlockItem = item, inputIntStackAmount = amount, inputIntPosX = pos.X, inputIntPosY = pos.Y, inputIntPosZ = pos.Z });

            // Temporal gears are not among the ore's drops, so the east ore must stay in place.
            Transmute("gear-temporal", 64, At.EastCopy());
            // Two nuggets match the drop, so At becomes air (BlockId 0) and one item entity
            // holding 2 nuggets is spawned.
            Transmute("nugget-copper", 2, At);

            Assert.Same(ore, world.BlockAccessor.GetBlock(At.EastCopy()));
            Assert.Equal(0, world.BlockAccessor.GetBlock(At).BlockId);
            var spawned = world.LoadedEntities.Values.OfType<EntityItem>().Single();
            Assert.Same(nugget, spawned.Itemstack.Collectible);
            Assert.Equal(2, spawned.Itemstack.StackSize);
        }

        [Fact]
        public void ElementalBrazierTakesALargeCrystalAndGivesItBack()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            // The fire brazier and the crystal are placed away from At to register them; only the
            // empty brazier occupies At.
            var fire = Put(host, BlockElementalBrazierRM.NAME, "elementalbrazier-fire", At.AddCopy(0, 5, 0));
            var empty = Put(host, BlockElementalBrazierRM.NAME, "elementalbrazier-none", At);
            var crystal = Put(host, BlockElementalCrystalRM.NAME, "elementalcrystals-fire-large-up", At.AddCopy(0, 10, 0));
            var player = host.Join("Mage");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(crystal);
            var click = new BlockSelection { Position = At.Copy() };

            // Interacting with the empty brazier while holding the large crystal turns it into the
            // fire brazier and empties the hand.
            empty.OnBlockInteractStart(world, player, click);
            Assert.Same(fire, world.BlockAccessor.GetBlock(At));
            Assert.True(hand.Empty);

            // Interacting with the fire brazier reverses the swap and returns the crystal to the
            // hand.
            fire.OnBlockInteractStart(world, player, click);
            Assert.Same(empty, world.BlockAccessor.GetBlock(At));
            Assert.Same(crystal, hand.Itemstack.Collectible);
        }

        [Fact]
        public void PolymorphTurnsTheCreatureInSightIntoAHareThatTurnsBackAfterTheSpellsDuration()
        {
            // The spell configuration is edited before the host starts so that polymorph1 is
            // enabled when the mod loads.
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc", h =>
            {
                var config = RMModConfigSpells.Load(h.Server);
                config.POLYMORPH1_ENABLED = true;
                RMModConfigSpells.Save(h.Server, config);
            });
            var world = host.Server.WorldImpl;
            var caster = host.Join("Caster").Entity;
            // 100 mana covers the cost of 10 set on the spell below.
            caster.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 100);
            var spell = DravoLor.FullSpellDictionary["polymorph1"];
            (spell.ManaCost, spell.CastTime, spell.Range, spell.Duration) = (10, 1f, 10, 12);
            var wolf = (EntityAgent)host.Server.ClassRegistry.CreateEntity(world.GetEntityType(new AssetLocation("game:wolf-male")));
            // The wolf gets a collision box and is placed 3 blocks along −Z from the caster,
            // within the range of 10 set on the spell.
            wolf.SetCollisionBox(1, 2);
            wolf.ServerPos.SetPos(caster.ServerPos.X, caster.ServerPos.Y, caster.ServerPos.Z - 3);
            world.SpawnEntity(wolf);

            // Casting replaces the wolf: the original is no longer alive and exactly one
            // polymorphed entity exists.
            P028SpellTests.Cast(spell, caster);
            Assert.False(wolf.Alive);
            var hare = Assert.Single(world.LoadedEntities.Values.OfType<EntityPolymorphedRM>());

            // 13000 ms runs past the Duration of 12; the hare is gone and a live entity with the
            // wolf's code is back.
            host.Tick(13000);
            Assert.False(hare.Alive);
            Assert.Contains(world.LoadedEntities.Values, e => e.Alive && e.Code.Equals(wolf.Code));
        }

        [Fact]
        public void SentryIsLiftedOffTheGroundItStandsOn()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Rock(host, At);
            host.Join("Mage");
            // The sentry is created from its class name, so its Code is assigned by hand before
            // spawning.
            var sentry = (EntitySentryRM)host.Server.ClassRegistry.CreateEntity(EntitySentryRM.NAME);
            sentry.Code = new AssetLocation("dravolor:sentry");
            // It is centred on the top face of the granite at At.
            sentry.ServerPos.SetPos(At.X + 0.5, At.Y + 1, At.Z + 0.5);
            world.SpawnEntity(sentry);

            host.Tick(100);
            // A positive Y motion after 100 ms shows the sentry being lifted off that ground.
            Assert.True(sentry.Pos.Motion.Y > 0);
        }
    }
}
