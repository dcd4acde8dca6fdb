// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The hotbar HUD of the own player: one row of its hotbar slots, composed under "hotbar" at the bottom of the screen.</summary>
    public class HudHotbar : HudElement
    {
        public override string ToggleKeyCombinationCode => null;

        public HudHotbar(ICoreClientAPI capi) : base(capi)
        {
            var hotbar = capi.World.Player.InventoryManager.GetHotbarInventory();
            var grid = ElementStdBounds.SlotGrid(EnumDialogArea.None, 0, 0, 10, 1);
            var bounds = ElementBounds.Fixed(EnumDialogArea.CenterBottom, 0, 0, grid.fixedWidth, grid.fixedHeight);
            Composers["hotbar"] = capi.Gui.CreateCompo("inventory-hotbar", bounds)
                .AddItemSlotGrid(hotbar, p => capi.Network.SendPacketClient(p), 10, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, grid, "slots")
                .Compose();
            TryOpen();
        }

        public override bool TryClose() => false;

        /// <summary>The wheel moves the active hotbar slot one slot a notch, round the ten slots.</summary>
        public override void OnMouseWheel(MouseWheelEventArgs args)
        {
            var inv = capi.World.Player.InventoryManager;
            inv.ActiveHotbarSlotNumber = ((inv.ActiveHotbarSlotNumber - System.Math.Sign(args.delta)) % 10 + 10) % 10;
            args.SetHandled(true);
        }

        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);
            renderGear(deltaTime);
        }

        /// <summary>Draws the temporal gear beside the hotbar.</summary>
        private void renderGear(float dt)
        {
            capi.Render.Render2DTexture(capi.Render.GetOrLoadTexture(new AssetLocation("textures/gui/temporalgear.png")), capi.Render.FrameWidth / 2f, capi.Render.FrameHeight - 100, 64, 64);
        }
    }
}
