/*
 * Tests a mod that gives each player a one-slot trash inventory and a HUD showing it. Trash finds
 * the inventory by "trashslot-" plus the player's UID. Sticks registers a stick item on the given
 * side and makes a stack of it. The tests cover the startup log lines, the inventory's shape, the
 * HUD's composition and its refusal to close, destruction of the mouse remainder on the server,
 * and the refusal of automatic moves on the client.
 */
using System;
using System.Linq;
using FenveZo.src;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P074
{
    public class P074TrashSlotTests
    {
        static GameHost Start() => TestHost.Start(typeof(FenveZoModSystem), "074_FenveZosrc");

        static InventoryBase Trash(IPlayer player) => (InventoryBase)player.InventoryManager.Inventories["trashslot-" + player.PlayerUID];

        static ItemStack Sticks(CoreAPIBase api, int n) => new ItemStack(api.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") }), n);

        [Fact]
        public void StartLogsItsGreetingOnEachSideThroughTheSidesLogger()
        {
            using var host = Start();
            // The server line must carry the "[Event]" tag; the client line is only checked for
            // its greeting text.
            Assert.Contains(host.Server.LoggerImpl.Lines, l => l.Contains("[Event]") && l.Contains("Hello from template mod server side"));
            Assert.Contains(host.Client.LoggerImpl.Lines, l => l.Contains("Hello from template mod client side"));
        }

        [Fact]
        public void JoiningGivesThePlayerAnOpenedOneSlotTrashInventory()
        {
            using var host = Start();
            var sp = host.Join("Ann");
            var trash = Trash(sp);
            Assert.Equal("trashslot", trash.ClassName);
            Assert.Single(trash);
            Assert.True(trash.HasOpened(sp));
            // The inventory holds one slot, so the indexer throws for index 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => trash[1]);
        }

        [Fact]
        public void TrashSlotHudIsComposedRightOfTheHotbarAndStaysOpen()
        {
            using var host = Start();
            host.Join("Ann");
            var hud = host.Client.Gui.LoadedGuis.OfType<TrashSlotGui>().Single();
            Assert.True(hud.IsOpened());
            var composer = hud.Composers["trashslot"];
            Assert.True(composer.Composed);
            // Keyboard control is turned off on the HUD's grid, and the grid shows the same
            // inventory object as the client player's trash.
            Assert.False(composer.GetSlotGrid("trashslotgrid").KeyboardControlEnabled);
            Assert.Same(Trash(host.Client.WorldImpl.Player), composer.GetSlotGrid("trashslotgrid").inventory);
            // The empty slot's trash-can icon is the part's own asset.
            var icon = (Vintagestory.API.Client.LoadedTexture)typeof(TrashSlotGui).GetField("mBgTexture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hud);
            Assert.NotEqual(0, icon.TextureId);

            // TryClose is refused, and a render frame afterwards still leaves the HUD open.
            Assert.False(hud.TryClose());
            hud.OnRenderGUI(0.05f);
            Assert.True(hud.IsOpened());
        }

        [Fact]
        public void PuttingItemsInOnTheServerDestroysWhatTheMouseStillHolds()
        {
            using var host = Start();
            var sp = host.Join("Ann");
            var mouse = sp.InventoryManager.MouseItemSlot;
            mouse.Itemstack = Sticks(host.Server, 5);

            // Moving 3 of 5 sticks reports 3 moved. The 2 sticks left on the mouse are destroyed
            // as well, so the mouse slot ends empty while the trash holds only 3.
            Assert.Equal(3, mouse.TryPutInto(host.Server.World, Trash(sp)[0], 3));
            Assert.Null(mouse.Itemstack);
            Assert.Equal(3, Trash(sp)[0].StackSize);
        }

        [Fact]
        public void ClientCopyKeepsTheMouseStackAndAutomaticMovesAreRefused()
        {
            using var host = Start();
            host.Join("Ann");
            var cp = host.Client.WorldImpl.Player;
            var mouse = cp.InventoryManager.MouseItemSlot;
            mouse.Itemstack = Sticks(host.Client, 5);
            // The same move on the client leaves the remaining 2 sticks on the mouse.
            mouse.TryPutInto(host.Client.World, Trash(cp)[0], 3);
            Assert.Equal(2, mouse.StackSize);

            var trash = Trash(cp);
            // Automatic pushes and best-slot searches both find no slot, the latter with weight 0,
            // so shift-moves never land in the trash.
            Assert.Null(trash.GetAutoPushIntoSlot(BlockFacing.UP, mouse));
            var best = trash.GetBestSuitedSlot(mouse, (ItemStackMoveOperation)null);
            Assert.Null(best.slot);
            Assert.Equal(0, best.weight);
        }
    }
}
