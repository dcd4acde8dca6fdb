/*
 * Tests for a roofing mod. Sticks or firewood, with rope in the off hand, place a RoofBlock frame
 * whose AutoRoofEntity works out its slope, placement, corner and ridge from neighbouring frames.
 * Shift-clicks add a roof material layer, ctrl-clicks fill the frame with voxels of a block, and
 * tools lock, clear snow, chisel or turn it. Start registers the roof block's four sides, which
 * share one attributes JSON, together with the items and blocks, first on the client and then on
 * the server. It then joins a player. World bundles the host, the player and these types, and its
 * Use and PlaceFrame helpers set the hands and modifier keys before calling the block or item
 * handler. Tests check results through the block entity, dropped EntityItems and round trips
 * through its tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using VSRoofing;
using Xunit;

namespace Tests.P091
{
    public class P091VSRoofingTests
    {
        // The frame is placed on the block below At; the player stands at z 512000, north of it.
        static readonly BlockPos Ground = new BlockPos(512000, 119, 512003), At = Ground.UpCopy();

        /// <summary>
        /// The single frame set, "stick", takes 2 of the held material and rope with quantity 0 in
        /// the off hand. Thatch accepts slopes 1 to 5 and costs 4 dry grass. Tiles accept only
        /// slopes 1 and 2, so a lone frame at slope 3 refuses them. Sod costs one soil. Only thatch
        /// sets a retention of 2, the Plant block material, and shapes in its third Slopes entry.
        /// </summary>
        const string RoofAttributes = @"{
  Frames: { stick: { Material: { Code: ['game:stick'], Quantity: 2 }, Offhand: { Code: ['game:rope'], Quantity: 0 }, Shapes: { primary: [ { Base: 'vsroofing:beam' }, { Base: 'vsroofing:beam' }, { Base: 'vsroofing:beam' }, { Base: 'vsroofing:beam' } ] } } },
  Roofs: {
    thatch: { SlopeMin: 1, SlopeMax: 5, Retention: 2, BlockMaterial: 'Plant', Materials: [ { Primary: { Code: ['game:drygrass'], Quantity: 4 } } ],
      Shape: { Rows: [4, 4, 4, 4, 4], Columns: 8, Slopes: [ {}, {}, { Main: 'vsroofing:roof/thatch3', Sections: 'vsroofing:roof/thatch3-sections', MainSnow: [] } ] } },
    tiles: { SlopeMin: 1, SlopeMax: 2, Materials: [ { Primary: { Code: ['game:tile'], Quantity: 1 } } ], Shape: { Rows: [4, 4, 4, 4, 4], Columns: 8 } },
    sod: { SlopeMin: 1, SlopeMax: 5, Materials: [ { Primary: { Code: ['game:soil'], Quantity: 1 } } ], Shape: { Rows: [4, 4, 4, 4, 4], Columns: 8 } }
  } }";

        class World
        {
            public GameHost Host;
            public ServerPlayer Player;
            /// <summary>
            /// W and Acc are the server's world and block accessor, so Use, PlaceFrame and At all
            /// act on the server.
            /// </summary>
            public IWorldAccessor W => Host.Server.World;
            public IBlockAccessor Acc => W.BlockAccessor;
            /// <summary>
            /// Roof is the first side registered, the north block; tests use it to reach the block
            /// class's methods.
            /// </summary>
            public RoofBlock Roof;
            public Item Stick, Rope, Grass, Tile, Soil, Hammer, Shovel, Chisel;
            public Block Planks, Flower, Firepit;

            public AutoRoofEntity At(BlockPos pos) => Acc.GetBlockEntity<AutoRoofEntity>(pos);
            /// <summary>
            /// Hand is the active hotbar slot; Use and PlaceFrame overwrite it on every call.
            /// </summary>
            public ItemSlot Hand => Player.InventoryManager.ActiveHotbarSlot;

            /// <summary>Right-clicks the block at pos with the given stack in hand.</summary>
            public bool Use(BlockPos pos, ItemStack inHand, bool shift = false, bool ctrl = false)
            {
                // Both modifier keys are set on every call, so a shift or ctrl left from an
                // earlier call cannot carry over.
                Hand.Itemstack = inHand;
                Player.Entity.Controls.ShiftKey = shift;
                Player.Entity.Controls.CtrlKey = ctrl;
                // The click is on the UP face of pos itself, and the block's own handler decides;
                // its return value says whether it acted.
                return Acc.GetBlock(pos).OnBlockInteractStart(W, Player, new BlockSelection { Position = pos, Face = BlockFacing.UP });
            }

            /// <summary>Right-clicks the ground below pos with the frame material in hand and rope in the off hand.</summary>
            public void PlaceFrame(BlockPos pos, ItemStack frame = null)
            {
                // Without a given stack, four sticks are used, twice the frame's cost, so the
                // tests can see exactly 2 taken.
                Hand.Itemstack = frame ?? new ItemStack(Stick, 4);
                Player.InventoryManager.OffhandHotbarSlot.Itemstack = new ItemStack(Rope);
                Player.Entity.Controls.ShiftKey = Player.Entity.Controls.CtrlKey = false;
                var handling = EnumHandHandling.NotHandled;
                // The selection is the top face of the block below pos, so the frame is placed at
                // pos.
                Hand.Itemstack.Collectible.OnHeldInteractStart(Hand, Player.Entity, new BlockSelection { Position = pos.DownCopy(), Face = BlockFacing.UP }, null, true, ref handling);
            }
        }

        /// <summary>Starts the part and adds the roof block (four sides, from its registered class) with its frame and roof sets,
        /// the stick that places frames (with the registered behaviour), and the materials and tools the jobs use.</summary>
        static World Start(Action<GameHost> beforeStart = null)
        {
            var w = new World { Host = TestHost.Start(typeof(VSRoofingModSystem), "091_VSRoofing", beforeStart) };
            // The client is filled first and the server last, so w's fields end up holding the
            // server's objects, which the server-side asserts compare against.
            foreach (var api in new CoreAPIBase[] { w.Host.Client, w.Host.Server }) AddTypes(w, api);
            w.Player = w.Host.Join("P091");
            return w;
        }

        /// <summary>The same types on each side, in the same order (so with the same ids); w keeps the last side's.</summary>
        static void AddTypes(World w, CoreAPIBase api)
        {
            var world = api.WorldImpl;
            var attributes = new JsonObject(JToken.Parse(RoofAttributes));
            // Roof is cleared before each side so that ??= picks up this side's north block.
            w.Roof = null;
            foreach (var side in new[] { "north", "east", "south", "west" })
            {
                // The instance is made from the registered class, so it is the mod's RoofBlock
                // type rather than a plain Block.
                var block = (RoofBlock)Activator.CreateInstance(api.ClassRegistry.GetBlockClass("vsroofing.RoofBlock"));
                block.Code = new AssetLocation("vsroofing:roof-" + side);
                block.VariantStrict["side"] = side;
                block.EntityClass = "vsroofing.AutoRoofEntity";
                block.Attributes = attributes;
                world.AddBlock(block);
                w.Roof ??= block;
            }
            Item AddItem(Item item, params string[] behaviours)
            {
                // Each behaviour is made from its registered class with the item as the
                // constructor argument, then initialized with null properties before the item is
                // added.
                item.CollectibleBehaviors = behaviours.Select(b => (CollectibleBehavior)Activator.CreateInstance(api.ClassRegistry.GetCollectibleBehaviorClass(b), item)).ToArray();
                foreach (var b in item.CollectibleBehaviors) b.Initialize(null);
                return world.AddItem(item);
            }
            w.Stick = AddItem(new Item { Code = new AssetLocation("game:stick") }, "vsroofing.PlaceFrame");
            w.Rope = AddItem(new Item { Code = new AssetLocation("game:rope") }, "vsroofing.Offhand");
            w.Grass = AddItem(new Item { Code = new AssetLocation("game:drygrass") });
            w.Tile = AddItem(new Item { Code = new AssetLocation("game:tile") });
            w.Soil = AddItem(new Item { Code = new AssetLocation("game:soil") });
            w.Hammer = AddItem(new Item { Code = new AssetLocation("game:hammer"), Tool = EnumTool.Hammer });
            w.Shovel = AddItem(new Item { Code = new AssetLocation("game:shovel"), Tool = EnumTool.Shovel });
            // The chisel is the game's ItemChisel type with the ChiselRoof behaviour, so
            // chiselling goes through the roof's handler.
            w.Chisel = AddItem(new ItemChisel { Code = new AssetLocation("game:chisel") }, "vsroofing.ChiselRoof");
            // The planks use P091Planks, so a fill's particle colour can be checked against a
            // fixed value.
            w.Planks = world.AddBlock(new P091Planks { Code = new AssetLocation("game:planks-oak") });
            w.Flower = world.AddBlock(new BlockPlant { Code = new AssetLocation("game:flower") });
            w.Firepit = world.AddBlock(new BlockFirepit { Code = new AssetLocation("game:firepit") });
            world.AddBlock(new Block { Code = new AssetLocation("game:snowblock") });
        }

        /// <summary>
        /// Sums the stack sizes of all loaded item entities on the server holding this collectible,
        /// which is how the tests see what a break dropped.
        /// </summary>
        static int Dropped(World w, CollectibleObject what) => w.Host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Where(e => e.Itemstack?.Collectible == what).Sum(e => e.Itemstack.StackSize);

        [Fact]
        public void HeldSticksWithRopeInTheOffHandPlaceAFrameFacingAwayFromThePlayer()
        {
            var w = Start();
            using var host = w.Host;

            w.PlaceFrame(At);

            // The player stands north of the frame, so the placed block is the "south" side,
            // facing away.
            Assert.Equal("vsroofing:roof-south", w.Acc.GetBlock(At).Code.ToString());
            var be = w.At(At);
            Assert.Same(w.Stick, be.Frame);
            Assert.Equal("stick", be.FrameVariant);
            Assert.Same(w.Rope, be.Offhand.Collectible);
            // A frame with no neighbours gets the middle piece of slope 3.
            Assert.Equal((3, AutoSlopePlacement.Middle), (be.Info.Slope, be.Info.Placement));
            // Placing took 2 of the 4 sticks.
            Assert.Equal(2, w.Hand.StackSize);

            // Without rope in the off hand nothing is placed.
            w.Player.InventoryManager.OffhandHotbarSlot.Itemstack = null;
            var handling = EnumHandHandling.NotHandled;
            w.Stick.OnHeldInteractStart(w.Hand, w.Player.Entity, new BlockSelection { Position = At.EastCopy(), Face = BlockFacing.UP }, null, true, ref handling);
            Assert.Equal(0, w.Acc.GetBlock(At.EastCopy().UpCopy()).BlockId);
        }

        [Fact]
        public void ToolModesPickRoofTypeAndEaveOrSwitchToTheAdvancedPagesWhoseSlopeIsKeptOnPlacing()
        {
            var w = Start();
            using var host = w.Host;
            var stack = new ItemStack(w.Stick, 4);
            var slot = new DummySlot(stack);
            var modes = w.Stick.CollectibleBehaviors.OfType<CollectibleBehaviorPlaceFrame>().Single();

            // Tool mode 5 on the standard page sets roof type 1 and eave variant 1, and
            // GetToolMode reports 5 back.
            modes.SetToolMode(slot, w.Player, null, 5);
            Assert.Equal((1, 1, 5), (stack.Attributes.GetInt("vsroofing.roofType"), stack.Attributes.GetInt("vsroofing.eaveVariant"), modes.GetToolMode(slot, w.Player, null)));

            // Mode 3 moves to the full advanced page. Mode 4 on that page sets no slope, and mode
            // 12 sets slope 5 with placement 0.
            modes.SetToolMode(slot, w.Player, null, 3);
            Assert.Equal((int)ToolModePage.AdvancedFull, stack.Attributes.GetInt("vsroofing.page"));
            modes.SetToolMode(slot, w.Player, null, 4);
            Assert.False(stack.Attributes.HasAttribute("vsroofing.slope"));
            modes.SetToolMode(slot, w.Player, null, 12);
            Assert.Equal((5, 0), (stack.Attributes.GetInt("vsroofing.slope"), stack.Attributes.GetInt("vsroofing.placement")));

            w.PlaceFrame(At, stack);
            var be = w.At(At);
            // A frame placed with a chosen slope is locked and keeps slope 5 in the lower
            // placement, whatever its neighbours are.
            Assert.True(be.Locked);
            Assert.Equal((5, AutoSlopePlacement.Lower), (be.Info.Slope, be.Info.Placement));

            modes.SetToolMode(slot, w.Player, null, 15);
            // Mode 15 on the advanced page returns to the standard page.
            Assert.Equal((int)ToolModePage.Standard, stack.Attributes.GetInt("vsroofing.page"));
        }

        [Fact]
        public void FramesInARunShapeEachOtherIntoASlopeAndFallBackWhenOneIsRemoved()
        {
            var w = Start();
            using var host = w.Host;
            var south = w.W.GetBlock(new AssetLocation("vsroofing:roof-south"));
            var stack = new ItemStack(w.Stick, 1);

            // Placing through SetBlock with a stick stack makes the entity take its frame from
            // that stack.
            w.Acc.SetBlock(south.BlockId, At, stack);
            w.Acc.SetBlock(south.BlockId, At.SouthCopy(), stack);

            // The roof rises towards its side: the piece there is the upper one, a rise of 1 in 2 over the two.
            Assert.Equal((2, AutoSlopePlacement.Lower), (w.At(At).Info.Slope, w.At(At).Info.Placement));
            Assert.Equal((2, AutoSlopePlacement.Upper), (w.At(At.SouthCopy()).Info.Slope, w.At(At.SouthCopy()).Info.Placement));
            // Only the lower piece has a bottom beam, and only the upper piece a top beam.
            Assert.Equal((false, true), (w.At(At).RoofInfo.TopBeam, w.At(At).RoofInfo.BottomBeam));
            Assert.Equal((true, false), (w.At(At.SouthCopy()).RoofInfo.TopBeam, w.At(At.SouthCopy()).RoofInfo.BottomBeam));

            // Once the upper neighbour is removed, the remaining frame goes back to the lone
            // middle piece of slope 3.
            w.Acc.SetBlock(0, At.SouthCopy());
            Assert.Equal((3, AutoSlopePlacement.Middle), (w.At(At).Info.Slope, w.At(At).Info.Placement));
        }

        [Fact]
        public void ReconfigureCommandReshapesTheRoofsAroundThePlayerButNotHardLockedOnes()
        {
            var w = Start();
            using var host = w.Host;
            var south = w.W.GetBlock(new AssetLocation("vsroofing:roof-south"));
            w.Acc.SetBlock(south.BlockId, At, new ItemStack(w.Stick));
            w.Acc.SetBlock(south.BlockId, At.SouthCopy(), new ItemStack(w.Stick));
            var be = w.At(At);

            // The hammer hard-locks a roof; a locked roof keeps its shape.
            Assert.True(w.Use(At, new ItemStack(w.Hammer)));
            Assert.True(be.HardLocked);
            // Info is overwritten through the tree to give a slope, 4 lower, that differs from
            // what the neighbours would give.
            be.FromTreeAttributes(Tree(be, t => t.SetBytes("Info", Vintagestory.API.Util.SerializerUtil.Serialize(new AutoSlopeInfo { Slope = 4, Placement = AutoSlopePlacement.Lower }))), w.W);
            // The command replies with an empty string and leaves the hard-locked frame at slope
            // 4.
            Assert.Equal("", host.RunServerLine("/vsroofing reconfigure 6", w.Player));
            Assert.Equal(4, be.Info.Slope);

            Assert.True(w.Use(At, new ItemStack(w.Hammer)));
            Assert.False(be.HardLocked);
            host.RunServerLine("/vsroofing reconfigure 6", w.Player);
            // After unlocking, the command recomputes the frame to match its southern neighbour:
            // slope 2, lower.
            Assert.Equal((2, AutoSlopePlacement.Lower), (be.Info.Slope, be.Info.Placement));

            // The player stands 3 blocks north of At: a radius of 3 still reaches it.
            be.FromTreeAttributes(Tree(be, t => t.SetBytes("Info", Vintagestory.API.Util.SerializerUtil.Serialize(new AutoSlopeInfo { Slope = 4, Placement = AutoSlopePlacement.Lower }))), w.W);
            Assert.Equal(4, be.Info.Slope);
            host.RunServerLine("/vsroofing reconfigure 3", w.Player);
            Assert.Equal((2, AutoSlopePlacement.Lower), (be.Info.Slope, be.Info.Placement));
        }

        /// <summary>
        /// Copies the entity's state into a fresh tree, with an optional edit, for round-trip
        /// checks or to force values back in through FromTreeAttributes.
        /// </summary>
        static TreeAttribute Tree(BlockEntity be, Action<TreeAttribute> change = null)
        {
            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            change?.Invoke(tree);
            return tree;
        }

        [Fact]
        public void ShiftClickingWithARoofMaterialAddsALayerThatBreakingTakesOffFirst()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            var be = w.At(At);

            // Too few, then the right amount of dry grass.
            Assert.False(w.Use(At, new ItemStack(w.Grass, 3), shift: true));
            Assert.True(w.Use(At, new ItemStack(w.Grass, 6), shift: true));
            Assert.Equal(("thatch", 2), (be.RoofVariant, w.Hand.StackSize));
            // The heat retention of 2 and the Plant material come from the thatch entry in the
            // roof attributes.
            Assert.Equal(2, be.GetRetention(BlockFacing.DOWN, EnumRetentionType.Heat));
            Assert.Equal(EnumBlockMaterial.Plant, be.GetBlockMaterial());

            // The first break takes off only the layer, drops its 4 grass, and leaves the frame
            // standing.
            w.Acc.BreakBlock(At, w.Player);
            Assert.IsType<RoofBlock>(w.Acc.GetBlock(At));
            Assert.Equal(("None", 4), (be.RoofVariant, Dropped(w, w.Grass)));

            // The second break removes the frame and drops the 2 sticks it cost.
            w.Acc.BreakBlock(At, w.Player);
            Assert.Equal(0, w.Acc.GetBlock(At).BlockId);
            Assert.Equal(2, Dropped(w, w.Stick));
        }

        [Fact]
        public void BreakingWithNoPlayerTakesOffTheLayerAndDropsItsMaterial()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            Assert.True(w.Use(At, new ItemStack(w.Grass, 4), shift: true));

            // A break with no player still takes off only the layer first and drops its material.
            w.Acc.BreakBlock(At, null);

            Assert.Equal(("None", 4), (w.At(At).RoofVariant, Dropped(w, w.Grass)));
        }

        [Fact]
        public void AMaterialWhoseRoofCannotTakeTheFramesSlopeIsRefused()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);

            Assert.False(w.Use(At, new ItemStack(w.Tile, 1), shift: true));
            // The refused tile stays in the hand, and no roof variant is set.
            Assert.Equal(("None", 1), (w.At(At).RoofVariant, w.Hand.StackSize));
        }

        [Fact]
        public void CtrlClickingWithABlockFillsTheFrameAsVoxelsThatCtrlBreakingTakesOut()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            var be = w.At(At);

            // A ctrl fill takes one plank from the stack of 3 and records its block id for the
            // voxels.
            Assert.True(w.Use(At, new ItemStack(w.Planks, 3), ctrl: true));
            Assert.NotEmpty(be.VoxelCuboids);
            Assert.Equal(new[] { w.Planks.BlockId }, be.BlockIds);
            Assert.Equal(2, w.Hand.StackSize);
            // A second fill is refused.
            Assert.False(w.Use(At, new ItemStack(w.Planks, 3), ctrl: true));

            // Breaking with ctrl held takes out only the fill, dropping its one plank and keeping
            // the frame.
            w.Player.Entity.Controls.CtrlKey = true;
            w.Acc.BreakBlock(At, w.Player);
            Assert.Empty(be.VoxelCuboids);
            Assert.Equal(1, Dropped(w, w.Planks));
            Assert.IsType<RoofBlock>(w.Acc.GetBlock(At));
        }

        [Fact]
        public void APlantGrowsOnlyOnASodRoofAndSnowSettlesDownTheColumnUntilShovelled()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            var be = w.At(At);

            // A flower is refused on a bare frame and accepted once sod is laid.
            Assert.False(w.Use(At, new ItemStack(w.Flower)));
            Assert.True(w.Use(At, new ItemStack(w.Soil, 1), shift: true));
            Assert.True(w.Use(At, new ItemStack(w.Flower)));
            Assert.Same(w.Flower, be.Plant.Collectible);
            // The break takes the plant first and drops it as one flower.
            w.Acc.BreakBlock(At, w.Player);
            Assert.Null(be.Plant);
            Assert.Equal(1, Dropped(w, w.Flower));

            var south = w.W.GetBlock(new AssetLocation("vsroofing:roof-south"));
            w.Acc.SetBlock(south.BlockId, At.UpCopy(), new ItemStack(w.Stick));
            // The lower frame refuses snow coverage from the game itself; its snow comes only from
            // the frame above.
            Assert.False(w.Roof.AllowSnowCoverage(w.W, At));
            // A snow level of 2.7 on the upper frame gives both frames a covered value of 2.
            w.Roof.PerformSnowLevelUpdate(w.Acc, At.UpCopy(), w.Roof, 2.7f);
            Assert.Equal((2, 2), (w.At(At.UpCopy()).SnowCovered, be.SnowCovered));

            // The shovel clears only the frame it is used on; the one above keeps its snow.
            Assert.True(w.Use(At, new ItemStack(w.Shovel)));
            Assert.Equal((2, 0), (w.At(At.UpCopy()).SnowCovered, be.SnowCovered));
        }

        [Fact]
        public void ARoofKeepsItsShapeFrameMaterialsPlantAndSnowThroughItsTree()
        {
            var w = Start();
            using var host = w.Host;
            var south = w.W.GetBlock(new AssetLocation("vsroofing:roof-south"));
            w.PlaceFrame(At);
            w.Acc.SetBlock(south.BlockId, At.SouthCopy(), new ItemStack(w.Stick));
            var be = w.At(At);
            w.Use(At, new ItemStack(w.Soil, 1), shift: true);
            w.Use(At, new ItemStack(w.Flower));
            // Snow is set directly, so the copy has a non-zero value to carry through.
            be.SnowCovered = 3;

            var copy = (AutoRoofEntity)w.W.ClassRegistry.CreateBlockEntity("vsroofing.AutoRoofEntity");
            // The copy is given the original's block before reading the tree.
            copy.Block = be.Block;
            copy.FromTreeAttributes(Tree(be), w.W);

            Assert.Equal(be.Info, copy.Info);
            Assert.Equal(be.RoofInfo, copy.RoofInfo);
            Assert.Equal((w.Stick, w.Rope), (copy.Frame, copy.Offhand.Collectible));
            // The sod layer comes back with its variant name and its single material, the soil.
            Assert.Equal(("sod", w.Soil), (copy.RoofVariant, copy.Materials.Single().Primary.Collectible));
            Assert.Equal((w.Flower.Id, 3), (copy.Plant.Id, copy.SnowCovered));
        }

        [Fact]
        public void FirewoodRunsItsFramePlacingBehaviourButLeavesCrouchClicksOnAFirepitAlone()
        {
            var w = Start();
            using var host = w.Host;
            // PatchedItemFirewood is made from its registered item class and given the PlaceFrame
            // behaviour, like sticks.
            var firewood = (Item)Activator.CreateInstance(host.Server.ClassRegistry.GetItemClass("vsroofing.PatchedItemFirewood"));
            firewood.Code = new AssetLocation("game:firewood");
            firewood.CollectibleBehaviors = new CollectibleBehavior[] { new CollectibleBehaviorPlaceFrame(firewood) };
            host.Server.WorldImpl.AddItem(firewood);

            w.PlaceFrame(At, new ItemStack(firewood, 4));
            Assert.Same(firewood, w.At(At).Frame);

            w.Acc.SetBlock(w.Firepit.BlockId, At.EastCopy());
            w.Player.Entity.Controls.ShiftKey = true;
            // The handling starts as PreventDefault; it is unchanged after the crouched click on
            // the firepit.
            var handling = EnumHandHandling.PreventDefault;
            firewood.OnHeldInteractStart(w.Hand, w.Player.Entity, new BlockSelection { Position = At.EastCopy(), Face = BlockFacing.UP }, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
        }

        [Fact]
        public void CtrlBreakingAFillOnTheClientSpawnsParticlesOfTheFillsColour()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            w.Use(At, new ItemStack(w.Planks, 1), ctrl: true);
            var cworld = host.Client.World;
            // The client's block gets the server's pick-block stack, so its entity carries the
            // same frame and fill.
            cworld.BlockAccessor.SetBlock(w.Acc.GetBlock(At).BlockId, At, w.Roof.OnPickBlock(w.W, At));
            var cplayer = ((IClientWorldAccessor)cworld).Player;
            cplayer.Entity.Controls.CtrlKey = true;

            cworld.BlockAccessor.BreakBlock(At, cplayer);
            // The broken fill spawns the mod's particle type, which the client world keeps as its
            // last particles.
            var particles = Assert.IsType<AutoRoofBlockBrokenParticleProps>(host.Client.WorldImpl.LastParticles);
            Assert.Equal(P091Planks.Colour, particles.GetRgbaColor(host.Client));
        }

        /// <summary>Planks whose texture colour is a known one.</summary>
        class P091Planks : Block
        {
            public const int Colour = 0x11223344;
            /// <summary>
            /// Returns the same colour for every position, face and index, so the particle colour
            /// can be compared exactly.
            /// </summary>
            public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1) => Colour;
        }

        [Fact]
        public void TheConfigFileIsWrittenWithItsDefaultsOrReadOnStart()
        {
            string File(GameHost h) => Path.Combine(h.DataPath, "ModConfig", "VSRoofingConfig.json");
            using (var host = Start().Host)
            {
                // On a first start the config file is written, with FallThroughFrames set to its
                // default of true.
                Assert.True(VSRoofingModSystem.Config.FallThroughFrames);
                Assert.True(System.IO.File.Exists(File(host)));
            }
            using var again = Start(h =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(File(h)));
                // The file is written before the second start, so the static Config reads false
                // from it.
                System.IO.File.WriteAllText(File(h), "{ \"FallThroughFrames\": false }");
            }).Host;
            Assert.False(VSRoofingModSystem.Config.FallThroughFrames);
        }

        [Fact]
        public void AnEmptyFrameCollidesOnlyOnItsEdgeBeamsAndACoveredOneIsSolidBelowAndDark()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            var roof = w.Acc.GetBlock(At);

            var beams = roof.GetCollisionBoxes(w.Acc, At);
            Assert.Equal(4, beams.Length);
            // Each of the 4 beam boxes is at most 0.125 thick in its smaller horizontal size, with
            // a little float tolerance.
            Assert.All(beams, b => Assert.True(Math.Min(b.XSize, b.ZSize) <= 0.125f + 1e-4f));
            Assert.False(roof.SideIsSolid(w.Acc, At, BlockFacing.DOWN.Index));
            Assert.Equal(0, w.At(At).LightAbsorption);

            w.Use(At, new ItemStack(w.Grass, 4), shift: true);
            var covered = roof.GetCollisionBoxes(w.Acc, At);
            // A covered frame has 2 boxes, each spanning the full block in one horizontal
            // direction. It is solid below and absorbs light at 99.
            Assert.Equal(2, covered.Length);
            Assert.All(covered, b => Assert.Equal(1f, Math.Max(b.XSize, b.ZSize), 3));
            Assert.True(roof.SideIsSolid(w.Acc, At, BlockFacing.DOWN.Index));
            Assert.Equal(99, w.At(At).LightAbsorption);

            // A covered roof darkens the blocks beside it, but not the one on its open (low) side.
            var sides = DispatchProxy.Create<IGeometryTester, P091Sides>();
            ((P091Sides)(object)sides).Be = w.At(At);
            Assert.Equal((true, false), (roof.DoEmitSideAo(sides, BlockFacing.EAST), roof.DoEmitSideAo(sides, BlockFacing.NORTH)));
        }

        public class P091Sides : DispatchProxy
        {
            public BlockEntity Be;
            /// <summary>
            /// The method and its arguments are ignored: every call returns Be.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => Be;
        }

        [Fact]
        public void APerpendicularRoofBehindMakesAnOuterCornerAndOpposedSlopesMeetInARidge()
        {
            var w = Start();
            using var host = w.Host;
            Block Side(string side) => w.W.GetBlock(new AssetLocation("vsroofing:roof-" + side));
            var ridge = new ItemStack(w.Stick);
            // The Ridge roof type on the stack makes the frame placed with it a ridge.
            ridge.Attributes.SetInt("vsroofing.roofType", (int)AutoRoofType.Ridge);

            w.Acc.SetBlock(Side("south").BlockId, At, new ItemStack(w.Stick));
            // An east-facing frame just south of a south-facing one turns the south one into an
            // outer corner facing east.
            w.Acc.SetBlock(Side("east").BlockId, At.SouthCopy(), new ItemStack(w.Stick));
            Assert.Equal(AutoSlopeCornerType.Outer, w.At(At).RoofCornerType);
            Assert.Equal("east", w.At(At).CornerInfo?.Direction);

            var top = At.EastCopy(5);
            w.Acc.SetBlock(Side("east").BlockId, top, ridge);
            w.Acc.SetBlock(Side("south").BlockId, top.NorthCopy(), new ItemStack(w.Stick));
            w.Acc.SetBlock(Side("north").BlockId, top.SouthCopy(), new ItemStack(w.Stick));
            var info = w.At(top).RidgeInfo;
            // The ridge has entries only for the north and south sides, where frames slope up to
            // it; the north one is the upper piece.
            Assert.Equal(new[] { true, false, true, false }, info.Select(i => i != null));
            Assert.Equal(AutoSlopePlacement.Upper, info[BlockFacing.NORTH.Index]?.Placement);

            // The ridge's sides and corner halves come back from its tree.
            var copy = (AutoRoofEntity)w.W.ClassRegistry.CreateBlockEntity("vsroofing.AutoRoofEntity");
            copy.Block = w.At(top).Block;
            copy.FromTreeAttributes(Tree(w.At(top)), w.W);
            // The ridge's side entries and its corner halves come back unchanged through the tree.
            Assert.Equal(info, copy.RidgeInfo);
            Assert.Equal(w.At(top).RidgeConnectInfo, copy.RidgeConnectInfo);
        }

        public class P091Recorder : DispatchProxy
        {
            public System.Collections.Generic.List<object[]> Calls = new();
            /// <summary>
            /// Logs the arguments of every call. It returns null for each call, and for
            /// TesselateShape it also writes a new MeshData to the out argument at index 2, so the
            /// caller has a mesh to add.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add(args);
                if (method.Name == nameof(ITesselatorAPI.TesselateShape)) args[2] = new MeshData();
                return null;
            }
        }

        [Fact]
        public void TheClientDrawsTheFrameBeamsThenTheMaterialLayerOfTheSlopesPlacement()
        {
            var w = Start();
            using var host = w.Host;
            var world = host.Client.World;
            world.BlockAccessor.SetBlock(world.GetBlock(new AssetLocation("vsroofing:roof-south")).BlockId, At, new ItemStack(world.GetItem(new AssetLocation("game:stick"))));
            var be = world.BlockAccessor.GetBlockEntity<AutoRoofEntity>(At);
            var mesher = DispatchProxy.Create<ITerrainMeshPool, P091Recorder>();
            var tesselator = DispatchProxy.Create<ITesselatorAPI, P091Recorder>();

            // A bare frame adds exactly one mesh, its beams.
            Assert.True(be.OnTesselation(mesher, tesselator));
            Assert.Single(((P091Recorder)(object)mesher).Calls);

            be.AddMaterial(new AutoRoofMaterialCollection { Primary = new ItemStack(world.GetItem(new AssetLocation("game:drygrass")), 4) });
            // The cached mesh is cleared so the next tesselation includes the new material layer.
            be.ClearMeshData();
            ((P091Recorder)(object)tesselator).Calls.Clear();
            Assert.True(be.OnTesselation(mesher, tesselator));
            var layer = ((P091Recorder)(object)tesselator).Calls.Last();
            Assert.Equal(new[] { "main/middle/*" }, layer[9]);
        }

        [Fact]
        public void AChiselClickOnTheClientCarvesTheSameVoxelOutOfTheServersFill()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            w.Use(At, new ItemStack(w.Planks, 1), ctrl: true);
            var server = w.At(At);
            var cworld = host.Client.World;
            // The client's copy is the server's roof as its tree reads.
            cworld.BlockAccessor.SetBlock(w.Acc.GetBlock(At).BlockId, At, w.Roof.OnPickBlock(w.W, At));
            var client = cworld.BlockAccessor.GetBlockEntity<AutoRoofEntity>(At);
            var before = server.VolumeRel;
            Assert.Equal(before, client.VolumeRel);
            Assert.Equal(server.sideAlmostSolid, client.sideAlmostSolid);
            var cplayer = ((IClientWorldAccessor)cworld).Player;
            var slot = cplayer.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(cworld.GetItem(new AssetLocation("game:chisel")));

            var handling = EnumHandHandling.NotHandled;
            // Selection box 0 is taken as the voxel the chisel hits.
            slot.Itemstack.Collectible.OnHeldAttackStart(slot, cplayer.Entity, new BlockSelection { Position = At, Face = BlockFacing.UP, SelectionBoxIndex = 0 }, null, ref handling);

            Assert.Equal(EnumHandHandling.PreventDefaultAction, handling);
            // One voxel, 1/4096 of the block's volume, is removed on the client and, through the
            // mod's own path, on the server too.
            Assert.Equal(before - 1 / 4096f, client.VolumeRel, 5);
            Assert.Equal(before - 1 / 4096f, server.VolumeRel, 5);
        }

        [Fact]
        public void TheOffhandBehaviourLetsItsItemIntoTheOffHand()
        {
            var w = Start();
            using var host = w.Host;
            var offhand = w.Player.InventoryManager.OffhandHotbarSlot;
            // TryPutInto returns how many items moved: grass moves none, and rope, which has the
            // Offhand behaviour, moves one.
            Assert.Equal(0, new DummySlot(new ItemStack(w.Grass)).TryPutInto(w.W, offhand));
            Assert.Equal(1, new DummySlot(new ItemStack(w.Rope)).TryPutInto(w.W, offhand));
            Assert.Same(w.Rope, offhand.Itemstack.Collectible);
        }

        [Fact]
        public void ASchematicKeepsTheFrameAndMaterialsByCodeAndFallsBackToAStickForAnUnknownFrame()
        {
            var w = Start();
            using var host = w.Host;
            w.PlaceFrame(At);
            var be = w.At(At);
            w.Use(At, new ItemStack(w.Grass, 4), shift: true);
            var blocks = new System.Collections.Generic.Dictionary<int, AssetLocation>();
            var items = new System.Collections.Generic.Dictionary<int, AssetLocation>();
            be.OnStoreCollectibleMappings(blocks, items);
            // Stored mappings record each material's code under its item id.
            Assert.Equal(new AssetLocation("game:drygrass"), items[w.Grass.Id]);

            // The frame's id now maps to an unknown code, so loading falls back to a stick frame
            // while the thatch layer stays.
            items[w.Stick.Id] = new AssetLocation("game:unknownframe");
            be.OnLoadCollectibleMappings(w.W, blocks, items, 0, false);
            Assert.Same(w.Stick, be.Frame);
            Assert.Equal("thatch", be.RoofVariant);
            items.Remove(w.Grass.Id);
            // Once the grass id has no mapping, the layer is dropped and the variant goes back to
            // "None".
            be.OnLoadCollectibleMappings(w.W, blocks, items, 0, false);
            Assert.Equal("None", be.RoofVariant);
        }

        [Fact]
        public void TheWrenchTurnsAFillOfLogsToTheNextOrientation()
        {
            var w = Start();
            using var host = w.Host;
            Block Log(string o) => host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:log-" + o), VariantStrict = { ["orientation"] = o } });
            var (ns, we) = (Log("ns"), Log("we"));
            var wrench = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:wrench"), Tool = EnumTool.Wrench });
            w.PlaceFrame(At);

            // With no fill the wrench does nothing. After a ctrl fill of the ns log it turns the
            // fill into the we log.
            Assert.False(w.Use(At, new ItemStack(wrench)));
            w.Use(At, new ItemStack(ns), ctrl: true);
            Assert.True(w.Use(At, new ItemStack(wrench)));
            Assert.Equal(new[] { we.BlockId }, w.At(At).BlockIds);
        }
    }
}
