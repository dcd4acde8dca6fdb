/*
 * Builds a client window for one companion's inventory and keeps it tied to the companion entity.
 * Opening the window subscribes to slot changes and composes a dialog with four slot grids over
 * the same inventory. Grid interactions become packets that SendInvPacket addresses to the
 * companion's entity id. While the window is open, every slot change calls
 * Companion.MarkShapeModified. Closing unsubscribes and lets each named grid run its own close
 * handling. Dispose unsubscribes again, so the handler stays detached even when the dialog is
 * disposed without being closed.
 */
using dravolor.src.common.entity;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog.entities.companions
{
    /// <summary>
    /// The inventory and the companion arrive separately and are never checked against each other.
    /// Packets go to Companion's entity id while the grids show inventoryIn, so both should come
    /// from the same companion for a slot edit to reach the inventory it shows.
    /// </summary>
    public class GuiDialogCompanionInventoryRM(
        InventoryBase inventoryIn, EntityCompanionRM companionIn, ICoreClientAPI capiIn) : GuiDialog(capiIn)
    {
        // -----------------------
        // Client State
        // -----------------------
        private EntityCompanionRM Companion = companionIn;
        /// <summary>
        /// All four grids and the SlotModified subscription use this one instance, so replacing it
        /// while the window is open would leave the handler on the old inventory.
        /// </summary>
        private InventoryBase CompanionInventory = inventoryIn;

        // -----------------------
        // Main Dialog Setup
        // -----------------------
        private void RunAllSetupDialogs()
        {
            // OnGuiOpened calls this on every open, so SingleComposer is rebuilt each time rather
            // than reused.
            SetupDialogMain();
        }

        private void SetupDialogMain()
        {
            // This inset is only a child of bgBounds for sizing, giving the background at least
            // 380 by 200 before the composed elements are added.
            ElementBounds insetBounds = ElementBounds
                .Fixed(0, 0, 380, 200);

            ElementBounds bgBounds = ElementBounds.Fill.WithFixedPadding(32);

            // With FitToChildren the background grows around its largest child plus the 32-pixel
            // padding.
            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(insetBounds);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            // These two offsets move the whole hand column left and up. For example, the main-hand
            // label lands at x 22-10=12, y 58-16=42.
            float gapInHorizontalLayoutOffset = -10;
            float gapInVerticalLayoutOffset = -16;

            // The main slot is at x 30-10-6=14, y 80-16=64, and the off-hand slot is at x
            // 90-10+6=86, y 64. The -6 and +6 spread the two hand slots 12 pixels further apart
            // than their labels.
            var mainHandTextBounds = ElementBounds
                .Fixed(22 + gapInHorizontalLayoutOffset, 
                    58 + gapInVerticalLayoutOffset, 
                    160, 16);

            // --- Main Inventory Slot ---
            ElementBounds mainInvSlot =
                ElementStdBounds.SlotGrid(EnumDialogArea.None, 30 + gapInHorizontalLayoutOffset - 6, 
                    80 + gapInVerticalLayoutOffset, 1, 1);

            var offHandTextBounds = ElementBounds
                .Fixed(94 + gapInHorizontalLayoutOffset, 
                    58 + gapInVerticalLayoutOffset, 160, 16);

            ElementBounds offInvSlot =
                ElementStdBounds.SlotGrid(EnumDialogArea.None, 90 + gapInHorizontalLayoutOffset + 6, 
                    80 + gapInVerticalLayoutOffset, 1, 1);

            // With the same offsets, the core label sits at (30, 128) and its slot at (50, 150),
            // below the two hand slots.
            var soulCoreTextBounds = ElementBounds
                .Fixed(40 + gapInHorizontalLayoutOffset, 
                    144 + gapInVerticalLayoutOffset, 190, 18);

            ElementBounds soulCoreInvSlot =
                ElementStdBounds.SlotGrid(EnumDialogArea.None, 60 + gapInHorizontalLayoutOffset, 
                    166 + gapInVerticalLayoutOffset, 1, 1);

            // A second pair of offsets moves the storage column, so the grid below starts at (188,
            // 48) and its inset at (172, 30).
            float textGapInHorizontalLayoutOffset = -12;
            float textGapInVerticalLayoutOffset = -4;

            ElementBounds textBounds = ElementBounds
                .Fixed(190 + textGapInHorizontalLayoutOffset, 
                    35 + textGapInVerticalLayoutOffset, 
                    120, 25);

            // The grid has 4 columns by 3 rows, which is exactly the 12 indices in storageSlots.
            ElementBounds bgBgSlotGridBounds =
                ElementStdBounds.SlotGrid(EnumDialogArea.None, 200 + textGapInHorizontalLayoutOffset, 
                    52 + textGapInVerticalLayoutOffset, 4, 3);

            // ---------------------------------------------------
            // Slot Arrays
            // ---------------------------------------------------
            var hotbarSlots = new[] { 0 };
            var slotsOffHand = new[] { 1 };
            var slotsAnimusCore = new[] { 2 };
            // The grids address the inventory by index: 0 is the main hand, 1 the off hand, 2 the
            // core and 4 to 15 storage. The inventory therefore needs at least 16 slots, and index
            // 3 is not placed in any grid of this dialog.
            var storageSlots = new[] { 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

            string invTitle = Lang.Get("dravolor:gui-companioninventory-title");

            // The composer key carries the entity id, so windows for different companions never
            // share a key. The grid names given below are the ones OnGuiClosed looks up, so they
            // must stay in step.
            SingleComposer = capi.Gui.CreateCompo(
                    "guidialogcompanioninventory_rm-" + Companion.EntityId.ToString(),
                    dialogBounds
                )
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(invTitle, OnTitleBarClose)
                .BeginChildElements(bgBounds)

                // ---------------------------------------------------
                // Frame: Hand Slots
                // ---------------------------------------------------
                .AddInset(ElementBounds.Fixed(0, 30, 150, 184), 4, 0.5f)

                // ---------------------------------------------------
                // Frame: Companion Storage
                // ---------------------------------------------------
                .AddInset(ElementBounds.Fixed(184 + textGapInHorizontalLayoutOffset,
                    34 + textGapInVerticalLayoutOffset, 234, 184), 4, 0f)
                .AddStaticText("Primary",
                    CairoFont.WhiteSmallishText().WithFontSize(16), mainHandTextBounds)
                .AddItemSlotGrid(
                    CompanionInventory,
                    SendInvPacket,
                    1,
                    hotbarSlots,
                    mainInvSlot,
                    "companion-mainhand")
                .AddStaticText("Offhand",
                    CairoFont.WhiteSmallishText().WithFontSize(16), offHandTextBounds)
                .AddItemSlotGrid(
                    CompanionInventory,
                    SendInvPacket,
                    1,
                    slotsOffHand,
                    offInvSlot,
                    "companion-offhand")
                .AddStaticText("Animus Core",
                    CairoFont.WhiteSmallishText().WithFontSize(16), soulCoreTextBounds)
                .AddItemSlotGrid(
                    CompanionInventory,
                    SendInvPacket,
                    1,
                    slotsAnimusCore,
                    soulCoreInvSlot,
                    "companion-animuscore")

                // ---------------------------------------------------
                // Frame: Companion Storage Grid
                // ---------------------------------------------------
                .AddItemSlotGrid(
                    CompanionInventory,
                    SendInvPacket,
                    4,
                    storageSlots,
                    bgBgSlotGridBounds,
                    "companioninventorystoragegrid_rm"
                )
                .EndChildElements()
                .Compose();
        }

        private void SendInvPacket(object packet)
        {
            // Each grid hands over the packet its slot interaction produced, and it is sent as an
            // entity packet to this companion's id.
            capi.Network.SendEntityPacket(Companion.EntityId, packet);
        }

        private void OnInventorySlotModified(int slotID)
        {
            // The slot id is ignored, so a change to any slot, including storage, triggers the
            // call.
            Companion.MarkShapeModified();
        }

        // --------------------
        // Close Events
        // --------------------
        private void OnTitleBarClose()
        {
            // TryClose goes through the normal close path, which ends in OnGuiClosed.
            TryClose();
        }

        public override void OnGuiOpened()
        {
            base.OnGuiOpened();

            // This subscription is paired with the removals in OnGuiClosed and Dispose. Removing a
            // handler that is not attached does nothing for a standard C# event, so removing it
            // twice is harmless.
            CompanionInventory.SlotModified += OnInventorySlotModified;

            RunAllSetupDialogs();
        }

        public override void OnGuiClosed()
        {
            CompanionInventory.SlotModified -= OnInventorySlotModified;

            // SingleComposer is only set once the window has opened and composed, so this guards a
            // close that comes before that.
            if (SingleComposer != null)
            {
                // Each grid gets its close handling before base.OnGuiClosed runs. The names must
                // match those used in SetupDialogMain, and the null-conditional skips any name
                // that has no grid.
                SingleComposer.GetSlotGrid("companion-mainhand")?.OnGuiClosed(capi);
                SingleComposer.GetSlotGrid("companion-offhand")?.OnGuiClosed(capi);
                SingleComposer.GetSlotGrid("companion-animuscore")?.OnGuiClosed(capi);
                SingleComposer.GetSlotGrid("companion-soulplating")?.OnGuiClosed(capi);
                SingleComposer.GetSlotGrid("companioninventorystoragegrid_rm")?.OnGuiClosed(capi);
            }

            base.OnGuiClosed();
        }

        public override void Dispose()
        {
            // Disposal can happen without OnGuiClosed, so the handler is removed here as well.
            CompanionInventory.SlotModified -= OnInventorySlotModified;
            base.Dispose();
        }

        // --------------------
        // GUI Props
        // --------------------
        public override string ToggleKeyCombinationCode => null;
    }
}
