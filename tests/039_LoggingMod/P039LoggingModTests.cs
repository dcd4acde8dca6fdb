/*
 * Tests the logging mod across its whole chain. An axe felling a grown tree becomes one trunk
 * block. Trunks are debranched, split, sheared, stored and worn. Ground sticks become frames that
 * rope, bowls, logs, rods, cattails and nails upgrade. Workstations give yields from
 * LoggingConfig, and a resin rack drains a trunk over a firepit. AddGameContent registers the
 * vanilla-style blocks and items and the mod's block types before the world finalises its assets.
 * Start wires that in as the host's setup callback, and facts that need more content pass their
 * own callback that calls it first. Drops are read from the loaded item entities, so counts and
 * Skip offsets depend on what earlier steps dropped. LoggingConfig.Current is a static shared by
 * every fact.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using LoggingMod;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P039
{
    public class P039LoggingModTests
    {
        /// <summary>
        /// Base of every planted tree and the anchor for all placements. It lies at y 120 near the
        /// world's centre coordinates.
        /// </summary>
        static readonly BlockPos Stump = new BlockPos(512003, 120, 512003);

        /// <summary>The game's blocks and items and the part's block types (of its classes), there before the assets are finalized as loaded blocktypes are.</summary>
        public static void AddGameContent(ServerCoreAPI api)
        {
            var world = api.WorldImpl;
            // Only the grown log carries the tree felling group code and spread index. The placed
            // log that drops from splitting has no attributes.
            world.AddBlock(new Block { Code = new AssetLocation("game:log-grown-pine-ud"), Attributes = new JsonObject(JObject.Parse("{treeFellingGroupCode:'pine', treeFellingGroupSpreadIndex:2}")) });
            world.AddBlock(new Block { Code = new AssetLocation("game:log-placed-pine-ud") });
            // 2 sizes × 2 branch states × 2 sides gives eight trunk blocks. Felling and placement
            // pick among exactly these codes.
            foreach (var size in new[] { "xs", "sm" })
                foreach (var branches in new[] { "yes", "no" })
                    foreach (var side in new[] { "north", "west" })
                    {
                        // The clothescategory backpack attribute is what gives trunks the Backpack
                        // storage flag checked later.
                        var trunk = new BlockTreeTrunk { Attributes = new JsonObject(JObject.Parse("{clothescategory:'backpack'}")) };
                        trunk.Code = new AssetLocation($"loggingmod:treetrunk-pine-{size}-{branches}-{side}");
                        trunk.EntityClass = "TreeTrunk";
                        // Each VariantStrict entry matches the matching part of the code, so code
                        // lookups built from variants find these blocks.
                        trunk.VariantStrict["wood"] = "pine"; trunk.VariantStrict["size"] = size; trunk.VariantStrict["branches"] = branches; trunk.VariantStrict["side"] = side;
                        world.AddBlock(trunk);
                    }
            world.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            // The stick storage frame has a null entity class; only the finished stick storage
            // gets a block entity.
            foreach (var (code, cls, be) in new[] { ("stickstorageframe", typeof(BlockStickStorageFrame), null), ("stickstorage", typeof(BlockStickStorage), "StickStorage") })
            {
                var b = (Block)Activator.CreateInstance(cls);
                b.Code = new AssetLocation("loggingmod", code);
                b.EntityClass = be;
                world.AddBlock(b);
            }
            foreach (var (code, cls, be) in new[] { ("sawhorse-north", typeof(BlockSawhorse), "Workstation"), ("resinrack-north", typeof(BlockResinRack), "ResinRack") })
            {
                var b = (Block)Activator.CreateInstance(cls);
                b.Code = new AssetLocation("loggingmod", code);
                b.EntityClass = be;
                world.AddBlock(b);
            }
            // The rack frame is a nailing target. Its finished form is the trunkstorage block
            // added next.
            var rackFrame = new BlockStorageRackFrame { Code = new AssetLocation("loggingmod:storagerackframe-pine-north") };
            rackFrame.VariantStrict["wood"] = "pine"; rackFrame.VariantStrict["side"] = "north";
            world.AddBlock(rackFrame);
            world.AddBlock(new BlockTrunkStorage { Code = new AssetLocation("loggingmod:trunkstorage-pine-empty-north"), EntityClass = "TrunkStorage" });
            world.AddItem(new Item { Code = new AssetLocation("game:metalnailsandstrips-iron") });
            world.AddItem(new Item { Code = new AssetLocation("game:hammer-iron"), Tool = EnumTool.Hammer });
            var splitting = new BlockSplittingLogUpgrade { Code = new AssetLocation("loggingmod:splittinglog-pine"), EntityClass = "Workstation" };
            var debarked = new BlockDebarkdSplittingLog { Code = new AssetLocation("loggingmod:debarkedsplittinglog-pine") };
            var bound = new BlockBoundSplittingLog { Code = new AssetLocation("loggingmod:boundsplittinglog-pine") };
            foreach (var b in new Block[] { splitting, debarked, bound }) { b.VariantStrict["wood"] = "pine"; world.AddBlock(b); }
            world.AddItem(new Item { Code = new AssetLocation("game:chisel-copper"), Tool = EnumTool.Chisel, Durability = 100 });
            world.AddItem(new Item { Code = new AssetLocation("game:hoop-iron") });
            world.AddBlock(new Block { Code = new AssetLocation("game:firepit-lit"), EntityClass = "Firepit" });
            // Firepit is registered for RackOverFire, which reads and sets its furnace
            // temperature.
            api.RegisterBlockEntityClass("Firepit", typeof(BlockEntityFirepit));
            world.AddItem(new Item { Code = new AssetLocation("game:plank-pine") });
            world.AddItem(new Item { Code = new AssetLocation("game:saw-flint"), Tool = EnumTool.Saw, Durability = 100 });
            world.AddItem(new ItemAxe { Code = new AssetLocation("game:axe-felling-flint"), Tool = EnumTool.Axe, Durability = 100 });
            world.AddItem(new Item { Code = new AssetLocation("game:knife-flint"), Tool = EnumTool.Knife, Durability = 100 });
            world.AddItem(new Item { Code = new AssetLocation("game:stick") });
            world.AddItem(new Item { Code = new AssetLocation("game:cattailtops") });
            api.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
        }

        /// <summary>
        /// Start uses only the base content. Facts needing more blocks call TestHost.Start directly
        /// and still call AddGameContent first.
        /// </summary>
        public static GameHost Start() => TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h => AddGameContent(h.Server));

        /// <summary>
        /// Matches on the full domain:path string. First throws when no collectible has that code.
        /// </summary>
        static T Get<T>(GameHost host, string code) where T : CollectibleObject
            => (T)host.Server.World.Collectibles.First(c => c.Code.ToString() == code);

        /// <summary>
        /// Every item entity still loaded, in the dictionary's order. Facts compare lengths or Skip
        /// earlier drops to find new ones.
        /// </summary>
        static ItemStack[] Dropped(GameHost host) => host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Select(e => e.Itemstack).ToArray();

        /// <summary>The trunk and frame blocks refuse a restart for 300 ms after a finished hold; a test starts clear of that.</summary>
        static void ClearRestartLockouts(GameHost host)
        {
            // Writing 0 puts the lockout deadline in the past. The ?. skips the write if the
            // static field is not there.
            typeof(BlockTreeTrunk).GetField("_suppressStartUntilMs", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, 0L);
        }

        /// <summary>
        /// Stacks logs straight up from Stump, one per block, for the given height.
        /// </summary>
        public static void PlantPine(GameHost host, int logs)
        {
            var log = Get<Block>(host, "game:log-grown-pine-ud");
            for (int y = 0; y < logs; y++) host.Server.World.BlockAccessor.SetBlock(log.BlockId, Stump.UpCopy(y));
        }

        /// <summary>
        /// Puts a felling axe in the active slot, then raises the server's break-block event at
        /// Stump, as a player breaking the stump would.
        /// </summary>
        public static void Fell(GameHost host, IServerPlayer player)
        {
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:axe-felling-flint"));
            float mul = 1;
            // mul is the mining multiplier handlers may change. It is discarded here.
            host.Server.EventImpl.TriggerBreakBlock(player, new BlockSelection { Position = Stump }, ref mul);
        }

        [Fact]
        public void FellingATreeWithAnAxeDropsOneTrunkAndNoLogs()
        {
            using var host = Start();
            var player = host.Join("P039");
            PlantPine(host, 5);

            Fell(host, player);
            // Five logs give exactly one dropped trunk of size sm facing north.
            var trunk = Assert.Single(Dropped(host));
            Assert.Equal("loggingmod:treetrunk-pine-sm-no-north", trunk.Collectible.Code.ToString());
            // The resin cap scales with the log count: MlPerLog × 5.
            Assert.Equal(LoggingConfig.Current.MlPerLog * 5, trunk.Attributes.GetFloat("resinMaxMl"));
            // An inventory with no owner position, used only to read back what the trunk stack's
            // attributes hold.
            var inv = new TreeTrunkInventory(host.Server, null);
            inv.FromTreeAttributes(trunk.Attributes);
            Assert.Equal(5, inv.LogCount);

            // The felled logs break without drops (once); a log that was not felled drops itself.
            for (int y = 0; y < 5; y++) host.Server.World.BlockAccessor.BreakBlock(Stump.UpCopy(y), player);
            // The felled logs drop nothing when broken, so the trunk is still the only drop.
            Assert.Single(Dropped(host));
            // A log set again at a felled height counts as unfelled, so breaking it drops the log.
            host.Server.World.BlockAccessor.SetBlock(Get<Block>(host, "game:log-grown-pine-ud").BlockId, Stump.UpCopy(1));
            host.Server.World.BlockAccessor.BreakBlock(Stump.UpCopy(1), player);
            // Two drops: the trunk and this one log.
            Assert.Equal(2, Dropped(host).Length);
        }

        [Fact]
        public void FellingAMixedTreeKeepsItsResinLogsAndCountsItsBranchyLeaves()
        {
            // Adds a resin log and branchy leaves in the pine felling groups, on top of the base
            // content.
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:log-resin-pine-ud"), Attributes = new JsonObject(JObject.Parse("{treeFellingGroupCode:'pine', treeFellingGroupSpreadIndex:2}")) });
                h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:leavesbranchy-grown-pine"), BlockMaterial = EnumBlockMaterial.Leaves, Attributes = new JsonObject(JObject.Parse("{treeFellingGroupCode:'3pine'}")) });
            });
            var player = host.Join("P039");
            PlantPine(host, 3);
            var ba = host.Server.World.BlockAccessor;
            // Logs at heights 3 and 4 are resin logs, above three grown ones.
            ba.SetBlock(Get<Block>(host, "game:log-resin-pine-ud").BlockId, Stump.UpCopy(3));
            ba.SetBlock(Get<Block>(host, "game:log-resin-pine-ud").BlockId, Stump.UpCopy(4));
            // Two branchy leaves: one above the top log, one east of the log at height 4.
            ba.SetBlock(Get<Block>(host, "game:leavesbranchy-grown-pine").BlockId, Stump.UpCopy(5));
            ba.SetBlock(Get<Block>(host, "game:leavesbranchy-grown-pine").BlockId, Stump.UpCopy(4).EastCopy());

            Fell(host, player);
            var trunk = Assert.Single(Dropped(host));
            Assert.Equal("loggingmod:treetrunk-pine-sm-yes-north", trunk.Collectible.Code.ToString());
            // Both resin logs are counted in the trunk.
            Assert.Equal(2, trunk.Attributes.GetInt("resinLogCount"));
            // Each branchy leaf adds one branch, so the trunk reads 2 and uses the yes variant.
            Assert.Equal(2, trunk.Attributes.GetInt("branchCount"));

            // Spread over many trunks, the rounded shares of the branches add up to the tree's own.
            LoggingConfig.Current.MaxLogsPerTrunk = 2;
            // With at most 2 logs a trunk, 7 logs split into 4 trunks. The log placed at height 5
            // replaces the old top leaf.
            PlantPine(host, 7);
            ba.SetBlock(Get<Block>(host, "game:leavesbranchy-grown-pine").BlockId, Stump.UpCopy(7));
            Fell(host, player);
            // The first trunk from the earlier felling is still lying there, so it is skipped.
            var trunks = Dropped(host).Skip(1).ToArray();
            Assert.Equal(4, trunks.Length);
            // The two leaves are the one set at height 7 and the east leaf left from before. Their
            // rounded shares over the four trunks add back up to 2.
            Assert.Equal(2, trunks.Sum(t => t.Attributes.GetInt("branchCount")));
        }

        [Fact]
        public void WithPlayerModelLibTheWornGearPassSkipsBlockStacks()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                // Loads the PlayerModelLib assembly as a second mod from its folder under the
                // repository root, so the logging mod's patch for it applies.
                h.AddMod(typeof(PlayerModelLib.WearablesTesselatorBehavior).Assembly, System.IO.Path.Combine(TestHost.RepoRoot, "stubs", "PlayerModelLib"));
                AddGameContent(h.Server);
            });
            // Harmony patches are process-wide. The finally unpatches this id, so other facts run
            // without it.
            try
            {
                var player = host.Join("P039");
                // Runs the gear pass directly on the player's entity, with a two-slot worn
                // inventory.
                var gear = new PlayerModelLib.WearablesTesselatorBehavior(player.Entity);
                var worn = new InventoryGeneric(2, "p039-worn", null);
                worn[0].Itemstack = new ItemStack(Get<Block>(host, "loggingmod:treetrunk-pine-sm-no-north"));
                worn[1].Itemstack = new ItemStack(Get<Item>(host, "game:stick"));
                Shape shape = null;
                string[] willDelete = null;
                // Shape and the delete list are passed by ref. They start null and nothing here
                // reads them back.
                gear.TesselateWearables(worn, ref shape, ref willDelete);
                // The trunk's block stack is skipped and only the stick is tesselated.
                Assert.Equal("stick", Assert.Single(gear.TesselatedGear).Collectible.Code.Path);
            }
            finally { new Harmony("p039-unpatch").UnpatchAll("loggingmod.playermodellib.processslot-blockstack-fix"); }
        }

        [Fact]
        public void StandardFrameNailedWithExactlyTheNailsNeededBecomesAStandardSawhorse()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                var world = h.Server.WorldImpl;
                var frame = new BlockStandardSawhorseFrame { Code = new AssetLocation("loggingmod:standardsawhorseframe-pine-north") };
                var sawhorse = new BlockSawhorseStandard { Code = new AssetLocation("loggingmod:sawhorsestandard-pine-copper-north"), EntityClass = "Workstation" };
                foreach (var b in new Block[] { frame, sawhorse }) { b.VariantStrict["wood"] = "pine"; b.VariantStrict["side"] = "north"; world.AddBlock(b); }
                world.AddItem(new Item { Code = new AssetLocation("game:metalnailsandstrips-copper") });
            });
            var player = host.Join("P039");
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            var frame = Get<Block>(host, "loggingmod:standardsawhorseframe-pine-north");
            world.BlockAccessor.SetBlock(frame.BlockId, at);
            var sel = new BlockSelection { Position = at };
            // The bind interaction is a private static shared by every frame of this type. Its
            // restart deadline is reset through reflection on the instance.
            var bind = typeof(BlockStandardSawhorseFrame).GetField("NailBind", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            bind.GetType().GetField("_suppressStartUntilMs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bind, 0L);
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(Get<Item>(host, "game:hammer-iron"));
            // 20 copper nails in hand, with the hammer in the left hand.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:metalnailsandstrips-copper"), 20);

            Assert.True(frame.OnBlockInteractStart(world, player, sel));
            // Stopping after 3 s completes the hold and converts the frame.
            frame.OnBlockInteractStop(3f, world, player, sel);
            // An empty slot shows exactly the 20 nails were needed.
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
            Assert.Equal("loggingmod:sawhorsestandard-pine-copper-north", world.BlockAccessor.GetBlock(at).Code.ToString());
        }

        [Fact]
        public void KnifeOnEighteenGroundSticksBuildsASawhorseFrameThatRopeOrAFiredBowlFinishes()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                var w = h.Server.WorldImpl;
                foreach (var (code, cls) in new[] { ("sawhorseframe-north", typeof(BlockSawhorseFrame)), ("heatingrackframe-fire-north", typeof(BlockHeatingRackFrame)) })
                {
                    var b = (Block)Activator.CreateInstance(cls);
                    b.Code = new AssetLocation("loggingmod", code);
                    b.VariantStrict["side"] = "north";
                    w.AddBlock(b);
                }
                w.AddItem(new Item { Code = new AssetLocation("game:rope") });
                w.AddBlock(new Block { Code = new AssetLocation("game:bowl-fire-fired") });
            });
            var player = host.Join("P039");
            var world = host.Server.World;
            // Looking south, the player builds frames that face north, back at them.
            player.Entity.Pos.Yaw = 3 * GameMath.PIHALF;
            // Sets a ground storage pile of 18 sticks at Stump+3 up and 3·n south, then uses a
            // knife on it through the server's can-use-block event.
            BlockPos Frame(int n)
            {
                // Frames are 3 blocks apart on z, so a frame's extra cells do not touch the next
                // one.
                var at = Stump.UpCopy(3).AddCopy(0, 0, 3 * n);
                world.BlockAccessor.SetBlock(Get<Block>(host, "game:groundstorage").BlockId, at);
                ((BlockEntityGroundStorage)world.BlockAccessor.GetBlockEntity(at)).Inventory[0].Itemstack = new ItemStack(Get<Item>(host, "game:stick"), 18);
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:knife-flint"));
                // TriggerCanUseBlock returns true, and the pile's cell must then hold the sawhorse
                // frame.
                Assert.True(host.Server.EventImpl.TriggerCanUseBlock(player, new BlockSelection { Position = at }));
                Assert.Equal("loggingmod:sawhorseframe-north", world.BlockAccessor.GetBlock(at).Code.ToString());
                return at;
            }

            // A block in front of the pile, to the north, leaves no room for the frame: the sticks stay.
            var log = Get<Block>(host, "game:log-placed-pine-ud");
            // This pile lies 3 blocks north of the first frame's spot.
            var pile = Stump.UpCopy(3).AddCopy(0, 0, -3);
            world.BlockAccessor.SetBlock(Get<Block>(host, "game:groundstorage").BlockId, pile);
            ((BlockEntityGroundStorage)world.BlockAccessor.GetBlockEntity(pile)).Inventory[0].Itemstack = new ItemStack(Get<Item>(host, "game:stick"), 18);
            world.BlockAccessor.SetBlock(log.BlockId, pile.NorthCopy());
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:knife-flint"));
            // The use event still returns true, but the blocked cell in front leaves the pile as
            // it was.
            Assert.True(host.Server.EventImpl.TriggerCanUseBlock(player, new BlockSelection { Position = pile }));
            // All 18 sticks remain.
            Assert.Equal(18, ((BlockEntityGroundStorage)world.BlockAccessor.GetBlockEntity(pile)).Inventory[0].StackSize);

            var a = Frame(0);
            var sel = new BlockSelection { Position = a };
            // Binding clears the frame's cells alone, so a block behind it stays.
            world.BlockAccessor.SetBlock(log.BlockId, a.SouthCopy());
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:rope"), 5);
            // Rope binding with 5 rope. Start is called on the block at the frame's cell.
            Assert.True(world.BlockAccessor.GetBlock(a).OnBlockInteractStart(world, player, sel));
            world.BlockAccessor.GetBlock(a).OnBlockInteractStop(3f, world, player, sel);
            Assert.Equal("loggingmod:sawhorse-north", world.BlockAccessor.GetBlock(a).Code.ToString());
            // 5 − 1 = 4 rope used.
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            // The log to the south is untouched.
            Assert.Same(log, world.BlockAccessor.GetBlock(a.SouthCopy()));

            var b = Frame(1);
            // A fired bowl instead of rope turns the second frame into a heating rack frame. The
            // bowl is used up.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Block>(host, "game:bowl-fire-fired"));
            Assert.True(world.BlockAccessor.GetBlock(b).OnBlockInteractStart(world, player, new BlockSelection { Position = b }));
            Assert.Equal("loggingmod:heatingrackframe-fire-north", world.BlockAccessor.GetBlock(b).Code.ToString());
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
        }

        [Fact]
        public void FellingWithoutAnAxeOrOfATooSmallTreeIsLeftToTheGame()
        {
            using var host = Start();
            var player = host.Join("P039");
            PlantPine(host, 2);
            float mul = 1;
            // A knife is not an axe, so the break event does not fell the tree.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:knife-flint"));
            host.Server.EventImpl.TriggerBreakBlock(player, new BlockSelection { Position = Stump }, ref mul);
            // No drops at all: the mod does not act and the knife break gives nothing here.
            Assert.Empty(Dropped(host));

            // Two logs fall below a minimum of 3, so the axe felling is left to the game. The
            // finally restores the value this fact group relies on.
            LoggingConfig.Current.MinLogsForTrunk = 3;
            try { Fell(host, player); }
            finally { LoggingConfig.Current.MinLogsForTrunk = 1; }
            Assert.Empty(Dropped(host));
        }

        [Fact]
        public void PlacedTrunkIsDebranchedWithAKnifeThenSplitWithAnAxe()
        {
            using var host = Start();
            ClearRestartLockouts(host);
            var player = host.Join("P039");
            var world = host.Server.World;
            var stack = new ItemStack(Get<Block>(host, "loggingmod:treetrunk-pine-xs-yes-north"));
            var inv = new TreeTrunkInventory(host.Server, null);
            // The trunk stack is given 2 pine logs through the same inventory type felling uses.
            inv.TrySetLogs("pine", 2);
            inv.ToTreeAttributes(stack.Attributes);
            // 3 branches, so debranching should give 3 sticks.
            stack.Attributes.SetInt("branchCount", 3);
            string failure = null;

            var at = Stump.UpCopy(3);
            // TryPlaceBlock on the up face. The failure code is filled only when placement fails.
            Assert.True(stack.Block.TryPlaceBlock(world, player, stack, new BlockSelection { Position = at, Face = BlockFacing.UP }, ref failure));
            var placed = world.BlockAccessor.GetBlock(at);
            // Stored as the north variant, placed as west. Placement picks the side and keeps size
            // and branches.
            Assert.Equal("treetrunk-pine-xs-yes-west", placed.Code.Path);

            var sel = new BlockSelection { Position = at };
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:axe-felling-flint"));
            // An axe on a branchy trunk is taken (true) but drops nothing: the branches must come
            // off first.
            Assert.True(placed.OnBlockInteractStart(world, player, sel));
            Assert.Empty(Dropped(host));

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:knife-flint"));
            Assert.True(placed.OnBlockInteractStart(world, player, sel));
            // At 2 s the step returns false, which ends the hold.
            Assert.False(placed.OnBlockInteractStep(2f, world, player, sel));
            placed.OnBlockInteractStop(2f, world, player, sel);
            // Stopping after the hold switches to the no-branch variant.
            Assert.Equal("treetrunk-pine-xs-no-west", world.BlockAccessor.GetBlock(at).Code.Path);
            // One stick per branch: 3.
            Assert.Equal(3, Dropped(host).Single(s => s.Collectible.Code.Path == "stick").StackSize);

            // The knife hold just finished, so the restart lockout is cleared before the axe use.
            ClearRestartLockouts(host);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:axe-felling-flint"));
            Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            // The split trunk leaves the cell empty, id 0, and drops a placed log besides the
            // sticks.
            Assert.Equal(0, world.BlockAccessor.GetBlock(at).BlockId);
            Assert.Equal("log-placed-pine-ud", Dropped(host).Single(s => s.Collectible.Code.Path != "stick").Collectible.Code.Path);
        }

        [Fact]
        public void ShearsTurnTwelveBranchesOfAPlacedTrunkIntoASapling()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                h.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:shears-iron"), Tool = EnumTool.Shears, Durability = 100 });
                h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:sapling-pine-free") });
            });
            ClearRestartLockouts(host);
            var player = host.Join("P039");
            var world = host.Server.World;
            var stack = new ItemStack(Get<Block>(host, "loggingmod:treetrunk-pine-xs-yes-north"));
            var inv = new TreeTrunkInventory(host.Server, null);
            inv.TrySetLogs("pine", 2);
            inv.ToTreeAttributes(stack.Attributes);
            // 13 branches: one sapling takes 12 and leaves 1.
            stack.Attributes.SetInt("branchCount", 13);
            string failure = null;
            var at = Stump.UpCopy(3);
            Assert.True(stack.Block.TryPlaceBlock(world, player, stack, new BlockSelection { Position = at, Face = BlockFacing.UP }, ref failure));
            var sel = new BlockSelection { Position = at };
            var placed = world.BlockAccessor.GetBlock(at);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:shears-iron"));
            // Shears start the hold; stopping at 2 s completes it.
            Assert.True(placed.OnBlockInteractStart(world, player, sel));
            placed.OnBlockInteractStop(2f, world, player, sel);
            Assert.Equal("sapling-pine-free", Assert.Single(Dropped(host)).Collectible.Code.Path);
            // 13 − 12 = 1 branch left.
            Assert.Equal(1, ((BETreeTrunk)world.BlockAccessor.GetBlockEntity(at)).BranchCount);

            ClearRestartLockouts(host);
            // One branch is short of a sapling, so the shears are refused.
            Assert.False(placed.OnBlockInteractStart(world, player, sel));

            // Exactly twelve branches are used up whole, and the trunk then shows none.
            var at12 = Stump.UpCopy(6);
            // Reuses the same stack with 12 branches, placed 3 blocks higher.
            stack.Attributes.SetInt("branchCount", 12);
            Assert.True(stack.Block.TryPlaceBlock(world, player, stack, new BlockSelection { Position = at12, Face = BlockFacing.UP }, ref failure));
            var sel12 = new BlockSelection { Position = at12 };
            Assert.True(world.BlockAccessor.GetBlock(at12).OnBlockInteractStart(world, player, sel12));
            world.BlockAccessor.GetBlock(at12).OnBlockInteractStop(2f, world, player, sel12);
            // 12 − 12 = 0, and the trunk switches to its no-branch variant.
            Assert.Equal(0, ((BETreeTrunk)world.BlockAccessor.GetBlockEntity(at12)).BranchCount);
            Assert.Equal("treetrunk-pine-xs-no-west", world.BlockAccessor.GetBlock(at12).Code.Path);
        }

        [Fact]
        public void BackpackOnlyTrunkFitsTheBackSlotThroughThePatch()
        {
            using var host = Start();
            var trunk = Get<Block>(host, "loggingmod:treetrunk-pine-sm-no-north");
            // The backpack clothescategory attribute comes out as the Backpack storage flag.
            Assert.Equal(EnumItemStorageFlags.Backpack, trunk.StorageFlags);
            // Some Harmony patch must be attached to ItemSlotWearable.CanHold.
            Assert.NotNull(Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemSlotWearable), nameof(ItemSlotWearable.CanHold))));

            var inv = new InventoryGeneric(1, "p039-back", null);
            // A worn slot accepting only the backpack category.
            var backSlot = new ItemSlotWearable(inv, new[] { "backpack" });
            var source = new DummyInventory(null);
            source[0].Itemstack = new ItemStack(trunk);
            // The trunk is accepted; a stick in the same source slot is refused.
            Assert.True(backSlot.CanHold(source[0]));
            source[0].Itemstack = new ItemStack(Get<Item>(host, "game:stick"));
            Assert.False(backSlot.CanHold(source[0]));
        }

        [Fact]
        public void KnifeOnSixGroundSticksBuildsAFrameThatCattailsTurnIntoStickStorage()
        {
            using var host = Start();
            var player = host.Join("P039");
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            world.BlockAccessor.SetBlock(Get<Block>(host, "game:groundstorage").BlockId, at);
            var pile = (BlockEntityGroundStorage)world.BlockAccessor.GetBlockEntity(at);
            pile.Inventory[0].Itemstack = new ItemStack(Get<Item>(host, "game:stick"), 6);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:knife-flint"));

            // A knife on exactly 6 ground sticks turns the pile into a stick storage frame.
            Assert.True(host.Server.EventImpl.TriggerCanUseBlock(player, new BlockSelection { Position = at }));
            var frame = world.BlockAccessor.GetBlock(at);
            Assert.Equal("loggingmod:stickstorageframe", frame.Code.ToString());

            var sel = new BlockSelection { Position = at };
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:cattailtops"), 3);
            // 3 cattail tops are too few and are refused.
            Assert.False(frame.OnBlockInteractStart(world, player, sel));
            player.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize = 5;
            // With 5 the hold starts. The step at 3 s returns false and ends it.
            Assert.True(frame.OnBlockInteractStart(world, player, sel));
            Assert.False(frame.OnBlockInteractStep(3f, world, player, sel));
            frame.OnBlockInteractStop(3f, world, player, sel);
            Assert.Equal("loggingmod:stickstorage", world.BlockAccessor.GetBlock(at).Code.ToString());
            // 5 − 1 = 4 cattail tops used.
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);

            var storage = world.BlockAccessor.GetBlock(at);
            var be = (BEStickStorage)world.BlockAccessor.GetBlockEntity(at);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:stick"), 10);
            // A plain use while holding 10 sticks.
            Assert.True(storage.OnBlockInteractStart(world, player, sel));
            player.Entity.Controls.ShiftKey = true;
            Assert.True(storage.OnBlockInteractStart(world, player, sel));
            // After the shift-use the storage reads 10 sticks.
            Assert.Equal(10, be.StickCount);
            player.Entity.Controls.ShiftKey = false;
            Assert.True(storage.OnBlockInteractStart(world, player, sel));
            // A plain use afterwards lowers the count to 9.
            Assert.Equal(9, be.StickCount);
        }

        [Fact]
        public void SawhorseTakesPlacedLogsAndSawsThemIntoPlanks()
        {
            using var host = Start();
            var player = host.Join("P039");
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            var sawhorse = Get<Block>(host, "loggingmod:sawhorse-north");
            world.BlockAccessor.SetBlock(sawhorse.BlockId, at);
            var sel = new BlockSelection { Position = at };
            var be = (BEWorkstation)world.BlockAccessor.GetBlockEntity(at);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Block>(host, "game:log-placed-pine-ud"), 3);
            // All 3 logs are taken at once, leaving the hand empty.
            Assert.True(sawhorse.OnBlockInteractStart(world, player, sel));
            Assert.Equal(3, be.Inventory.LogCount);
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:saw-flint"));
            Assert.True(sawhorse.OnBlockInteractStart(world, player, sel));
            // Stopping at 0.5 s is too short to saw, so no log is used.
            sawhorse.OnBlockInteractStop(0.5f, world, player, sel);
            Assert.Equal(3, be.Inventory.LogCount);
            // Stopping at 1 s saws one log, 3 → 2, and drops PrimitiveSawhorsePlankYield planks.
            sawhorse.OnBlockInteractStop(1f, world, player, sel);
            Assert.Equal(2, be.Inventory.LogCount);
            Assert.Equal(LoggingConfig.Current.PrimitiveSawhorsePlankYield, Dropped(host).Single().StackSize);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // An empty hand takes the remaining 2 logs back as one stack.
            Assert.True(sawhorse.OnBlockInteractStart(world, player, sel));
            Assert.True(be.Inventory.Empty);
            Assert.Equal("log-placed-pine-ud", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
            Assert.Equal(2, player.InventoryManager.ActiveHotbarSlot.StackSize);
        }

        [Fact]
        public void AdvancedSawhorseAndSplittingLogGiveTheirConfiguredYields()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                var w = h.Server.WorldImpl;
                w.AddBlock(new BlockSawhorseAdvanced { Code = new AssetLocation("loggingmod:sawhorseadvanced-north"), EntityClass = "Workstation" });
                w.AddBlock(new Block { Code = new AssetLocation("game:debarkedlog-pine-ud") });
                w.AddItem(new Item { Code = new AssetLocation("game:firewood") });
                w.AddBlock(new Block { Code = new AssetLocation("game:supportbeam-pine") });
            });
            var player = host.Join("P039");
            var world = host.Server.World;
            var cfg = LoggingConfig.Current;
            // Sets the hammer in the left hand or clears it, puts the tool in hand, and runs start
            // then stop at 1 s. It returns the single new drop; Single throws if there is not
            // exactly one.
            ItemStack Work(BlockPos at, string tool, bool hammer)
            {
                var sel = new BlockSelection { Position = at };
                var station = world.BlockAccessor.GetBlock(at);
                player.Entity.LeftHandItemSlot.Itemstack = hammer ? new ItemStack(Get<Item>(host, "game:hammer-iron")) : null;
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, tool));
                int before = Dropped(host).Length;
                Assert.True(station.OnBlockInteractStart(world, player, sel));
                station.OnBlockInteractStop(1f, world, player, sel);
                return Dropped(host).Skip(before).Single();
            }

            var advanced = Stump.UpCopy(3);
            world.BlockAccessor.SetBlock(Get<Block>(host, "loggingmod:sawhorseadvanced-north").BlockId, advanced);
            var trunk = new ItemStack(Get<Block>(host, "loggingmod:treetrunk-pine-xs-no-north"));
            var logs = new TreeTrunkInventory(host.Server, null);
            // A trunk of 4 logs is loaded whole onto the advanced sawhorse.
            logs.TrySetLogs("pine", 4);
            logs.ToTreeAttributes(trunk.Attributes);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = trunk;
            Assert.True(world.BlockAccessor.GetBlock(advanced).OnBlockInteractStart(world, player, new BlockSelection { Position = advanced }));
            // Axe without hammer chops, giving AdvancedSawhorseLogYield placed logs.
            var chopped = Work(advanced, "game:axe-felling-flint", false);
            Assert.Equal(("log-placed-pine-ud", cfg.AdvancedSawhorseLogYield), (chopped.Collectible.Code.Path, chopped.StackSize));
            // Axe with hammer debarks, giving AdvancedSawhorseDebarkYield debarked logs.
            var debarked = Work(advanced, "game:axe-felling-flint", true);
            Assert.Equal(("debarkedlog-pine-ud", cfg.AdvancedSawhorseDebarkYield), (debarked.Collectible.Code.Path, debarked.StackSize));
            // Those two works use up all 4 logs of the trunk.
            Assert.True(((BEWorkstation)world.BlockAccessor.GetBlockEntity(advanced)).Inventory.Empty);

            var splitting = Stump.UpCopy(6);
            world.BlockAccessor.SetBlock(Get<Block>(host, "loggingmod:splittinglog-pine").BlockId, splitting);
            // 2 logs on the splitting log, one for each of the two works.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Block>(host, "game:log-placed-pine-ud"), 2);
            Assert.True(world.BlockAccessor.GetBlock(splitting).OnBlockInteractStart(world, player, new BlockSelection { Position = splitting }));
            // The axe gives firewood; the saw then gives support beams.
            Assert.Equal(cfg.PrimitiveSplittingLogFirewoodYield, Work(splitting, "game:axe-felling-flint", false).StackSize);
            var beams = Work(splitting, "game:saw-flint", false);
            Assert.Equal(("supportbeam-pine", cfg.PrimitiveSplittingLogBeamYield), (beams.Collectible.Code.Path, beams.StackSize));
        }

        [Fact]
        public void PlankAndAdvancedFramesUpgradeIntoTheirSawhorseAndRackFrames()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                var w = h.Server.WorldImpl;
                foreach (var (code, cls) in new[] { ("plankframe-pine-north", typeof(BlockPlankFrame)), ("standardsawhorseframe-pine-north", typeof(BlockStandardSawhorseFrame)),
                    ("advancedsawhorseframea-pine-north", typeof(BlockAdvancedSawhorseFrameA)), ("advancedsawhorseframeb-pine-north", typeof(BlockAdvancedSawhorseFrameB)), ("sawhorseadvanced-pine-north", typeof(BlockSawhorseAdvanced)) })
                {
                    var b = (Block)Activator.CreateInstance(cls);
                    b.Code = new AssetLocation("loggingmod", code);
                    b.VariantStrict["wood"] = "pine"; b.VariantStrict["side"] = "north";
                    w.AddBlock(b);
                }
                w.AddBlock(new Block { Code = new AssetLocation("game:debarkedlog-pine-ud") });
                w.AddItem(new Item { Code = new AssetLocation("game:rod-iron") });
            });
            var player = host.Join("P039");
            var world = host.Server.World;
            var hand = player.InventoryManager.ActiveHotbarSlot;
            BlockPos Place(string code, int n) { var at = Stump.UpCopy(3).AddCopy(3 * n, 0, 0); world.BlockAccessor.SetBlock(Get<Block>(host, code).BlockId, at); return at; }
            bool Use(BlockPos at) => world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, new BlockSelection { Position = at });

            var logsFrame = Place("loggingmod:plankframe-pine-north", 0);
            hand.Itemstack = new ItemStack(Get<Block>(host, "game:debarkedlog-pine-ud"), 1);
            // One debarked log is too few and is refused.
            Assert.False(Use(logsFrame));
            hand.Itemstack.StackSize = 3;
            // With 3 the plank frame becomes a standard sawhorse frame. 2 are used and 1 is left.
            Assert.True(Use(logsFrame));
            Assert.Equal("loggingmod:standardsawhorseframe-pine-north", world.BlockAccessor.GetBlock(logsFrame).Code.ToString());
            Assert.Equal(1, hand.StackSize);

            var rodsFrame = Place("loggingmod:plankframe-pine-north", 1);
            hand.Itemstack = new ItemStack(Get<Item>(host, "game:rod-iron"), 4);
            // A block in front of the frame leaves no room for the rack: it stays, and so do the rods.
            var inFront = rodsFrame.NorthCopy();
            world.BlockAccessor.SetBlock(Get<Block>(host, "game:log-placed-pine-ud").BlockId, inFront);
            // Blocked in front, the upgrade is refused. The block there and the 4 rods are both
            // kept.
            Assert.False(Use(rodsFrame));
            Assert.Equal("log-placed-pine-ud", world.BlockAccessor.GetBlock(inFront).Code.Path);
            Assert.Equal(4, hand.StackSize);
            world.BlockAccessor.SetBlock(0, inFront);
            // Once the cell is cleared, the same 4 rods give a storage rack frame and are used up.
            Assert.True(Use(rodsFrame));
            Assert.Equal("loggingmod:storagerackframe-pine-north", world.BlockAccessor.GetBlock(rodsFrame).Code.ToString());
            Assert.True(hand.Empty);

            var advanced = Place("loggingmod:advancedsawhorseframea-pine-north", 2);
            hand.Itemstack = new ItemStack(Get<Item>(host, "game:rod-iron"), 4);
            // 4 rods turn frame A into frame B.
            Assert.True(Use(advanced));
            var frameB = world.BlockAccessor.GetBlock(advanced);
            Assert.Equal("loggingmod:advancedsawhorseframeb-pine-north", frameB.Code.ToString());
            // Frame B has its own static nail interaction, whose restart lockout is cleared
            // separately.
            var bind = typeof(BlockAdvancedSawhorseFrameB).GetField("NailBind", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            bind.GetType().GetField("_suppressStartUntilMs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bind, 0L);
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(Get<Item>(host, "game:hammer-iron"));
            // 20 iron nails with the hammer, all used when the hold completes at 3 s.
            hand.Itemstack = new ItemStack(Get<Item>(host, "game:metalnailsandstrips-iron"), 20);
            var sel = new BlockSelection { Position = advanced };
            Assert.True(frameB.OnBlockInteractStart(world, player, sel));
            frameB.OnBlockInteractStop(3f, world, player, sel);
            Assert.Equal("loggingmod:sawhorseadvanced-pine-north", world.BlockAccessor.GetBlock(advanced).Code.ToString());
            Assert.True(hand.Empty);
        }

        [Fact]
        public void HeatingRackFrameBoundWithRopeBecomesAResinRackAboveIt()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                var frame = new BlockHeatingRackFrame { Code = new AssetLocation("loggingmod:heatingrackframe-fire-north") };
                frame.VariantStrict["color"] = "fire"; frame.VariantStrict["side"] = "north";
                h.Server.WorldImpl.AddBlock(frame);
                h.Server.WorldImpl.AddBlock(new BlockResinRack { Code = new AssetLocation("loggingmod:resinrack-fire-north"), EntityClass = "ResinRack" });
                h.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:rope") });
            });
            var player = host.Join("P039");
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            var frame = Get<Block>(host, "loggingmod:heatingrackframe-fire-north");
            world.BlockAccessor.SetBlock(frame.BlockId, at);
            var sel = new BlockSelection { Position = at };
            // The rope interaction is a private static whose lockout is cleared through
            // reflection.
            var bind = typeof(BlockHeatingRackFrame).GetField("RopeBind", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            bind.GetType().GetField("_suppressStartUntilMs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bind, 0L);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:rope"), 6);

            Assert.True(frame.OnBlockInteractStart(world, player, sel));
            frame.OnBlockInteractStop(3f, world, player, sel);
            // The frame's own cell is left empty, id 0, and the resin rack goes one block up.
            Assert.Equal(0, world.BlockAccessor.GetBlock(at).BlockId);
            Assert.Equal("loggingmod:resinrack-fire-north", world.BlockAccessor.GetBlock(at.UpCopy()).Code.ToString());
            Assert.IsType<BEResinRack>(world.BlockAccessor.GetBlockEntity(at.UpCopy()));
            // All 6 rope are used.
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
        }

        [Fact]
        public void StandardSawhorseAndAdvancedSplittingLogGiveTheirConfiguredYields()
        {
            using var host = TestHost.Start(typeof(LoggingMod.Core), "039_LoggingMod", h =>
            {
                AddGameContent(h.Server);
                var w = h.Server.WorldImpl;
                w.AddBlock(new BlockSawhorseStandard { Code = new AssetLocation("loggingmod:sawhorsestandard-pine-copper-north"), EntityClass = "Workstation" });
                w.AddBlock(new BlockAdvancedSplittingLog { Code = new AssetLocation("loggingmod:advancedsplittinglog-pine"), EntityClass = "Workstation" });
                w.AddBlock(new Block { Code = new AssetLocation("game:debarkedlog-pine-ud") });
                w.AddItem(new Item { Code = new AssetLocation("game:firewood") });
                w.AddBlock(new Block { Code = new AssetLocation("game:supportbeam-pine") });
            });
            var player = host.Join("P039");
            var world = host.Server.World;
            var cfg = LoggingConfig.Current;
            // Same as the other Work helper: returns the one new drop of a 1 s work with the given
            // tool and hammer.
            ItemStack Work(BlockPos at, string tool, bool hammer)
            {
                var sel = new BlockSelection { Position = at };
                var station = world.BlockAccessor.GetBlock(at);
                player.Entity.LeftHandItemSlot.Itemstack = hammer ? new ItemStack(Get<Item>(host, "game:hammer-iron")) : null;
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, tool));
                int before = Dropped(host).Length;
                Assert.True(station.OnBlockInteractStart(world, player, sel));
                station.OnBlockInteractStop(1f, world, player, sel);
                return Dropped(host).Skip(before).Single();
            }
            // Places the station and loads it with 3 placed logs from hand.
            void Load(BlockPos at, string block)
            {
                world.BlockAccessor.SetBlock(Get<Block>(host, block).BlockId, at);
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Block>(host, "game:log-placed-pine-ud"), 3);
                Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, new BlockSelection { Position = at }));
            }

            var standard = Stump.UpCopy(3);
            // Saw on the standard sawhorse gives StandardSawhorsePlankYield planks.
            Load(standard, "loggingmod:sawhorsestandard-pine-copper-north");
            Assert.Equal(cfg.StandardSawhorsePlankYield, Work(standard, "game:saw-flint", false).StackSize);
            // Axe with hammer gives StandardSawhorseDebarkYield debarked logs.
            var debarked = Work(standard, "game:axe-felling-flint", true);
            Assert.Equal(("debarkedlog-pine-ud", cfg.StandardSawhorseDebarkYield), (debarked.Collectible.Code.Path, debarked.StackSize));

            var splitting = Stump.UpCopy(6);
            // The advanced splitting log gets the same 3 logs. Axe and saw then give their
            // Advanced yields.
            Load(splitting, "loggingmod:advancedsplittinglog-pine");
            Assert.Equal(cfg.AdvancedSplittingLogFirewoodYield, Work(splitting, "game:axe-felling-flint", false).StackSize);
            Assert.Equal(cfg.AdvancedSplittingLogBeamYield, Work(splitting, "game:saw-flint", false).StackSize);
        }

        /// <summary>
        /// Lit firepit one below Stump+3 at the given furnace temperature, and a resin rack above
        /// it. A 5-log trunk with 1 resin log is loaded onto the rack.
        /// </summary>
        static BEResinRack RackOverFire(GameHost host, IServerPlayer player, float fireTemperature)
        {
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            // The firepit's block entity comes from the Firepit class registered in
            // AddGameContent. Its temperature is set directly.
            world.BlockAccessor.SetBlock(Get<Block>(host, "game:firepit-lit").BlockId, at.DownCopy());
            ((BlockEntityFirepit)world.BlockAccessor.GetBlockEntity(at.DownCopy())).furnaceTemperature = fireTemperature;
            var rack = Get<Block>(host, "loggingmod:resinrack-north");
            world.BlockAccessor.SetBlock(rack.BlockId, at);
            var trunk = new ItemStack(Get<Block>(host, "loggingmod:treetrunk-pine-sm-no-north"));
            var inv = new TreeTrunkInventory(host.Server, null);
            inv.TrySetLogs("pine", 5);
            inv.ToTreeAttributes(trunk.Attributes);
            // One resin log. This is what adds MlPerLeakyLog to the rack's total.
            trunk.Attributes.SetInt("resinLogCount", 1);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = trunk;
            // Using the rack with the trunk in hand loads it, and returns the rack's block entity.
            Assert.True(rack.OnBlockInteractStart(world, player, new BlockSelection { Position = at }));
            return (BEResinRack)world.BlockAccessor.GetBlockEntity(at);
        }

        [Fact]
        public void ResinRackDrainsAHeatedPineTrunkIntoWholeResinUnits()
        {
            using var host = Start();
            var player = host.Join("P039");
            // 300 degrees is enough for the rack to drain.
            var rack = RackOverFire(host, player, 300);
            Assert.True(rack.IsActivelyDraining);

            // A copy picked up and placed away from the fire reads the heat where it now stands.
            var world = host.Server.World;
            var rackBlock = Get<Block>(host, "loggingmod:resinrack-north");
            var away = Stump.UpCopy(8);
            // The picked rack is placed 8 above Stump, away from the fire, and reads its heat
            // there: no draining.
            Assert.True(rackBlock.DoPlaceBlock(world, player, new BlockSelection { Position = away, Face = BlockFacing.UP }, rackBlock.OnPickBlock(world, rack.Pos)));
            Assert.False(((BEResinRack)world.BlockAccessor.GetBlockEntity(away)).IsActivelyDraining);

            // 200 s is long enough for draining to finish.
            host.Tick(200_000);
            Assert.False(rack.IsActivelyDraining);
            // Two whole units are taken out.
            Assert.Equal(2, rack.TryExtractResin());
            // The banked amount is the trunk's total less 2000 ml, compared to one decimal place.
            // Each unit taken is therefore 1000 ml.
            Assert.Equal(5 * LoggingConfig.Current.MlPerLog + LoggingConfig.Current.MlPerLeakyLog - 2000, rack.BankedMl, 1);
        }

        [Fact]
        public void OverheatedResinRackCharsTheTrunkAndStopsDraining()
        {
            using var host = Start();
            var player = host.Join("P039");
            var rack = RackOverFire(host, player, 600);
            // At 600 degrees the trunk is not yet charred after 60 s.
            host.Tick(60_000);
            Assert.False(rack.IsCharred);
            // It is charred by 80 s.
            host.Tick(20_000);
            Assert.True(rack.IsCharred);
            // Charring empties the bank to 0.
            Assert.Equal(0f, rack.BankedMl);
        }

        [Fact]
        public void NailedStorageRackFrameBecomesATrunkRackThatStoresTrunks()
        {
            using var host = Start();
            var player = host.Join("P039");
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            var frame = Get<Block>(host, "loggingmod:storagerackframe-pine-north");
            world.BlockAccessor.SetBlock(frame.BlockId, at);
            var sel = new BlockSelection { Position = at };
            // The frame's shared nail interaction refuses a restart for 300 ms after a finished hold; start clear of it.
            var bind = typeof(BlockStorageRackFrame).GetField("NailBind", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            bind.GetType().GetField("_suppressStartUntilMs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bind, 0L);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:metalnailsandstrips-iron"), 12);
            // Nails without a hammer in the left hand are refused.
            Assert.False(frame.OnBlockInteractStart(world, player, sel));
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(Get<Item>(host, "game:hammer-iron"));
            player.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize = 9;
            // With a hammer, 9 nails are still too few.
            Assert.False(frame.OnBlockInteractStart(world, player, sel));
            player.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize = 12;
            // With 12 the hold starts. The step at 3 s returns false and the stop completes it.
            Assert.True(frame.OnBlockInteractStart(world, player, sel));
            Assert.False(frame.OnBlockInteractStep(3f, world, player, sel));
            frame.OnBlockInteractStop(3f, world, player, sel);
            // 12 − 2 = 10 nails used.
            Assert.Equal(2, player.InventoryManager.ActiveHotbarSlot.StackSize);

            var rack = world.BlockAccessor.GetBlock(at);
            Assert.Equal("loggingmod:trunkstorage-pine-empty-north", rack.Code.ToString());
            var be = (BETrunkStorage)world.BlockAccessor.GetBlockEntity(at);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Block>(host, "loggingmod:treetrunk-pine-sm-no-north"));
            // Using the rack with a trunk in hand stores it: count 1.
            Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            Assert.Equal(1, be.TrunkCount);
            // Using again takes the trunk back into the hand: count 0.
            Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            Assert.Equal(0, be.TrunkCount);
            Assert.Equal("treetrunk-pine-sm-no-north", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void UprightLogIsUpgradedStepByStepIntoABoundSplittingLog()
        {
            using var host = Start();
            var player = host.Join("P039");
            var world = host.Server.World;
            var at = Stump.UpCopy(3);
            var sel = new BlockSelection { Position = at };
            var log = Get<Block>(host, "game:log-placed-pine-ud");
            // The mod appends its log conversion behaviour as the last behaviour of the placed
            // log.
            Assert.IsType<BlockBehaviorLogConvert>(log.BlockBehaviors.Last());
            world.BlockAccessor.SetBlock(log.BlockId, at);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:axe-felling-flint"));
            // A felling axe on an upright placed log turns it into a splitting log.
            Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            Assert.Equal("loggingmod:splittinglog-pine", world.BlockAccessor.GetBlock(at).Code.ToString());

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:chisel-copper"));
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(Get<Item>(host, "game:hammer-iron"));
            // Chisel in hand with a hammer in the left hand debarks it.
            Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            Assert.Equal("loggingmod:debarkedsplittinglog-pine", world.BlockAccessor.GetBlock(at).Code.ToString());

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get<Item>(host, "game:hoop-iron"), 1);
            // One hoop is refused; two bind it and are both used.
            Assert.False(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            player.InventoryManager.ActiveHotbarSlot.Itemstack.StackSize = 2;
            Assert.True(world.BlockAccessor.GetBlock(at).OnBlockInteractStart(world, player, sel));
            Assert.Equal("loggingmod:boundsplittinglog-pine", world.BlockAccessor.GetBlock(at).Code.ToString());
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
        }

        [Fact]
        public void ConfigIsWrittenWithItsDefaults()
        {
            using var host = Start();
            // Read back from the mod config file the host wrote, not from LoggingConfig.Current.
            var stored = host.Server.LoadModConfig<LoggingConfig>("LoggingMod.json");
            // Default of 48 logs per trunk, whatever values other facts set in memory.
            Assert.Equal(48, stored.MaxLogsPerTrunk);
            Assert.True(stored.TreeTrunkBackpackOnly);
        }
    }
}
