/*
 * Drives the window storage mod's blocks and block entities through a headless server and client
 * host. Each test registers a window kind's unlit and lit variants, places the unlit one at a
 * fixed position and interacts with it through `OnBlockInteractStart`. Sneak-clicks toggle the
 * window open, and plain clicks move one item between the hand and the slot picked by the
 * selection box index. Items that give light swap in the lit variant. The tests then check food
 * spoilage multipliers, rain and wind sound volumes and ranges, client animations, config clamping
 * and the info text. Private state such as `isOpen`, `animUtil` and `tfMatrices` is read through
 * reflection, so renaming those fields breaks these tests.
 */
using System.Collections.Generic;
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

namespace Tests.P098
{
    public class P098WindowStorageTests
    {
        /// <summary>
        /// Every placement and interaction in these tests uses this one position.
        /// </summary>
        static readonly BlockPos At = new BlockPos(200, 60, 200);

        /// <summary>
        /// When a config string is given, it is written to `ModConfig/windowstorageconfig.json`
        /// under the host's data path before the mod starts, so the mod loads it. Passing null
        /// leaves the default config in place.
        /// </summary>
        static GameHost Start(string config = null) => TestHost.Start(typeof(WindowStorageMod), "098_windowstorage", host =>
        {
            if (config == null) return;
            Directory.CreateDirectory(Path.Combine(host.DataPath, "ModConfig"));
            File.WriteAllText(Path.Combine(host.DataPath, "ModConfig", "windowstorageconfig.json"), config);
        });

        /// <summary>Adds a window kind's unlit and lit variants to one side's world and places the unlit one.</summary>
        static BlockEntityMoldRack Place(WorldImpl world, string kind = "sliding")
        {
            // Both variants must exist, because placing a light item swaps the block to the lit
            // code. The entity class is built from the kind, so "hopper" gives
            // `BEWindowStorageHopper`.
            foreach (var state in new[] { "unlit", "lit" })
                world.AddBlock(new BlockWindowStorage
                {
                    Code = new AssetLocation("windowstorage", "window-" + kind + "-" + state),
                    VariantStrict = new Dictionary<string, string> { ["kind"] = kind, ["state"] = state },
                    EntityClass = "BEWindowStorage" + char.ToUpper(kind[0]) + kind.Substring(1),
                    Shape = new CompositeShape()
                });
            world.BlockAccessor.SetBlock(world.GetBlock(new AssetLocation("windowstorage", "window-" + kind + "-unlit")).BlockId, At);
            // The block entity is returned as `BlockEntityMoldRack`, the type every kind's entity
            // can be cast to.
            return (BlockEntityMoldRack)world.BlockAccessor.GetBlockEntity(At);
        }

        /// <summary>
        /// The sneak flag is set on the player's controls before the block handles the click,
        /// because sneak-clicks toggle the window and plain clicks move items. The box index picks
        /// the slot.
        /// </summary>
        static bool Interact(IWorldAccessor world, IPlayer player, int box, bool sneak = false)
        {
            player.Entity.Controls.Sneak = sneak;
            return world.BlockAccessor.GetBlock(At).OnBlockInteractStart(world, player, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = box });
        }

