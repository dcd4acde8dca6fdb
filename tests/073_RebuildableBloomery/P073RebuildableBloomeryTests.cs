/*
 * Tests a mod in which a broken bloomery becomes a ruin that is rebuilt with fire bricks. Start
 * registers the game's fire brick, chimney and bloomery base on both server and client before the
 * mod loads. It also clears the static config, so each host reads its config afresh. PlaceRuin
 * puts the ruin at one fixed position and forces its stage by round-tripping the block entity
 * through a tree attribute. Dispose removes the Harmony patches by id; xUnit disposes the test
 * class after each test, so every test starts unpatched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using RebuildableBloomery;
using RebuildableBloomery.BlockEntities;
using RebuildableBloomery.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P073
{
    public class P073RebuildableBloomeryTests : IDisposable
    {
        /// <summary>
        /// Every test uses this one position; the block above it, At.UpCopy(), is where the rebuilt
        /// chimney goes.
        /// </summary>
        static readonly BlockPos At = new BlockPos(512002, 120, 512000);

        // The part patches on start and never unpatches.
        public void Dispose() => new Harmony("rebuildablebloomery").UnpatchAll("rebuildablebloomery");

        static GameHost Start(Action<GameHost> beforeStart = null) => TestHost.Start(typeof(RebuildableBloomeryModSystem), "073_RebuildableBloomery", h =>
        {
            // Without this reset, a config loaded by an earlier host would still be in the static
            // field when the next host starts.
            RebuildableBloomeryModSystem.config = null;
            // The game's fire brick, chimney and bloomery base, there on both sides before the ruin loads.
            foreach (var world in new[] { h.Server.WorldImpl, h.Client.WorldImpl })
            {
                world.AddItem(new Item { Code = new AssetLocation("game:burnedbrick-fire") });
                world.AddBlock(new Block { Code = new AssetLocation("game:bloomerychimney") });
                world.AddBlock(new BlockBloomery { Code = new AssetLocation("game:bloomerybase-north") });
            }
            beforeStart?.Invoke(h);
        });

        /// <summary>The ruin as its shipped blocktype loads, and the fire brick, of one side.</summary>
        static (Block ruin, Item brick) RuinAndBrick(ICoreAPI api) => (Ruin(api), api.World.GetItem(new AssetLocation("game:burnedbrick-fire")));

        static Block Ruin(ICoreAPI api) => api.World.GetBlock(new AssetLocation("rebuildablebloomery:destroyedbloomery-north"));

        /// <summary>
        /// The stage is set without any clicks: the block entity is written to a tree, the
        /// "destroyedBloomeryStage" value is overwritten, and the tree is read back.
        /// </summary>
        static BlockEntityDestroyedBloomery PlaceRuin(ICoreAPI api, Block ruin, int stage)
        {
            api.World.BlockAccessor.SetBlock(ruin.BlockId, At);
            var be = (BlockEntityDestroyedBloomery)api.World.BlockAccessor.GetBlockEntity(At);
            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            tree.SetInt("destroyedBloomeryStage", stage);
            be.FromTreeAttributes(tree, api.World);
            return be;
        }

        [Fact]
        public void BreakingABloomeryLeavesARuinFacingTheSameWay()
        {
            using var host = Start();
            var player = host.Join("P073");
            var acc = host.Server.World.BlockAccessor;
            // A north-facing bloomery base is broken by the player. The ruin must keep the -north
            // variant and start at stage 0.
            acc.SetBlock(acc.GetBlock(new AssetLocation("game:bloomerybase-north")).BlockId, At);

            acc.BreakBlock(At, player);

            Assert.Equal("rebuildablebloomery:destroyedbloomery-north", acc.GetBlock(At).Code.ToString());
            Assert.Equal(0, ((BlockEntityDestroyedBloomery)acc.GetBlockEntity(At)).Stage);
        }

        [Fact]
        public void FireBricksRebuildTheBloomeryOneOrWithCtrlUpToFiveAtATime()
        {
            using var host = Start();
            var player = host.Join("P073");
            var (ruin, brick) = RuinAndBrick(host.Server);
            var world = host.Server.World;
            var be = PlaceRuin(host.Server, ruin, 0);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(brick, 20);
            var sel = new BlockSelection { Position = At, Face = BlockFacing.UP };

            // A rebuild action needs both calls: interact start must report that it is handled,
            // and interact stop after 0.1 s completes the action.
            void Click()
            {
                Assert.True(ruin.OnBlockInteractStart(world, player, sel));
                ruin.OnBlockInteractStop(0.1f, world, player, sel);
            }

            // Brick count traced: without ctrl one brick is used (stage 1, 20 - 1 = 19 left). Two
            // clicks with ctrl use five each (stage 11, 9 left). The next click uses only one
            // brick (8 left), because the twelfth brick finishes the rebuild.
            Click();
            Assert.Equal((1, 19), (be.Stage, slot.StackSize));
            player.Entity.Controls.CtrlKey = true;
            Click();
            Click();
            Assert.Equal((11, 9), (be.Stage, slot.StackSize));
            Click();
            Assert.Equal(8, slot.StackSize);
            // On completion the ruin is replaced by the base, a chimney is placed above it, and no
            // block entity remains at the position.
            Assert.Equal("game:bloomerybase-north", world.BlockAccessor.GetBlock(At).Code.ToString());
            Assert.Equal("game:bloomerychimney", world.BlockAccessor.GetBlock(At.UpCopy()).Code.ToString());
            Assert.Null(world.BlockAccessor.GetBlockEntity(At));
        }

        [Fact]
        public void RebuildingNeedsFireBricksAndRoomForTheChimney()
        {
            using var host = Start();
            var player = host.Join("P073");
            var (ruin, brick) = RuinAndBrick(host.Server);
            var world = host.Server.World;
            var be = PlaceRuin(host.Server, ruin, 2);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = At, Face = BlockFacing.UP };

            // Holding anything other than fire bricks, here a chimney, makes interact start
            // refuse.
            slot.Itemstack = new ItemStack(world.GetBlock(new AssetLocation("game:bloomerychimney")), 5);
            Assert.False(ruin.OnBlockInteractStart(world, player, sel));

            slot.Itemstack = new ItemStack(brick, 5);
            // With the block above occupied, interact start refuses and a following stop changes
            // nothing: the stage stays 2 and all 5 bricks remain.
            world.BlockAccessor.SetBlock(world.GetBlock(new AssetLocation("game:bloomerychimney")).BlockId, At.UpCopy());
            Assert.False(ruin.OnBlockInteractStart(world, player, sel));
            ruin.OnBlockInteractStop(0.1f, world, player, sel);
            Assert.Equal((2, 5), (be.Stage, slot.StackSize));
        }

        [Fact]
        public void RuinShowsMissingBricksDropsPlacedOnesAndHelpsWithBricks()
        {
            using var host = Start();
            var player = host.Join("P073");
            var (ruin, brick) = RuinAndBrick(host.Server);
            var world = host.Server.World;

            var be = PlaceRuin(host.Server, ruin, 0);
            // A stage 0 ruin drops nothing. At stage 4 it drops exactly the 4 bricks already
            // placed.
            Assert.Null(ruin.GetDrops(world, At, player));
            be = PlaceRuin(host.Server, ruin, 4);
            var drop = Assert.Single(ruin.GetDrops(world, At, player));
            Assert.Equal((brick, 4), (drop.Item, drop.StackSize));
            var info = new StringBuilder();
            be.GetBlockInfo(player, info);
            // The info text is the untranslated lang key. At stage 4 it reports 8 missing bricks,
            // which fits the twelve bricks the rebuild test needs.
            Assert.Equal("rebuildablebloomery:block-destroyedbloomery-missingbricks8", info.ToString().Trim());

            var (clientRuin, clientBrick) = RuinAndBrick(host.Client);
            var help = clientRuin.GetPlacedBlockInteractionHelp(host.Client.World, new BlockSelection { Position = At }, host.Client.WorldImpl.Player);
            // The client's help has two entries, one without a hotkey and one with ctrl, and each
            // shows the client's own fire brick item.
            Assert.Equal(new[] { (string)null, "ctrl" }, help.Select(h => h.HotKeyCode));
            Assert.All(help, h => Assert.Equal(clientBrick, Assert.Single(h.Itemstacks).Item));
        }

        /// <summary>Stands for the client's mesh pool and tesselator (whatever members they have) and records the calls.</summary>
        public class Recorder : DispatchProxy
        {
            /// <summary>
            /// Holds the arguments of every call made through the proxy, in call order.
            /// </summary>
            public List<object[]> Calls = new List<object[]>();
            /// <summary>
            /// DispatchProxy routes every interface member here, whatever it is named, so the test
            /// need not implement ITesselatorAPI or ITerrainMeshPool.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add(args);
                // TesselateShape's third argument is replaced with a new MeshData, which hands the
                // caller a mesh to pass on to the pool.
                if (method.Name == nameof(ITesselatorAPI.TesselateShape)) args[2] = new MeshData();
                return null;
            }
        }

        [Fact]
        public void RuinDrawsTheWholeBaseAndOneSectionPerBrickPlaced()
        {
            using var host = Start();
            var (ruin, _) = RuinAndBrick(host.Client);
            var be = PlaceRuin(host.Client, ruin, 3);
            var mesher = DispatchProxy.Create<ITerrainMeshPool, Recorder>();
            var tesselator = DispatchProxy.Create<ITesselatorAPI, Recorder>();

            Assert.True(be.OnTesselation(mesher, tesselator));

            var tesselated = Assert.Single(((Recorder)(object)tesselator).Calls);
            // At stage 3 the tesselator is called once. Its sixth argument lists the whole
            // undestroyed base plus Section1 to Section3, one section for each brick placed.
            Assert.Equal(new[] { "Undestroyed/*", "Destroyed/Section1/*", "Destroyed/Section2/*", "Destroyed/Section3/*" }, tesselated[5]);
            // The single call to the pool receives the very mesh the tesselator produced.
            Assert.Same(tesselated[2], Assert.Single(((Recorder)(object)mesher).Calls)[0]);
        }

        [Fact]
        public void ConfiguredBricksPerActionRewriteTheRuinAssetAndReachTheWorldConfig()
        {
            var asset = new AssetLocation("rebuildablebloomery:blocktypes/destroyed_bloomery.json");
            // BricksPerBricks 1 must reach three places: the ruin's blocktype asset text, the
            // loaded ruin's shape, and the world config.
            using (var host = Start(h => h.Server.StoreModConfig(new RebuildableBloomeryConfig { BricksPerBricks = 1 }, "RebuildableBloomeryConfig.json")))
            {
                Assert.Contains("\"rebuildablebloomery:block/1_brick_per_action_bloomery\"", host.Server.Assets.Get(asset).ToText());
                Assert.Equal("rebuildablebloomery:block/1_brick_per_action_bloomery", Ruin(host.Server).Shape.Base.ToString());
                Assert.Equal(1, host.Server.World.Config.GetInt(RebuildableBloomeryConfig.WorldConfig_BricksPerFireBrick));
            }
            // The patches are removed between the two hosts so that the second start can apply
            // them again.
            Dispose();

            // A value other than 1 or 2 falls back to 2.
            using (var host = Start(h => h.Server.StoreModConfig(new RebuildableBloomeryConfig { BricksPerBricks = 7 }, "RebuildableBloomeryConfig.json")))
            {
                Assert.Contains("2_brick_per_action_bloomery", host.Server.Assets.Get(asset).ToText());
                Assert.Equal("rebuildablebloomery:block/2_brick_per_action_bloomery", Ruin(host.Client).Shape.Base.ToString());
                Assert.Equal(2, host.Server.World.Config.GetInt(RebuildableBloomeryConfig.WorldConfig_BricksPerFireBrick));
            }
        }
    }
}
