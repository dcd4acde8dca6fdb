/*
 * Lets a player holding a charged essence core pick a spell school from a drop-down and save it to
 * that core. The constructor reads the held item's code path to fill matching code and label
 * arrays. ComposeGuis builds the main window with the drop-down and confirm button, and
 * ComposeGuisData builds an overlay composer attached to that window. While the dialog is open, a
 * 500 ms tick and each 3D frame close it once the player stops holding the core. Confirming sends
 * the chosen school over the client network channel and also writes it into the held stack's
 * attributes.
 */
using System;
using Cairo;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.client.dialog;

public class GuiDialogEssenceCoreRM : GuiDialogGeneric
{
    private readonly EntityPlayer Player;
    /// <summary>
    /// The stack the dialog was opened for; its Item is compared with the right-hand stack to
    /// decide whether the dialog stays open and whether confirm may save.
    /// </summary>
    private readonly ItemStack NameChanger;

    private string defaultselectedchange;
    /// <summary>
    /// School code that confirm sends; it starts at codes[0] and is replaced by each drop-down
    /// pick.
    /// </summary>
    private string selectedchange { get; set; }
    /// <summary>
    /// Translated labels, paired by index with the ESpellSchool names in codes; the drop-down
    /// matches them by position.
    /// </summary>
    private string[] values { get; set; }
    private string[] codes { get; set; }

    /// <summary>
    /// Only tab 0 adds content in ComposeGuis.
    /// </summary>
    private int curTab = 0;

    /// <summary>
    /// Base height for both layouts: the overlay's outer bounds use 224 + 40 = 264, and the input
    /// field uses 224 − 55 − 21 = 148 before padding.
    /// </summary>
    private int dlgHeight = 224;

    /// <summary>
    /// Null while no listener is registered, so OnGuiOpened never adds a second one and OnGuiClosed
    /// removes exactly the one it added.
    /// </summary>
    private long? tickListenerId;

    public GuiDialogEssenceCoreRM(EntityPlayer playerIn, ItemStack itemIn, ICoreClientAPI capi, int rows = 4, int cols = 4)
        : base("Charged Essence Core", capi)
    {
        NameChanger = itemIn;
        Player = playerIn;

        // These are separate ifs, so a path containing more than one marker ends with the last
        // matching branch. Each branch sets selectedchange to codes[0] to match the drop-down's
        // initial index 0.
        if (itemIn.Collectible.Code.Path.Contains("-neutral")) {
            values = new[] { Lang.Get("dravolor:gui-essencecore-evocation") };
            codes = new[] { ESpellSchool.evocation.ToString() };
            selectedchange = ESpellSchool.evocation.ToString();
        }

        if (itemIn.Collectible.Code.Path.Contains("-light")) {
            values = new[]
            {
                Lang.Get("dravolor:gui-essencecore-alteration"),
                Lang.Get("dravolor:gui-essencecore-conjuration")
            };
            codes = new[] { ESpellSchool.alteration.ToString(), ESpellSchool.conjuration.ToString() };
            selectedchange = ESpellSchool.alteration.ToString();
        }

        if (itemIn.Collectible.Code.Path.Contains("-dark")) {
            values = new[]
            {
                Lang.Get("dravolor:gui-essencecore-incantation"),
                Lang.Get("dravolor:gui-essencecore-conjuration")
            };
            codes = new[] { ESpellSchool.incantation.ToString(), ESpellSchool.conjuration.ToString() };
            selectedchange = ESpellSchool.incantation.ToString();
        }
    }

    public override double DrawOrder => 0.2;

    /// <summary>
    /// Tick callback run every 500 ms; it rebuilds the overlay, which also reruns the held-item
    /// check.
    /// </summary>
    protected void UpdateMachineInfo(float dt) {
        // This check stops rebuilding a hidden dialog.
        if (!IsOpened()) return;

        ComposeGuisData();
    }

    protected void ComposeGuisData() {
        // Overlay layout: a 318-wide background inside a 517 × 264 dialog centred on screen.
        ElementBounds bgBounds = ElementBounds.FixedSize(318, dlgHeight).WithFixedPadding(GuiStyle.ElementToDialogPadding);
        ElementBounds dialogBounds =
            ElementBounds.FixedSize(517, dlgHeight + 40).WithAlignment(EnumDialogArea.CenterMiddle)
                .WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, 0);

        Composers["guidialog-namechange-main-overlay_rm"] = capi.Gui
            .CreateCompo("guidialog-namechange-main-overlay_rm", dialogBounds)
            .BeginChildElements(bgBounds);

        // Closes when the right hand is empty or holds a different item than the core; the overlay
        // is still composed later in this same call.
        if (!Player.RightHandItemSlot.Empty) {
            if (Player.RightHandItemSlot.Itemstack.Item != NameChanger.Item) {
                TryClose();
            }
        } else {
            TryClose();
        }

        // Needs the main composer built by ComposeGuis; parenting the overlay's bounds to the main
        // dialog's bounds makes the overlay follow it.
        if (Composers["guidialog-namechange-main_rm"].Bounds !=
            Composers["guidialog-namechange-main-overlay_rm"].Bounds) {
            Composers["guidialog-namechange-main-overlay_rm"].Bounds
                .WithParent(Composers["guidialog-namechange-main_rm"].Bounds);
        }

