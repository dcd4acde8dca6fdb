/*
 * Exercises the window storage library's frame block and block entity on a headless host.
 * `AddFrame` registers closed and open variants from a JSON attribute string, and the block entity
 * turns that string into item slots, pane selection boxes and collision boxes. Clicks pass a
 * selection box index to `OnBlockInteractStart`. Indices below `Inventory.Count` are slots, and
 * the indices above them are panes. The tests cover item handling, linked opening of stacked
 * frames, wrench rotation, display stagger modes and depths, multi-block placement and breaking,
 * box geometry, saving and legacy loading, item light, and the client's reaction to a linked-open
 * packet. Private members are read through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AttributeRenderingLibrary;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using WindowStorageLib;
using Xunit;

namespace Tests.P099
{
    public class P099WindowStorageLibTests
    {
        static readonly BlockPos At = new BlockPos(512000, 120, 512003);

        /// <summary>
        /// The frame has two slot groups of two slots each, so four slots in all. It has one pane
        /// (a frame box group marked as a window) and a matching collision box group. Closed, the
        /// pane is a slab from Z 0.9 to 1. Open, it is a slab from X 0 to 0.1.
        /// </summary>
        const string Frame = "canOpen:true, linkedOpen:true, slotGroups:[{count:2, spacing:0.25, startOffset:-0.25},{count:2, zCenter:0.1}]," +
            "frameBoxGroups:[{IsWindow:true, ClosedFrameBox:{X1:0,Y1:0,Z1:0.9,X2:1,Y2:1,Z2:1}, OpenFrameBox:{X1:0,Y1:0,Z1:0,X2:0.1,Y2:1,Z2:1}}]," +
            "collisionBoxGroup:{ClosedCollisionBox:{X1:0,Y1:0,Z1:0.9,X2:1,Y2:1,Z2:1}, OpenCollisionBox:{X1:0,Y1:0,Z1:0,X2:0.1,Y2:1,Z2:1}}";

        static GameHost Start() => TestHost.Start(typeof(WindowStorageLibMod), "099_WindowStorageLib");

        /// <summary>Adds a frame's closed and open variants to the world.</summary>
        static void AddFrame(WorldImpl world, string name, string attributes)
        {
            foreach (var state in new[] { "closed", "open" })
                world.AddBlock(new BlockWindowStorageLib
                {
                    Code = new AssetLocation("windowstoragelib", name + "-" + state),
                    VariantStrict = new Dictionary<string, string> { ["state"] = state },
                    EntityClass = "BEWindowStorageLib",
                    BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "AttributeRenderingLibrary.ShapeTexturesFromAttributes" } },
                    Attributes = new JsonObject(JObject.Parse("{" + attributes + "}")),
                    Shape = new CompositeShape()
                });
        }

        static BEWindowStorageLib Place(WorldImpl world, BlockPos pos, string code = "frame-closed")
        {
            // Placement goes through `SetBlock`, so the block entity exists right away and is
            // returned by position.
            world.BlockAccessor.SetBlock(world.GetBlock(new AssetLocation("windowstoragelib", code)).BlockId, pos);
            return (BEWindowStorageLib)world.BlockAccessor.GetBlockEntity(pos);
        }

        static bool Click(IWorldAccessor world, IPlayer player, int box, BlockPos pos = null)
        {
            // The position defaults to `At`, so single-frame tests can omit it.
            pos ??= At;
            return world.BlockAccessor.GetBlock(pos).OnBlockInteractStart(world, player, new BlockSelection { Position = pos.Copy(), SelectionBoxIndex = box });
        }

        /// <summary>
        /// Reads the private per-pane open flags, one per frame box group.
        /// </summary>
        static bool[] Panes(BEWindowStorageLib be) => (bool[])typeof(BEWindowStorageLib).GetField("paneStates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(be);

        static Dictionary<string, AnimationMetaData> Animations(BEWindowStorageLib be)
        {
            // `AnimHandler` is a private property, so it is reached through reflection before its
            // animation map is read.
            var handler = (WindowAnimationHandler)typeof(BEWindowStorageLib).GetProperty("AnimHandler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(be);
            return handler.animUtil.activeAnimationsByAnimCode;
        }

        /// <summary>
        /// Items are registered on the server world. An optional HSV light makes the item glow.
        /// </summary>
        static Item AddItem(GameHost host, string code, byte[] light = null) => host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code), LightHsv = light });

        [Fact]
        public void SlotsTakeOneItemEachAndGiveItBack()
        {
            using var host = Start();
            AddFrame(host.Server.WorldImpl, "frame", Frame);
            var be = Place(host.Server.WorldImpl, At);
            var player = host.Join("P099");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(AddItem(host, "game:fruit-apple"), 3);
            // A slot holds at most one item. The second click on the filled slot returns false,
            // and the hand keeps 2 apples.
            Assert.True(Click(host.Server.World, player, 1));
            Assert.False(Click(host.Server.World, player, 1));
            Assert.Equal(1, be.Inventory[1].StackSize);
            Assert.Equal(2, player.InventoryManager.ActiveHotbarSlot.StackSize);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // An empty hand takes the slot's single item back.
            Assert.True(Click(host.Server.World, player, 1));
            Assert.True(be.Inventory[1].Empty);
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
        }

        [Fact]
        public void PaneClickOpensTheWholeLinkedStackKeepingItemsAndSpoilsFasterOpen()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            AddFrame(world, "frame", Frame);
            var bottom = Place(world, At);
            // A second frame is placed directly above, so `linkedOpen` applies to both of them.
            Place(world, At.UpCopy(1));
            var apple = new ItemStack(AddItem(host, "game:fruit-apple"));
            bottom.Inventory[0].Itemstack = apple;
            // A closed frame halves the perish rate. When open, the rate in this test becomes 2.
            Assert.Equal(0.5f, bottom.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, apple));
            var player = host.Join("P099");
            // `Inventory.Count` is the first index after the four slot boxes, which is the pane.
            // Clicking it opens both stacked frames.
            Assert.True(Click(world, player, bottom.Inventory.Count));

            Assert.Equal("frame-open", world.BlockAccessor.GetBlock(At).Code.Path);
            Assert.Equal("frame-open", world.BlockAccessor.GetBlock(At.UpCopy(1)).Code.Path);
            // The block was swapped to its open variant, so the entity is fetched again. The apple
            // survives the swap.
            var opened = (BEWindowStorageLib)world.BlockAccessor.GetBlockEntity(At);
            Assert.True(opened.IsAnyPaneOpen);
            Assert.Equal("game:fruit-apple", opened.Inventory[0].Itemstack.Collectible.Code.ToString());
            Assert.Equal(2f, opened.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, opened.Inventory[0].Itemstack));
        }

        [Fact]
        public void WrenchTurnsItemsAndSneakCtrlCyclesTheDisplayMode()
        {
            using var host = Start();
            AddFrame(host.Server.WorldImpl, "frame", Frame);
            var be = Place(host.Server.WorldImpl, At);
            be.Inventory[2].Itemstack = new ItemStack(AddItem(host, "game:fruit-apple"));
            var player = host.Join("P099");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(AddItem(host, "game:wrench-iron"));
            // A wrench click turns the item in slot 2 by 90 degrees. Holding Ctrl turns it back to
            // 0.
            Assert.True(Click(host.Server.World, player, 2));
            Assert.Equal(90f, be.rotations[2]);
            player.Entity.Controls.CtrlKey = true;
            Assert.True(Click(host.Server.World, player, 2));
            Assert.Equal(0f, be.rotations[2]);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            player.Entity.Controls.ShiftKey = true;
            // Shift with an empty hand cycles the stagger mode of slot 2's group, which is group
            // index 1. The first click gives `Alternating`, and two more reach `FineTune`.
            Assert.True(Click(host.Server.World, player, 2));
            Assert.Equal(new[] { 0, (int)StaggerMode.Alternating }, be.staggerModes);
            Click(host.Server.World, player, 2);
            Click(host.Server.World, player, 2);
            Assert.Equal((int)StaggerMode.FineTune, be.staggerModes[1]);
            player.Entity.Controls.ShiftKey = false;
            // Ctrl is still held from earlier. In `FineTune`, an empty-hand Ctrl-click on slot 3
            // moves its depth out by 1/32.
            Assert.True(Click(host.Server.World, player, 3));
            Assert.Equal(1 / 32f, be.depths[3]);
            var info = new StringBuilder();
            be.GetBlockInfo(player, info);
            // Groups are numbered from one in the info text, so index 1 reads "Display 2".
            Assert.Contains("Display 2: Fine Tune", info.ToString());
            Assert.Contains("Closed", info.ToString());
        }

        [Fact]
        public void FineTuneDepthWrapsAroundAtFiveSteps()
        {
            using var host = Start();
            AddFrame(host.Server.WorldImpl, "frame", Frame);
            var be = Place(host.Server.WorldImpl, At);
            be.staggerModes[0] = (int)StaggerMode.FineTune;
            be.depths[0] = 5 / 32f;
            var player = host.Join("P099");
            player.Entity.Controls.CtrlKey = true;
            Click(host.Server.World, player, 0);
            // One step past 5/32 wraps the depth around to -5/32.
            Assert.Equal(-5 / 32f, be.depths[0]);
        }

        [Fact]
        public void TallFramePlacesItsTopAndBreaksAsOneDroppingTheFrameWithItsLook()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            AddFrame(world, "tall-top", "pairedWith:'below'");
            // The "tall" frame places "tall-top" above itself, and the top points its control back
            // down through `pairedWith:'below'`.
            AddFrame(world, "tall", Frame + ", placeWith:'windowstoragelib:tall-top-closed'");
            var player = host.Join("P099");
            var stack = new ItemStack(world.GetBlock(new AssetLocation("windowstoragelib", "tall-open")));
            stack.Attributes.GetOrAddTreeAttribute("types").SetString("wood", "oak");
            string failure = null;
            // The placed stack carries a "types" tree with wood set to oak. Placing facing north
            // leaves a mesh angle of magnitude π.
            Assert.True(world.GetBlock(new AssetLocation("windowstoragelib", "tall-closed")).TryPlaceBlock(world, player, stack, new BlockSelection { Position = At.Copy(), HitPosition = new Vec3d(0.5, 0.5, 0.5), Face = BlockFacing.NORTH }, ref failure));
            Assert.Equal("tall-top-closed", world.BlockAccessor.GetBlock(At.UpCopy(1)).Code.Path);
            var be = (BEWindowStorageLib)world.BlockAccessor.GetBlockEntity(At);
            Assert.Equal(GameMath.PI, System.Math.Abs(be.MeshAngleRad), 3);

            // Placing one block lower would need `At` for the top half, which is occupied, so
            // placement fails with "notenoughroom".
            Assert.False(world.GetBlock(new AssetLocation("windowstoragelib", "tall-closed")).TryPlaceBlock(world, player, stack, new BlockSelection { Position = At.DownCopy(1), HitPosition = new Vec3d(0.5, 0.5, 0.5), Face = BlockFacing.NORTH }, ref failure));
            Assert.Equal("notenoughroom", failure);

            // Breaking the top half clears both blocks and drops one "tall-closed" item that keeps
            // the oak attribute.
            world.BlockAccessor.GetBlock(At.UpCopy(1)).OnBlockBroken(world, At.UpCopy(1), player);
            Assert.Equal(0, world.BlockAccessor.GetBlock(At).BlockId);
            Assert.Equal(0, world.BlockAccessor.GetBlock(At.UpCopy(1)).BlockId);
            var drops = world.LoadedEntities.Values.OfType<Vintagestory.API.Common.EntityItem>().Select(e => e.Itemstack).ToList();
            Assert.Contains(drops, d => d.Collectible.Code.Path == "tall-closed" && d.Attributes.GetTreeAttribute("types")?.GetString("wood") == "oak");
        }

        [Fact]
        public void AnOpenThreeHighFrameIsPlacedClosedAndItsTopPointsAtTheBottom()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            AddFrame(world, "tri-top", "pairedWith:'below'");
            AddFrame(world, "tri-mid", "pairedWith:'below', placeWith:'windowstoragelib:tri-top-closed'");
            AddFrame(world, "tri", Frame + ", placeWith:'windowstoragelib:tri-mid-closed'");
            var open = world.GetBlock(new AssetLocation("windowstoragelib", "tri-open"));
            string failure = null;
            // The open variant is used to place, yet the bottom ends up closed. The middle and top
            // are added through the `placeWith` chain.
            Assert.True(open.TryPlaceBlock(world, host.Join("P099"), new ItemStack(open), new BlockSelection { Position = At.Copy(), HitPosition = new Vec3d(0.5, 0.5, 0.5), Face = BlockFacing.NORTH }, ref failure));

            Assert.Equal("tri-closed", world.BlockAccessor.GetBlock(At).Code.Path);
            var top = (BlockWindowStorageLib)world.BlockAccessor.GetBlock(At.UpCopy(2));
            Assert.Equal("tri-top-closed", top.Code.Path);
            // The top resolves its control block two levels down, to the bottom frame at `At`.
            Assert.Equal(At, top.GetControlBlockPos(At.UpCopy(2)));
        }

        [Fact]
        public void BoxesListSlotsThenPanesAndFollowThePaneState()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            AddFrame(world, "frame", Frame);
            var be = Place(world, At);
            var boxes = be.GetSelectionBoxes();
            // There are five boxes: four slots first, then the single pane, which is why the pane
            // group starts at index 4.
            Assert.Equal(5, boxes.Length);
            // In this test the second slot of the first group is centered at X 0.5.
            Assert.Equal(0.5f, (boxes[1].X1 + boxes[1].X2) / 2, 3);
            Assert.Equal(4, be.GetGroupFrameStartIndex(0));
            Assert.Equal(0.9f, be.GetCollisionBoxes().Single().Z1);
            // Rotating by π/2 turns the closed slab, 1 wide in X and 0.1 deep in Z, into one 0.1
            // in X and 1 in Z. The block's collision boxes follow the entity's mesh angle.
            be.MeshAngleRad = GameMath.PIHALF;
            var rotated = world.BlockAccessor.GetBlock(At).GetCollisionBoxes(world.BlockAccessor, At).Single();
            Assert.Equal(0.1f, rotated.XSize, 3);
            Assert.Equal(1f, rotated.ZSize, 3);
        }

        [Fact]
        public void StateSurvivesSavingAndOldSavesStillLoad()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            AddFrame(world, "frame", Frame);
            var be = Place(world, At);
            Panes(be)[0] = true;
            be.staggerModes = new[] { 1, 3 };
            be.MeshAngleRad = 1.5f;
            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            // Pane states are saved as a string of flags, so one open pane becomes "1".
            Assert.Equal("1", tree.GetString("paneStates"));
            var copy = Place(world, At.UpCopy(2));
            copy.FromTreeAttributes(tree, world);
            Assert.Equal(new[] { 1, 3 }, copy.staggerModes);
            Assert.Equal(1.5f, copy.MeshAngleRad);
            Assert.True(copy.IsAnyPaneOpen);

            // A legacy save has a single `isOpen` flag and one `staggerMode`. Loading it yields
            // one pane state and copies the mode into both slot groups, so 2 becomes {2, 2}.
            var legacy = new TreeAttribute();
            legacy.SetBool("isOpen", true);
            legacy.SetInt("staggerMode", 2);
            copy.FromTreeAttributes(legacy, world);
            Assert.Equal(new[] { true }, Panes(copy));
            Assert.Equal(new[] { 2, 2 }, copy.staggerModes);
        }

        [Fact]
        public void GlowingItemsLightTheFrame()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            AddFrame(world, "frame", Frame);
            var be = Place(world, At);
            be.Inventory[0].Itemstack = new ItemStack(AddItem(host, "game:torch", new byte[] { 4, 2, 14 }));
            be.Inventory[1].Itemstack = new ItemStack(AddItem(host, "game:candle", new byte[] { 4, 2, 7 }));
            be.Inventory[1].MarkDirty();
            // Only slot 1 is marked dirty, yet the block reports the torch's value of 14. So the
            // light is the brightest over all slots, not just the changed one.
            Assert.Equal(new byte[] { 4, 2, 14 }, world.BlockAccessor.GetBlock(At).GetLightHsv(world.BlockAccessor, At));
            be.Inventory[0].TakeOut(1);
            be.Inventory[0].MarkDirty();
            // Once the torch is removed, the cached light falls back to the candle's 7.
            Assert.Equal(new byte[] { 4, 2, 7 }, be.CachedLightHsv);
        }

        [Fact]
        public void ClientPlaysTheOpenAnimationWhenTheServerSaysLinkedWindowsOpened()
        {
            using var host = Start();
            AddFrame(host.Server.WorldImpl, "frame", Frame);
            AddFrame(host.Client.WorldImpl, "frame", Frame);
            Place(host.Server.WorldImpl, At);
            var clientBe = Place(host.Client.WorldImpl, At);
            host.Join("P099");
            host.Tick(50);
            // After joining and ticking, the client frame is running its "closed" animation.
            Assert.Contains("closed", Animations(clientBe).Keys);
            // The server broadcasts a linked-open packet for `At` with `IsOpen` set.
            WindowStorageLibMod.ServerChannel.BroadcastPacket(new LinkedOpenPacket { Positions = new[] { At.X, At.Y, At.Z, 1 }, IsOpen = true });
            // The packet replaces the client's "closed" animation with "open" alone, run at the
            // configured animation speed.
            Assert.Equal(new[] { "open" }, Animations(clientBe).Keys.ToArray());
            Assert.Equal(WindowStorageLibConfig.Current.AnimationSpeed, Animations(clientBe)["open"].AnimationSpeed);
        }
    }
}
