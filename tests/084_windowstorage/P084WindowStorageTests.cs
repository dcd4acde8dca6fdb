/*
 * Tests the pane storage rack mod through a test host. Start can write a config JSON into the
 * host's ModConfig folder from its setup callback. Place registers the rack block in two states,
 * unlit and lit, places the unlit one at a fixed position and returns its block entity. The tests
 * then use block interaction, the entity's inventory and info text, the static config,
 * climate-driven rain sound, display transform matrices and client-side cleanup. Interact reads
 * whatever block is at that position, so Place must run first, and each test disposes its host
 * with using.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using windowstorage;
using Xunit;
using PaneConfig = VanillaPaneStorage.src.block.VanillaPaneStorageConfig;

namespace Tests.P084
{
    public class P084WindowStorageTests
    {
        /// <summary>
        /// Every test places at, interacts with and aims at this one position, so one rack per host
        /// is assumed.
        /// </summary>
        static readonly BlockPos At = new BlockPos(100, 50, 100);

        /// <summary>
        /// With a null config the callback writes nothing, and the config test expects the mod to
        /// create the file itself.
        /// </summary>
        static GameHost Start(string config = null) => TestHost.Start(typeof(VanillaPaneStorageMod), "084_windowstorage", host =>
        {
            if (config == null) return;
            // File.WriteAllText does not create folders, so ModConfig has to exist first.
            Directory.CreateDirectory(Path.Combine(host.DataPath, "ModConfig"));
            File.WriteAllText(Path.Combine(host.DataPath, "ModConfig", "vanillapanestorageconfig.json"), config);
        });

        /// <summary>Adds the rack's unlit and lit variants to one side's world and places the unlit one; a selection box per slot
        /// stands side by side along the rack, as its block type gives them.</summary>
        static BEVanillaPaneStorage Place(WorldImpl world, float rotateY = 0)
        {
            // Seven boxes, each 0.12 wide in x and adjacent with no gap, spanning the full height
            // and depth: box 0 covers x 0.08 to 0.20, box 1 covers 0.20 to 0.32, and box 6 covers
            // 0.80 to 0.92.
            var boxes = Enumerable.Range(0, 7).Select(i => new Cuboidf(0.08f + 0.12f * i, 0, 0, 0.2f + 0.12f * i, 1, 1)).ToArray();
            // Both states get the same rotation and boxes, so swapping between them keeps slot
            // positions; only the unlit one is placed.
            foreach (var state in new[] { "unlit", "lit" })
                world.AddBlock(new BlockVanillaPaneStorage { Code = new AssetLocation("084_windowstorage", "panerack-" + state + "-north"), EntityClass = "BEVanillaPaneStorage", Shape = new CompositeShape { rotateY = rotateY }, SelectionBoxes = boxes });
            // The block's EntityClass makes placement create the rack entity, which the next line
            // fetches and casts.
            world.BlockAccessor.SetBlock(world.GetBlock(new AssetLocation("084_windowstorage", "panerack-unlit-north")).BlockId, At);
            return (BEVanillaPaneStorage)world.BlockAccessor.GetBlockEntity(At);
        }

        static bool Interact(GameHost host, IPlayer player, int box)
        {
            // A copy is passed so that anything the handler does to the selection's position
            // cannot move the shared At.
            var sel = new BlockSelection { Position = At.Copy(), SelectionBoxIndex = box };
            // The block is looked up at call time, so after a lit or unlit swap the new state
            // handles the call; the returned bool is whether the rack took the interaction.
            return host.Server.World.BlockAccessor.GetBlock(At).OnBlockInteractStart(host.Server.World, player, sel);
        }

        [Fact]
        public void P084HeldItemGoesIntoTheChosenSlotOneAtATimeAndEmptyHandTakesItBack()
        {
            using var host = Start();
            var be = Place(host.Server.WorldImpl);
            var player = host.Join("Player");
            var bread = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bread") });
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(bread, 3);

            // Only one of the three breads goes into box 2's slot.
            Assert.True(Interact(host, player, 2));
            Assert.Equal(1, be.Inventory[2].StackSize);
            Assert.Equal(2, player.InventoryManager.ActiveHotbarSlot.StackSize);
            Assert.False(Interact(host, player, 2));   // the slot holds one item only
            // A successful placement plays the build sound.
            Assert.Contains("game:sounds/player/build", host.Server.WorldImpl.Sounds);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // An empty hand on an occupied slot takes the item back, and the call still reports
            // success.
            Assert.True(Interact(host, player, 2));
            Assert.True(be.Inventory[2].Empty);
            Assert.False(Interact(host, player, 7));   // no such selection box
        }

        [Fact]
        public void P084ALightItemSwapsToTheLitVariantKeepingTheItems()
        {
            using var host = Start();
            Place(host.Server.WorldImpl);
            var player = host.Join("Player");
            // LightHsv is set so that the item counts as a light source when the rack decides
            // between states.
            var torch = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:torch"), LightHsv = new byte[] { 4, 2, 14 } });
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(torch, 1);

            Assert.True(Interact(host, player, 0));
            Assert.Equal("panerack-lit-north", host.Server.World.BlockAccessor.GetBlock(At).Code.Path);
            // The entity is fetched again because the state swap replaces the block; the torch in
            // slot 0 shows that the inventory moved across.
            var lit = (BEVanillaPaneStorage)host.Server.World.BlockAccessor.GetBlockEntity(At);
            Assert.Equal("game:torch", lit.Inventory[0].Itemstack.Collectible.Code.ToString());

            // The only torch is now on the rack, so the hand is empty: this interaction takes the
            // torch back and the rack returns to unlit.
            Assert.True(Interact(host, player, 0));
            Assert.Equal("panerack-unlit-north", host.Server.World.BlockAccessor.GetBlock(At).Code.Path);
        }

        [Fact]
        public void P084StoredFoodPerishesAtTheConfiguredRateAndTheInfoSaysSo()
        {
            using var host = Start();
            host.Join("Player");
            // This test runs on the client world, where both the info text and the transition rate
            // are read.
            var world = host.Client.WorldImpl;
            var be = Place(world);
            var bread = world.AddItem(new Item { Code = new AssetLocation("game:bread") });
            be.Inventory[1].Itemstack = new ItemStack(bread, 1);

            // A perish multiplier of 0.8 leaves drying untouched at 1, and the info text words it
            // as 1 / 0.8 = 1.25 times slower.
            Assert.Equal(0.8f, bread.GetTransitionRateMul(world, be.Inventory[1], EnumTransitionType.Perish), 3);
            Assert.Equal(1f, bread.GetTransitionRateMul(world, be.Inventory[1], EnumTransitionType.Dry), 3);

            // The player looks at the rack's second slot from the south.
            TestHost.Aim(host, new Vec3d(At.X + 0.26, At.Y + 0.5, At.Z + 1), new Vec3d(At.X + 0.26, At.Y + 0.5, At.Z + 3));
            // The aimed x offset 0.26 lies in box 1, which spans 0.20 to 0.32, so the info names
            // the bread in slot 1.
            var info = new StringBuilder();
            be.GetBlockInfo(world.Player, info);
            // Lines are split on newlines, with blanks dropped and whitespace trimmed, and exactly
            // the rate line followed by the item must remain.
            Assert.Equal(new[] { "Stored food perishes 1.25x slower", "game:bread" }, info.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()));
        }

        [Fact]
        public void P084ConfigIsWrittenWhenMissingAndClampedWhenRead()
        {
            // The first host gets no config, so the file must exist after startup.
            using (var host = Start())
                Assert.True(File.Exists(Path.Combine(host.DataPath, "ModConfig", "vanillapanestorageconfig.json")));
            // Every value is out of range: PerishRate 50 is capped at 10, volume -1 is raised to 0
            // and range 100 is capped at 64.
            using (Start("{ \"PerishRate\": 50, \"RainSoundVolume\": -1, \"RainSoundRange\": 100 }"))
            {
                // PaneConfig.Current is static, so it is read while the second host is still
                // alive.
                Assert.Equal(10f, PaneConfig.Current.PerishRate);
                Assert.Equal(0f, PaneConfig.Current.RainSoundVolume);
                Assert.Equal(64f, PaneConfig.Current.RainSoundRange);
            }
        }

        [Fact]
        public void P084RainOnTheRackPlaysTheWindowSoundByRainfallAndStopsWhenItFreezes()
        {
            using var host = Start();
            var climate = host.Client.WorldImpl.BlockAccessorImpl.Climate;
            climate.Rainfall = 0.5f;
            climate.Temperature = 10;
            Place(host.Client.WorldImpl);

            // With rainfall 0.5 and a temperature above freezing, ticking produces exactly one
            // loaded sound, played at volume 0.3.
            host.Tick(100);
            var sound = host.Client.WorldImpl.LoadedSounds.Single();
            Assert.Equal("game:sounds/environment/rainwindow", sound.Params.Location.ToString());
            Assert.True(sound.IsPlaying);
            Assert.Equal(0.3f, sound.Params.Volume, 3);

            // At temperature 2 the rain counts as frozen, and the sound is disposed rather than
            // just paused.
            climate.Temperature = 2;
            host.Tick(100);
            Assert.True(sound.IsDisposed);
        }

        [Fact]
        public void P084SevenItemPlacesAlongTheRackTurnWithTheBlock()
        {
            using var host = Start();
            var be = Place(host.Client.WorldImpl, rotateY: 180);
            // Reads the display base class's private per-slot transform array; elements 12 and 14
            // of each 4x4 matrix are its x and z translation.
            var matrices = (float[][])typeof(BlockEntityDisplay).GetField("tfMatrices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(be);
            Assert.Equal(7, matrices.Length);
            // The last place sits at x 0.357, z 0.28; half a turn about the block's centre moves it to 0.643, 0.72.
            Assert.Equal(0.643f, matrices[6][12], 3);
            Assert.Equal(0.72f, matrices[6][14], 3);
        }

        [Fact]
        public void P084ARackEntityWithoutItsBlockIsClearedOnTheClient()
        {
            using var host = Start();
            // The entity is spawned on the client with no rack block under it, and a few ticks
            // later it has been removed.
            host.Client.WorldImpl.BlockAccessor.SpawnBlockEntity("BEVanillaPaneStorage", At);
            Assert.NotNull(host.Client.World.BlockAccessor.GetBlockEntity(At));
            host.Tick(50);
            Assert.Null(host.Client.World.BlockAccessor.GetBlockEntity(At));
        }
    }
}