        /// <summary>
        /// Reads the private `isOpen` field by name. This throws if the field is renamed or
        /// missing.
        /// </summary>
        static bool IsOpen(BlockEntity be) => (bool)be.GetType().GetField("isOpen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(be);

        [Fact]
        public void P098ItemsGoInAndOutAndALightItemLightsAnOpenWindowThatStaysOpen()
        {
            using var host = Start();
            Place(host.Server.WorldImpl);
            var player = host.Join("Player");
            // The window is opened first, so the torch goes into an open window.
            Assert.True(Interact(host.Server.World, player, 0, sneak: true));
            // A nonzero `LightHsv` is what makes the torch count as a light source.
            var torch = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:torch"), LightHsv = new byte[] { 4, 2, 14 } });
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(torch, 2);

            // One torch out of the stack of two moves into slot 3. This swaps the block to its lit
            // variant, so the block entity is fetched again afterwards.
            Assert.True(Interact(host.Server.World, player, 3));
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            Assert.Equal("window-sliding-lit", host.Server.World.BlockAccessor.GetBlock(At).Code.Path);
            var lit = (BEWindowStorageSliding)host.Server.World.BlockAccessor.GetBlockEntity(At);
            Assert.Equal("game:torch", lit.Inventory[3].Itemstack.Collectible.Code.ToString());
            // The swap to the lit variant keeps the window open.
            Assert.True(lit.IsOpenDebug);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // A click with an empty hand takes the torch back, and the block returns to its unlit
            // variant.
            Assert.True(Interact(host.Server.World, player, 3));
            Assert.Equal("window-sliding-unlit", host.Server.World.BlockAccessor.GetBlock(At).Code.Path);
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
        }

        [Theory]
        [InlineData("sliding", "slideopen")]
        [InlineData("hopper", "open")]
        [InlineData("awning", "swingopen")]
        public void P098SneakClickOpensEachKindWhichSpoilsFoodFasterAndAnimatesOnTheClient(string kind, string openAnimation)
        {
            using var host = Start();
            var be = Place(host.Server.WorldImpl, kind);
            var player = host.Join("Player");
            var bread = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bread") });
            be.Inventory[0].Itemstack = new ItemStack(bread, 1);

            // Bread in a closed window perishes at 0.8 times the normal rate. Opened, the rate
            // becomes 1.2, while drying stays at 1.
            Assert.Equal(0.8f, bread.GetTransitionRateMul(host.Server.World, be.Inventory[0], EnumTransitionType.Perish), 3);
            Assert.True(Interact(host.Server.World, player, 0, sneak: true));
            Assert.True(IsOpen(be));
            Assert.Contains("game:sounds/effect/swoosh.ogg", host.Server.WorldImpl.Sounds);
            Assert.Equal(1.2f, bread.GetTransitionRateMul(host.Server.World, be.Inventory[0], EnumTransitionType.Perish), 3);
            Assert.Equal(1f, bread.GetTransitionRateMul(host.Server.World, be.Inventory[0], EnumTransitionType.Dry), 3);
            Assert.True(Interact(host.Server.World, player, 0, sneak: true));
            Assert.False(IsOpen(be));

            // The client world gets its own placement, because animation state exists only on the
            // client side.
            var cbe = Place(host.Client.WorldImpl, kind);
            Assert.True(Interact(host.Client.World, host.Client.WorldImpl.Player, 0, sneak: true));
            var anim = (BlockEntityAnimationUtil)cbe.GetType().GetField("animUtil", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cbe);
            Assert.Equal(new[] { openAnimation }, anim.activeAnimationsByAnimCode.Keys);
            var places = (float[][])typeof(BlockEntityDisplay).GetField("tfMatrices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cbe);
            // The display keeps one transform matrix per item position, and this block has seven
            // of them.
            Assert.Equal(7, places.Length);
        }

        [Fact]
        public void P098RainAndWindAreHeardLessThroughAClosedWindow()
        {
            using var host = Start();
            var accessor = host.Client.WorldImpl.BlockAccessorImpl;
            accessor.Climate.Rainfall = 0.5f;
            accessor.Climate.Temperature = 10;
            accessor.WindSpeed = new Vec3d(0.1, 0, 0);
            var be = (BEWindowStorageSliding)Place(host.Client.WorldImpl);

            host.Tick(100);
            // Takes the volume of the most recently loaded sound at that location that is still
            // playing.
            float Volume(string sound) => host.Client.WorldImpl.LoadedSounds.Last(s => s.Params.Location.ToString() == sound && s.IsPlaying).Params.Volume;
            // Closed: rain 1.0 × 0.5 (closed) × 0.5 (rainfall); wind 0.8 × 0.1 (closed) × 0.3 (speed 0.1 × 3).
            Assert.Equal(0.25f, Volume("game:sounds/environment/rainwindow"), 3);
            Assert.Equal(0.024f, Volume("windowstorage:sounds/wind-window"), 3);

            be.ToggleOpen();
            host.Tick(100);
            // With the window open, the closed-window factors drop out: rain gives 1.0 × 0.5 =
            // 0.5, and wind gives 0.8 × 0.3 = 0.24.
            Assert.Equal(0.5f, Volume("game:sounds/environment/rainwindow"), 3);
            Assert.Equal(0.24f, Volume("windowstorage:sounds/wind-window"), 3);

            accessor.Climate.Rainfall = 0;
            host.Tick(100);
            // With no rainfall, the rain sound stops playing.
            Assert.DoesNotContain(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.ToString() == "game:sounds/environment/rainwindow" && s.IsPlaying);
        }

        [Theory]
        [InlineData("sliding")]
        [InlineData("hopper")]
        [InlineData("awning")]
        public void P098OpeningInRainWidensTheRainRangeAndADisabledWindStaysSilent(string kind)
        {
            // `EnableWindSound` is set to false, so the wind sound must never even load.
            using var host = Start("{ \"EnableWindSound\": false }");
            var accessor = host.Client.WorldImpl.BlockAccessorImpl;
            accessor.Climate.Rainfall = 0.5f;
            accessor.Climate.Temperature = 10;
            accessor.WindSpeed = new Vec3d(0.1, 0, 0);
            host.Join("Player");
            Place(host.Client.WorldImpl, kind);
            host.Tick(100);
            Assert.True(Interact(host.Client.World, host.Client.WorldImpl.Player, 0, sneak: true));
            host.Tick(100);

            var sounds = host.Client.WorldImpl.LoadedSounds;
            // Opening the window in rain sets the rain sound's range to the configured
            // `RainSoundRange`.
            Assert.Equal(WindowStorageConfig.Current.RainSoundRange, sounds.Last(s => s.Params.Location.ToString() == "game:sounds/environment/rainwindow" && s.IsPlaying).Params.Range);
            Assert.DoesNotContain(sounds, s => s.Params.Location.ToString() == "windowstorage:sounds/wind-window");
        }

        [Theory]
        [InlineData("sliding", "slideopen")]
        [InlineData("hopper", "open")]
        [InlineData("awning", "swingopen")]
        public void P098AnOpenStateSyncedFromTheServerAnimatesTheClient(string kind, string openAnimation)
        {
            using var host = Start();
            var cbe = Place(host.Client.WorldImpl, kind);
            var tree = new Vintagestory.API.Datastructures.TreeAttribute();
            cbe.ToTreeAttributes(tree);
            // This mimics a sync from the server: the entity's own saved tree is loaded back with
            // `isOpen` flipped to true. The test expects loading alone to start the kind's open
            // animation.
            tree.SetBool("isOpen", true);
            cbe.FromTreeAttributes(tree, host.Client.World);

            Assert.True(IsOpen(cbe));
            var anim = (BlockEntityAnimationUtil)cbe.GetType().GetField("animUtil", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cbe);
            Assert.Equal(new[] { openAnimation }, anim.activeAnimationsByAnimCode.Keys);
        }

        [Fact]
        public void P098ConfigIsClampedAndTheInfoShowsStateAndRate()
        {
            // `AnimationSpeed` 0 is clamped to 0.1. A closed perish rate of 0.5 is shown as "2x
            // slower" (1 / 0.5).
            using var host = Start("{ \"PerishRateClosed\": 0.5, \"PerishRateOpen\": 1.004, \"AnimationSpeed\": 0 }");
            Assert.Equal(0.1f, WindowStorageConfig.Current.AnimationSpeed);
            var be = Place(host.Server.WorldImpl, "hopper");

            var info = new StringBuilder();
            be.GetBlockInfo(null, info);
            Assert.Equal("Hopper: Closed\nStored food perishes 2x slower\n", info.ToString().Replace("\r", ""));
            ((BEWindowStorageHopper)be).ToggleOpen();
            info.Clear();
            be.GetBlockInfo(null, info);
            // With an open rate of 1.004, the open info shows only the state line.
            Assert.Equal("Hopper: Open\n", info.ToString().Replace("\r", ""));
        }

        [Fact]
        public void P098AWindowEntityWithoutItsBlockIsClearedOnTheClient()
        {
            using var host = Start();
            // This block entity is spawned with no window block under it. After 50 client ticks it
            // is gone.
            host.Client.WorldImpl.BlockAccessor.SpawnBlockEntity("BEWindowStorageAwning", At);
            Assert.NotNull(host.Client.World.BlockAccessor.GetBlockEntity(At));
            host.Tick(50);
            Assert.Null(host.Client.World.BlockAccessor.GetBlockEntity(At));
        }
    }
}
