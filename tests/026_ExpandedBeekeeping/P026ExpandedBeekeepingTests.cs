/*
 * Drives the beekeeping mod through a test host with one joined player and checks smoker use,
 * placement, bee release, bee targeting, suit protection, harvesting, wild hive visits, handbook
 * drops, and brood and apiary production. Each test calls Start, registers the blocks it needs
 * through Add or Frame and sets them into the world. It then acts as the player, or moves the
 * calendar forward and runs host ticks so block entities react to the new time. Bee release is
 * measured by counting loaded entities whose code path is beemob.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExpandedBeekeeping;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P026
{
    public class P026ExpandedBeekeepingTests
    {
        /// <summary>
        /// Shared block position used as the main cell by most tests; other positions are offsets
        /// from it.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512000, 120, 512003);

        /// <summary>
        /// Starts a host for the beekeeping mod system, then joins one player under the given name;
        /// Player later takes the first server player, so tests rely on this being the only one.
        /// </summary>
        static GameHost Start(string player = "P")
        {
            var host = TestHost.Start(typeof(ExpandedBeekeepingSystem), "026_ExpandedBeekeeping", h =>
            {
                // These registrations inside the setup callback give spawned bees an entity class
                // and type to be created from and give the wild hive its block entity class. They
                // also load the PlayerInventoryLib mod assembly from its folder.
                h.Server.RegisterEntity("EntityAgent", typeof(EntityAgent));
                h.Server.RegisterBlockEntityClass("Beehive", typeof(BlockEntityBeehive));
                h.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:beemob"), Class = "EntityAgent" });
                h.AddMod(typeof(PlayerInventoryLib.CharacterSlotsSystem).Assembly, Path.Combine(TestHost.RepoRoot, "stubs", "PlayerInventoryLib"));
            });
            host.Join(player);
            return host;
        }

        /// <summary>
        /// Registers a block under the given code and returns the registered block, whose BlockId
        /// callers then use; the optional arguments fill the entity class and the metal and state
        /// variants, and a null leaves that variant unset.
        /// </summary>
        static T Add<T>(GameHost host, T block, string code, string entityClass = null, string state = null, string metal = null) where T : Block
        {
            block.Code = new AssetLocation(code);
            block.EntityClass = entityClass;
            if (metal != null) block.VariantStrict["metal"] = metal;
            if (state != null) block.VariantStrict["state"] = state;
            return host.Server.WorldImpl.AddBlock(block);
        }

        static ServerPlayer Player(GameHost host) => host.Server.WorldImpl.Players.OfType<ServerPlayer>().First();
        /// <summary>
        /// Counts loaded entities whose code path is beemob; tests compare the count before and
        /// after an action to see whether bees were released.
        /// </summary>
        static int Bees(GameHost host) => host.Server.WorldImpl.LoadedEntities.Values.Count(e => e.Code?.Path == "beemob");

        /// <summary>
        /// Places a copper smoker at pos and lights it with a value one calendar hour past now, so
        /// it is lit for the test that follows.
        /// </summary>
        static BlockEntityHiveSmoker LitSmoker(GameHost host, BlockPos pos)
        {
            var smoker = Add(host, new BlockHiveSmoker(), "expandedbeekeeping:hivesmoker-copper-empty", "BlockEntityHiveSmoker", "empty", "copper");
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(smoker.BlockId, pos);
            var be = host.Server.World.BlockAccessor.GetBlockEntity<BlockEntityHiveSmoker>(pos);
            be.SetLit(host.Server.World.Calendar.TotalHours + 1);
            return be;
        }

        [Fact]
        public void P026SmokerFillsIgnitesBurnsOutAndIsPickedUp()
        {
            using var host = Start();
            var empty = Add(host, new BlockHiveSmoker(), "expandedbeekeeping:hivesmoker-copper-empty", "BlockEntityHiveSmoker", "empty", "copper");
            var grass = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:drygrass") });
            var world = host.Server.World;
            var player = Player(host);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(empty.BlockId, At);
            var be = world.BlockAccessor.GetBlockEntity<BlockEntityHiveSmoker>(At);

            // Sneaking with two dry grass in hand fills the empty smoker: state goes to 1 and one
            // grass is taken, leaving 1 in the slot.
            player.Entity.Controls.ShiftKey = true;
            slot.Itemstack = new ItemStack(grass, 2);
            Assert.True(empty.OnBlockInteractStart(world, player, new BlockSelection { Position = At }));
            Assert.Equal(1, be.GetState());
            Assert.Equal(1, slot.StackSize);

            // Igniting is timed: at 0.5 seconds the block still reports it can be ignited, at 1 it
            // asks to ignite now, and the over call then lights the block entity.
            IIgnitable ignitable = empty;
            Assert.Equal(EnumIgniteState.Ignitable, ignitable.OnTryIgniteBlock(player.Entity, At, 0.5f));
            Assert.Equal(EnumIgniteState.IgniteNow, ignitable.OnTryIgniteBlock(player.Entity, At, 1f));
            var handling = EnumHandling.PassThrough;
            ignitable.OnTryIgniteBlockOver(player.Entity, At, 1f, ref handling);
            Assert.True(be.IsLitNow());

            // The calendar jumps 1.5 hours and ticks run so the burning smoker is checked against
            // the later time; it is expected back at state 0.
            host.Server.WorldImpl.CalendarImpl.Add(1.5f);
            host.Tick(1100);
            Assert.Equal(0, be.GetState());

            // Without sneaking and with an empty hand, interacting picks the smoker up: the slot
            // gets the empty copper smoker and the cell becomes air, id 0.
            player.Entity.Controls.ShiftKey = false;
            slot.Itemstack = null;
            Assert.True(empty.OnBlockInteractStart(world, player, new BlockSelection { Position = At }));
            Assert.Equal("hivesmoker-copper-empty", slot.Itemstack.Collectible.Code.Path);
            Assert.Equal(0, world.BlockAccessor.GetBlockId(At));

            // A lit smoker carried past its burn end goes out in the inventory.
            var lit = Add(host, new BlockHiveSmoker(), "expandedbeekeeping:hivesmoker-copper-lit", null, "lit", "copper");
            slot.Itemstack = new ItemStack(lit);
            // The burn end attribute is set 0.1 hours in the past, so the next ticks should find
            // the carried smoker already burned out.
            slot.Itemstack.Attributes.SetDouble("hfBurnEndTotalHours", world.Calendar.TotalHours - 0.1);
            host.Tick(1100);
            Assert.Equal("hivesmoker-copper-empty", slot.Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void P026SneakPlacingOnTallGrassPutsFrameAndSmokerInTheGrassCell()
        {
            using var host = Start();
            var frame = Add(host, new BlockHiveFrame(), "expandedbeekeeping:hiveframe-empty", "BlockEntityHiveFrame", "empty");
            var smoker = Add(host, new BlockHiveSmoker(), "expandedbeekeeping:hivesmoker-copper-empty", "BlockEntityHiveSmoker", "empty", "copper");
            var soil = Add(host, new Block(), "game:soil");
            // Tall grass is made replaceable with no solid sides, the kind of block a placement
            // may overwrite.
            var grass = Add(host, new Block { Replaceable = 6000, SideSolid = new SmallBoolArray(0) }, "game:tallgrass");
            var world = host.Server.World;
            var ba = host.Server.WorldImpl.BlockAccessorImpl;
            var player = Player(host);
            player.Entity.Controls.ShiftKey = true;
            // With yaw 0 the frame's stored mesh angle is expected to be pi, checked to three
            // decimals below.
            player.Entity.Pos.Yaw = 0;

            // The frame goes at At and the smoker one block east, each on soil with tall grass in
            // its own cell.
            foreach (var (block, pos) in new (Block, BlockPos)[] { (frame, At), (smoker, At.EastCopy()) })
            {
                ba.SetBlock(soil.BlockId, pos.DownCopy());
                ba.SetBlock(grass.BlockId, pos);
                string failure = null;
                // A replaceable block is placed over in its own cell, so the selection is not offset.
                Assert.True(block.TryPlaceBlock(world, player, new ItemStack(block), new BlockSelection { Position = pos.Copy(), Face = BlockFacing.UP }, ref failure));
                Assert.Equal(block.BlockId, world.BlockAccessor.GetBlockId(pos));
                // Nothing may appear above: the block takes the grass cell instead of stacking on
                // top of it.
                Assert.Equal(0, world.BlockAccessor.GetBlockId(pos.UpCopy()));
            }
            Assert.Equal((float)System.Math.PI, world.BlockAccessor.GetBlockEntity<BlockEntityHiveFrame>(At).MeshAngle, 3);
        }

        [Fact]
        public void P026BrokenHivesAndSkepsReleaseBeesUnlessSmoked()
        {
            using var host = Start();
            var world = host.Server.World;
            var ba = host.Server.WorldImpl.BlockAccessorImpl;
            // These blocks have no entity class, so only their break handlers are exercised.
            var hive = Add(host, new BlockBeehive(), "game:wildbeehive-large");
            var skep = Add(host, new BlockSkep(), "game:skep-populated-east");
            var player = Player(host);

            // Breaking a populated skep and then a large wild hive releases one bee each, taking
            // the count to 1 and then 2.
            ba.SetBlock(skep.BlockId, At);
            skep.OnBlockBroken(world, At, player);
            Assert.Equal(1, Bees(host));
            ba.SetBlock(hive.BlockId, At);
            hive.OnBlockBroken(world, At, player);
            Assert.Equal(2, Bees(host));

            // With a lit smoker two blocks east of the break cell, breaking both again must leave
            // the count at 2.
            LitSmoker(host, At.AddCopy(2, 0, 0));
            ba.SetBlock(hive.BlockId, At);
            hive.OnBlockBroken(world, At, player);
            ba.SetBlock(skep.BlockId, At);
            skep.OnBlockBroken(world, At, player);
            Assert.Equal(2, Bees(host));
        }

        [Fact]
        public void P026PickingUpAPopulatedSkepByHandReleasesBees()
        {
            using var host = Start();
            var skep = Add(host, new BlockSkep(), "game:skep-populated-east");
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(skep.BlockId, At);
            // The hand is empty here; picking up the populated skep releases one bee.
            Assert.True(skep.OnBlockInteractStart(host.Server.World, Player(host), new BlockSelection { Position = At }));
            Assert.Equal(1, Bees(host));
        }

        [Fact]
        public void P026BeesIgnoreAPlayerHoldingALitSmoker()
        {
            using var host = Start();
            // Only the code marks this smoker as lit; it has no entity class or variants.
            var lit = Add(host, new BlockHiveSmoker(), "expandedbeekeeping:hivesmoker-copper-lit");
            var player = Player(host);
            // The bee is spawned one block east of the player, inside the range of 2 passed to the
            // targeting check.
            var bee = (EntityAgent)host.Server.ClassRegistry.CreateEntity(host.Server.World.GetEntityType(new AssetLocation("beemob")));
            bee.ServerPos.SetPos(player.Entity.ServerPos.X + 1, player.Entity.ServerPos.Y, player.Entity.ServerPos.Z);
            host.Server.World.SpawnEntity(bee);
            // Both AI tasks are built with a config that makes players their targets.
            var config = JsonObject.FromJson("{ entityCodes: ['player'] }");
            var melee = new AiTaskMeleeAttack(bee, config, null);
            var seek = new AiTaskSeekEntity(bee, config, null);

            // With an empty hand the bee may target the player and the seek task would start.
            Assert.True(melee.IsTargetableEntity(player.Entity, 2));
            Assert.True(seek.ShouldExecute());
            // Once the lit smoker is in the active hotbar slot, the same player is no longer a
            // target and a running seek task stops.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(lit);
            Assert.False(melee.IsTargetableEntity(player.Entity, 2));
            Assert.False(seek.ContinueExecute(0.1f));
        }

        [Fact]
        public void P026BeekeeperSuitCutsBeeDamageByPiecesWorn()
        {
            using var host = Start();
            var player = Player(host);
            var character = player.InventoryManager.GetOwnInventory("character");
            // Four suit pieces go into the character inventory, indexed by dress type; each item
            // code embeds the lowercased part name, such as upperbody.
            foreach (var part in new[] { EnumCharacterDressType.Head, EnumCharacterDressType.UpperBody, EnumCharacterDressType.Hand, EnumCharacterDressType.Foot })
                character[(int)part].Itemstack = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:clothes-nadiya-" + part.ToString().ToLowerInvariant() + "-beekeeper") }));
            var bee = (EntityAgent)host.Server.ClassRegistry.CreateEntity(host.Server.World.GetEntityType(new AssetLocation("beemob")));
            host.Server.World.SpawnEntity(bee);

            // A hit of 7 sourced from the bee must be recorded under onHurt as 3 with all four
            // pieces worn.
            player.Entity.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = bee }, 7f);
            Assert.Equal(3f, player.Entity.WatchedAttributes.GetFloat("onHurt"), 3);
        }

        [Fact]
        public void P026KnifeHoldHarvestsTheHoneyFrame()
        {
            using var host = Start();
            var honey = Add(host, new BlockHiveFrame(), "expandedbeekeeping:hiveframe-honey", "BlockEntityHiveFrame", "honey");
            var empty = Add(host, new BlockHiveFrame(), "expandedbeekeeping:hiveframe-empty", "BlockEntityHiveFrame", "empty");
            var comb = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:honeycomb") });
            var knife = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:knife-flint"), Tool = EnumTool.Knife });
            var world = host.Server.World;
            var player = Player(host);
            // Sneaking with a knife in the active slot starts the harvest.
            player.Entity.Controls.ShiftKey = true;
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(knife);
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(honey.BlockId, At);
            var sel = new BlockSelection { Position = At };

            // The hold is timed: at 0.5 seconds the step asks to continue, and at 1.1 it returns
            // false, having finished, which turns the frame empty.
            Assert.True(honey.OnBlockInteractStart(world, player, sel));
            Assert.True(honey.OnBlockInteractStep(0.5f, world, player, sel));
            Assert.False(honey.OnBlockInteractStep(1.1f, world, player, sel));
            Assert.Equal(empty.BlockId, world.BlockAccessor.GetBlockId(At));
            // Combs are summed over the hotbar and backpack, since the harvested amount may land
            // in either.
            var combs = player.InventoryManager.GetHotbarInventory().Concat(player.InventoryManager.GetOwnInventory("backpack")).Where(s => s.Itemstack?.Collectible == comb);
            Assert.Equal(ExpandedBeekeepingSystem.Config.HoneyHarvestAmount, combs.Sum(s => s.StackSize));
        }

        [Fact]
        public void P026WildHiveSendsABeeAtANearbyPlayer()
        {
            using var host = Start("P026HiveVisitor");
            // This hive carries the Beehive entity class registered in Start, so it has a block
            // entity that can act over ticks.
            var hive = Add(host, new BlockBeehive(), "game:wildbeehive-large", "Beehive");
            var pos = Player(host).Entity.ServerPos.AsBlockPos.AddCopy(1, 0, 0);
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(hive.BlockId, pos);
            // The first ticks must not yet spawn a bee; only after the further ticks is one bee
            // expected.
            host.Tick(1000);
            Assert.Equal(0, Bees(host));
            host.Tick(6000);
            Assert.Equal(1, Bees(host));
        }

        [Fact]
        public void P026HandbookPageListsTheDrops()
        {
            using var host = Start();
            var capi = host.Client;
            // The comb is registered on the client world so the code listed in the handbook
            // attributes resolves to it.
            var comb = capi.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:honeycomb") });
            // The frame's handbook attributes name the honeycomb as a harvest drop and give the
            // description text.
            var frame = new Item { Code = new AssetLocation("expandedbeekeeping:hiveframe"), Attributes = JsonObject.FromJson("{ handbook: { dropsWhenHarvestedCodes: ['game:honeycomb'], description: 'frames' } }") };
            var behavior = new CollectibleBehaviorHarvestDropsHandbook(frame);
            // OnLoaded runs before the page is composed, as it would on the client.
            behavior.OnLoaded(capi);
            var components = new List<RichTextComponentBase>();
            behavior.OnHandbookPageComposed(components, new DummySlot(new ItemStack(frame)), capi, new ItemStack[0], _ => true);
            // The page must hold an item stack component showing the registered comb and a text
            // component carrying the description.
            Assert.Contains(components, c => c is ItemstackTextComponent s && s.Itemstack.Collectible == comb);
            Assert.Contains(components, c => c is RichTextComponent t && t.DisplayText.Contains("frames"));
        }

        /// <summary>
        /// Registers a frame block for one state with code hiveframe-state-0, a rot variant of 0
        /// and the apiaryframeable attribute set.
        /// </summary>
        static Block Frame(GameHost host, string state)
        {
            var frame = Add(host, new BlockHiveFrame(), "expandedbeekeeping:hiveframe-" + state + "-0", "BlockEntityHiveFrame", state);
            frame.VariantStrict["rot"] = "0";
            frame.Attributes = JsonObject.FromJson("{ apiaryframeable: true }");
            return frame;
        }

        [Fact]
        public void P026BroodBoxBreedsAFrameThatPowersTheApiaryAbove()
        {
            using var host = Start();
            var world = host.Server.World;
            var ba = host.Server.WorldImpl.BlockAccessorImpl;
            var player = Player(host);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            var box = Add(host, new BlockBroodBox(), "expandedbeekeeping:broodbox", "BlockEntityBroodBox");
            var apiary = Add(host, new BlockApiary(), "expandedbeekeeping:apiary", "BlockEntityApiary");
            var hive = Add(host, new BlockBeehive(), "game:wildbeehive-large");
            hive.VariantStrict["type"] = "large";
            // The flower is a plant block marked beeFeed.
            var flower = Add(host, new Block { BlockMaterial = EnumBlockMaterial.Plant, Attributes = JsonObject.FromJson("{ beeFeed: true }") }, "game:flower-lupine");
            var empty = Frame(host, "empty");
            Frame(host, "wax");
            var honey = Frame(host, "honey");
            var brood = Frame(host, "brood");
            // Layout: wild hive five blocks east, flower at (-3, 0, -3), brood box at At and
            // apiary directly above it.
            ba.SetBlock(hive.BlockId, At.AddCopy(5, 0, 0));
            ba.SetBlock(flower.BlockId, At.AddCopy(-3, 0, -3));
            ba.SetBlock(box.BlockId, At);
            ba.SetBlock(apiary.BlockId, At.UpCopy());

            // An empty frame given to the box breeds for BroodHoursEmpty hours; one extra hour and
            // a tick let the slot turn into the brood frame.
            slot.Itemstack = new ItemStack(empty);
            Assert.True(box.OnBlockInteractStart(world, player, new BlockSelection { Position = At }));
            host.Server.WorldImpl.CalendarImpl.Add((float)ExpandedBeekeepingSystem.Config.BroodHoursEmpty + 1);
            host.Tick(3100);
            var broodBox = ba.GetBlockEntity<BlockEntityBroodBox>(At);
            Assert.Equal(brood, broodBox.Inventory[0].Itemstack.Block);

            // The flower scan takes four 30-35 s rounds; production targets vary by at most ProductionVariance.
            slot.Itemstack = new ItemStack(empty);
            Assert.True(apiary.OnBlockInteractStart(world, player, new BlockSelection { Position = At.UpCopy() }));
            host.Tick(150000);
            var config = ExpandedBeekeepingSystem.Config;
            // Each jump stretches its span by the full variance plus an hour: with, say, 24 wax
            // and 24 honey hours and a variance of 0.2, the first jump is (24 + 24) × 1.2 + 1 =
            // 58.6 hours and the second 24 × 1.2 + 1 = 29.8.
            host.Server.WorldImpl.CalendarImpl.Add((float)((config.EmptyToWaxHours + config.WaxToHoneyHours) * (1 + config.ProductionVariance) + 1));
            host.Tick(3100);
            host.Server.WorldImpl.CalendarImpl.Add((float)(config.WaxToHoneyHours * (1 + config.ProductionVariance) + 1));
            host.Tick(3100);
            // The check only asks that some apiary slot now holds the honey frame.
            Assert.Contains(ba.GetBlockEntity<BlockEntityApiary>(At.UpCopy()).Inventory, s => s.Itemstack?.Block == honey);
        }

        [Fact]
        public void P026BroodSwarmsIntoTheNearestEmptySkepOnceFlowersAbound()
        {
            using var host = Start();
            var world = host.Server.World;
            var ba = host.Server.WorldImpl.BlockAccessorImpl;
            var calendar = host.Server.WorldImpl.CalendarImpl;
            var box = Add(host, new BlockBroodBox(), "expandedbeekeeping:broodbox", "BlockEntityBroodBox");
            var flower = Add(host, new Block { BlockMaterial = EnumBlockMaterial.Plant, Attributes = JsonObject.FromJson("{ beeFeed: true }") }, "game:flower-lupine");
            // Local helper registering a skep of the given type facing east, with matching type
            // and side variants.
            BlockSkep Skep(string type)
            {
                var skep = Add(host, new BlockSkep(), "game:skep-" + type + "-east");
                skep.VariantStrict["type"] = type;
                skep.VariantStrict["side"] = "east";
                return skep;
            }
            var empty = Skep("empty");
            var populated = Skep("populated");
            ba.SetBlock(box.BlockId, At);
            // Two empty skeps: (2, 0, 2) is nearer the box, squared distance 8, than (5, 0, 5),
            // squared distance 50.
            ba.SetBlock(empty.BlockId, At.AddCopy(2, 0, 2));
            ba.SetBlock(empty.BlockId, At.AddCopy(5, 0, 5));
            // Three flowers in a row at x = -4 to -2, z = -2.
            for (int i = 0; i < 3; i++) ba.SetBlock(flower.BlockId, At.AddCopy(i - 4, 0, -2));
            var slot = Player(host).InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(Frame(host, "brood"));
            Assert.True(box.OnBlockInteractStart(world, Player(host), new BlockSelection { Position = At }));

            // Four flower-scan rounds make a sweep; three flowers leave no surplus to swarm on.
            host.Tick(290000);
            // After the scan ticks, 150 hours pass and more ticks run; with three flowers the near
            // skep must still be empty.
            calendar.Add(150);
            host.Tick(145000);
            Assert.Equal(empty.BlockId, ba.GetBlockId(At.AddCopy(2, 0, 2)));

            // Five more flowers at x = -1 to 3 make eight in the row.
            for (int i = 3; i < 8; i++) ba.SetBlock(flower.BlockId, At.AddCopy(i - 4, 0, -2));
            host.Tick(290000);
            // Right after the new scan the skep is still empty, so the swarm also waits for
            // calendar time to pass.
            Assert.Equal(empty.BlockId, ba.GetBlockId(At.AddCopy(2, 0, 2)));
            calendar.Add(150);
            host.Tick(145000);
            // After the 150-hour jump the nearer skep becomes populated and the farther one stays
            // empty, so the single swarm goes to the nearest skep.
            Assert.Equal(populated.BlockId, ba.GetBlockId(At.AddCopy(2, 0, 2)));
            Assert.Equal(empty.BlockId, ba.GetBlockId(At.AddCopy(5, 0, 5)));
        }
    }
}