        Composers["guidialog-namechange-main-overlay_rm"].Compose();
    }

    protected void ComposeGuis() {
        double elemToDlgPad = GuiElementItemSlotGridBase.unscaledSlotPadding;
        double innerStartX = 20 + elemToDlgPad;

        // tabBounds sizes itself to fit the 316 × 141 child area, and the shaded background and
        // all tab elements are laid out inside it.
        ElementBounds buttonBounds = ElementBounds.Fixed(0, 0, 316, 141);
        ElementBounds tabBounds = ElementBounds.Fill.WithFixedPadding(0);
        tabBounds.BothSizing = ElementSizing.FitToChildren;
        tabBounds.WithChildren(new[] { buttonBounds });

        ElementBounds bgBounds = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
        ElementBounds tabPremiumBounds = ElementBounds.Fixed(34, 80, 196, 26);

        Composers["guidialog-namechange-main_rm"] = capi.Gui
            .CreateCompo("guidialog-namechange-main_rm", bgBounds)
            .AddShadedDialogBG(tabBounds)
            .AddDialogTitleBar(Lang.Get("dravolor:gui-essencecore-name"),
                OnTitleBarClose, CairoFont.WhiteSmallText().WithWeight(FontWeight.Bold))
            .BeginChildElements(tabBounds);

        if (curTab == 0) {
            ElementBounds nameInputFieldBounds =
                ElementBounds.Fixed(0, innerStartX + 0, 204, dlgHeight - 55 - 21).FixedGrow(2 * elemToDlgPad,
                    2 * elemToDlgPad);

            // Positioned relative to the right edge of nameInputFieldBounds with a −203 offset;
            // that field's bounds are used only for this placement.
            ElementBounds textBounds = ElementBounds.Fixed(2, innerStartX + 15, 304, 98)
                .FixedRightOf(nameInputFieldBounds, -203);

            ElementBounds buttonBounds1_1 = ElementBounds.Fixed(32, innerStartX + 65 - 10, 201, 30);
            string tt = "spellschool";
            Composers["guidialog-namechange-main_rm"]
                .AddInset(textBounds, 2, 0.5f)
                .AddInset(buttonBounds1_1, 1, 0.1f)
                .AddStaticText(
                    Lang.Get("dravolor:gui-select-" + tt),
                    CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold),
                    ElementBounds.Fixed(80 + elemToDlgPad, 58 + elemToDlgPad - 10, 200, 25));

            // The button has a blank label; the icon is custom-drawn over it, shifted 10 right and
            // 6 down, and the hover text shares the button's bounds.
            Composers["guidialog-namechange-main_rm"]
                .AddSmallButton(Lang.Get("     "), OnConfirmNameUpdate,
                    ElementBounds.Fixed(246, 76, 41, 38), EnumButtonStyle.Small)
                .AddDynamicCustomDraw(ElementBounds.Fixed(256, 82, 41, 38), onDrawIconConverToItem)
                .AddAutoSizeHoverText(
                    Lang.Get("dravolor:gui-essencecore-savetocore"),
                    CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold), 150,
                    ElementBounds.Fixed(246, 76, 41, 38));

            // Index 0 preselects codes[0], which keeps the display in step with selectedchange.
            Composers["guidialog-namechange-main_rm"].AddDropDown(codes, values, 0, onDurationChanged,
                tabPremiumBounds, CairoFont.WhiteSmallText(), "duration");
        }

        Composers["guidialog-namechange-main_rm"].Compose();
    }

    /// <summary>
    /// Receives the picked entry's code from codes, not its translated label.
    /// </summary>
    private void onDurationChanged(string code, bool selected) {
        selectedchange = code;
    }

    private void onDrawIconConverToItem(Context ctx, ImageSurface surface,
        ElementBounds currentBounds) {
        // Draws the icon 25 × 25 at the top-left of the custom-draw bounds.
        capi.Gui.Icons.Drawimport_svg(ctx, 0, 0, 25, 25, GuiStyle.DialogDefaultTextColor);
    }

    private void OnTextChanged(string text) {
        selectedchange = text;
    }

    private void OnTitleBarClose() {
        TryClose();
    }

    /// <summary>
    /// ComposeGuis must run before ComposeGuisData, because the overlay looks up the main composer
    /// and parents itself to it.
    /// </summary>
    public override void OnGuiOpened() {
        base.OnGuiOpened();
        if (tickListenerId == null) tickListenerId = capi.Event.RegisterGameTickListener(UpdateMachineInfo, 500);
        ComposeGuis();
        ComposeGuisData();
    }

    /// <summary>
    /// Clearing the id lets the next OnGuiOpened register a fresh listener.
    /// </summary>
    public override void OnGuiClosed() {
        base.OnGuiClosed();
        if (tickListenerId != null) {
            capi.Event.UnregisterGameTickListener(tickListenerId.Value);
            tickListenerId = null;
        }
    }

    /// <summary>
    /// Acts only while the right-hand stack still matches the core: it sends the code in a
    /// PCItemTransmogStone packet, stores it on the NameChanger stack's attribute, and closes. It
    /// returns true whether or not it acted.
    /// </summary>
    private bool OnConfirmNameUpdate() {
        if (!Player.RightHandItemSlot.Empty) {
            if (Player.RightHandItemSlot.Itemstack.Item == NameChanger.Item) {
                NetworkHandlerRM.clientChannel.SendPacket(new PCItemTransmogStone { inputMessage = selectedchange });
                NameChanger.Attributes.SetString("itementity-watchedattribute-transmogstone-changetype_rm",
                    selectedchange);
                defaultselectedchange = selectedchange;
                TryClose();
            }
        }

        return true;
    }

    /// <summary>
    /// Runs every rendered frame. It checks the active hand, not the right hand, and accepts any
    /// item whose code path contains one of the three essence core names.
    /// </summary>
    public override void OnBeforeRenderFrame3D(float deltaTime) {
        if (!Player.ActiveHandItemSlot.Empty) {
            if (!Player.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("essencecore-light") &&
                !Player.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("essencecore-neutral") &&
                !Player.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Contains("essencecore-dark")) {
                TryClose();
            }
        } else {
            TryClose();
        }
    }
}
