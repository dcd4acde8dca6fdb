/*
 * Client options dialog with one toggle per equipment slot, opened by a hotkey that defaults to V.
 * Each opening rebuilds the layout through the nested row-and-column builder. The builder records
 * its switches so that later permission updates can enable or disable them in place. Toggling a
 * switch calls the client system's SetSlotVisible. A disabled switch ignores input and draws a
 * translucent grey square over itself.
 */
namespace Vanity.Gui;

using global::System;
using global::System.Collections.Generic;
using Vanity.Data;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

internal class GuiDialogVanityOptions : GuiDialog
{
    private readonly VanityState clientState;
    /// <summary>
    /// Not readonly, because SetServerPermissions replaces it while the dialog exists.
    /// </summary>
    private VanityPermissions serverPermissions;

    private static readonly string DialogCode = VanitySystem.CreateKey("options");

    /// <summary>
    /// Null until the first compose; afterwards it holds the builder of the current layout so its
    /// switches can be refreshed.
    /// </summary>
    private GuiElementComposer? elements;

    public GuiDialogVanityOptions(ICoreClientAPI api, VanityState clientState, VanityPermissions serverPermissions) : base(api)
    {
        this.clientState = clientState;
        this.serverPermissions = serverPermissions;

        // The hotkey code is the same DialogCode that ToggleKeyCombinationCode returns, which ties
        // the key to this dialog.
        api.Input.RegisterHotKey(ToggleKeyCombinationCode, VanitySystem.GetLang("openoptions", Lang.Get(DialogCode)), GlKeys.V, HotkeyType.GUIOrOtherControls);
        api.Input.SetHotKeyHandler(ToggleKeyCombinationCode, _ =>
        {
            // Returning true marks the key press as handled.
            Toggle();
            return true;
        });
    }

    public override string ToggleKeyCombinationCode => DialogCode;

    public void SetServerPermissions(VanityPermissions permissions)
    {
        this.serverPermissions = permissions;
        // While the dialog is closed nothing is updated, because the next opening builds the
        // switches from the current permissions anyway.
        if (IsOpened() && elements != null)
        {
            this.elements.UpdateSwitches();
        }
    }

    public override void OnGuiOpened()
    {
        ComposeDialog();
    }

    private void ComposeDialog()
    {
        // The previous composer is disposed before a new one is built, since every opening
        // recomposes from scratch.
        SingleComposer?.Dispose();
        SingleComposer = capi.Gui
            .CreateCompo(DialogCode, ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.LeftTop)
                .WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, GuiStyle.DialogToScreenPadding))
            .AddShadedDialogBG(ElementBounds.Fill)
            .AddDialogTitleBar(Lang.Get(DialogCode), () => { TryClose(); })
            .BeginChildElements(ElementStdBounds.DialogBackground());

        var grid = new GuiElementComposer(this, SingleComposer);

        // The first column holds the three armor switches, then, after an extra 20 unit gap, the
        // misc category with Back. Each header and each switch takes one row.
        grid.AddCategory("armor")
            .AddLabeledSwitch(EquipmentSlot.ArmorHead)
            .AddLabeledSwitch(EquipmentSlot.ArmorBody)
            .AddLabeledSwitch(EquipmentSlot.ArmorLegs)
            .SetOffset(0, 20)
            .AddCategory("misc")
            .AddLabeledSwitch(EquipmentSlot.Back);

        grid.NextColumn()
            .AddCategory("clothing")
            .AddLabeledSwitch(EquipmentSlot.Head)
            .AddLabeledSwitch(EquipmentSlot.Shoulder)
            .AddLabeledSwitch(EquipmentSlot.UpperBody)
            .AddLabeledSwitch(EquipmentSlot.UpperBodyOver)
            .AddLabeledSwitch(EquipmentSlot.LowerBody)
            .AddLabeledSwitch(EquipmentSlot.Foot);

        grid.NextColumn()
            .AddCategory("accessories")
            .AddLabeledSwitch(EquipmentSlot.Neck)
            .AddLabeledSwitch(EquipmentSlot.Emblem)
            .AddLabeledSwitch(EquipmentSlot.Face)
            .AddLabeledSwitch(EquipmentSlot.Arm)
            .AddLabeledSwitch(EquipmentSlot.Hand)
            .AddLabeledSwitch(EquipmentSlot.Waist);

        SingleComposer.EndChildElements().Compose(false);

        // Stored only after composing, so UpdateSwitches acts on the switches that are actually
        // shown.
        elements = grid;
    }

    /// <summary>
    /// Places elements at a moving cursor of row bounds. Each add draws at the cursor and then
    /// moves one row down. NextColumn moves right and back up to the top.
    /// </summary>
    private class GuiElementComposer(GuiDialogVanityOptions dialog, GuiComposer composer)
    {
        private readonly Dictionary<EquipmentSlot, GuiElementSwitch> switches = [];

        private readonly CairoFont catgegoryFont = CairoFont.WhiteSmallishText().WithColor(ColorUtil.Hex2Doubles("#a99d8e", 1D)).WithWeight(Cairo.FontWeight.Bold);

        private readonly CairoFont font = CairoFont.WhiteSmallText();

        private readonly GuiDialogVanityOptions dialog = dialog;
        private readonly GuiComposer composer = composer;

        /// <summary>
        /// The cursor starts just below the title bar and is 130 wide by 30 tall, which fits a 90
        /// label, a 10 gap and a 30 switch.
        /// </summary>
        private ElementBounds rowBounds = ElementBounds.Fixed(0, GuiStyle.TitleBarHeight, 130, 30);

        public void UpdateSwitches()
        {
            foreach ((var slot, var button) in this.switches)
            {
                // Enabled state follows the current server permissions and is recomputed for every
                // recorded switch.
                button.Enabled = this.dialog.serverPermissions.CanSetSlotVisibility(slot);

                // A focused switch that has just been disabled is unfocused, since a disabled
                // switch is neither focusable nor responsive to keys.
                if (button.HasFocus && !button.Enabled)
                {
                    button.OnFocusLost();
                }
            }
        }

        public GuiElementComposer AddCategory(string category)
        {
            this.composer.AddStaticText(VanitySystem.GetLang($"category-{category}"), this.catgegoryFont, rowBounds.FlatCopy());
            return NextRow();
        }

        public GuiElementComposer AddLabeledSwitch(EquipmentSlot slot)
        {
            var labelBounds = rowBounds.FlatCopy().WithFixedSize(90, 30);
            // The switch is placed 10 to the right of the label and shifted 5 up so that it lines
            // up with the text.
            var switchBounds = labelBounds.RightCopy(10, -5).WithFixedSize(30, 30);

            // The callback does not check permissions itself; the switch blocks clicks and keys
            // while disabled. The initial On state comes from the client's stored choice.
            var switchButton = new GuiElementDisableableSwitch(this.composer.Api, enabled => VanitySystem.Client.SetSlotVisible(slot, enabled), switchBounds)
            {
                Enabled = this.dialog.serverPermissions.CanSetSlotVisibility(slot),
                On = this.dialog.clientState.IsSlotVisible(slot)
            };

            this.switches[slot] = switchButton;

            // The label key is the lowercased enum name; for example, ArmorHead looks up
            // "armorhead".
            this.composer.AddStaticText(VanitySystem.GetLang($"{slot}".ToLower()), this.font, labelBounds)
                .AddInteractiveElement(switchButton);

            return NextRow();
        }

        public GuiElementComposer SetOffset(double dx = 0, double dy = 0, double dw = 0, double dh = 0)
        {
            // Shifts the cursor without starting a new row. It is used for the 20 unit gap before
            // the misc category.
            this.rowBounds = this.rowBounds.CopyOffsetedSibling(dx, dy, dw, dh);
            return this;
        }

        /// <summary>
        /// Each step moves below the 30 tall row with a 10 unit margin, so consecutive rows are 40
        /// apart.
        /// </summary>
        public GuiElementComposer NextRow()
        {
            // Switch height is 30
            this.rowBounds = this.rowBounds.BelowCopy(0, 10);
            return this;
        }

        public GuiElementComposer NextColumn()
        {
            // Moves one row width to the right plus 60, and resets Y to just under the title bar
            // so that each column starts at the top however many rows the previous column used.
            this.rowBounds = this.rowBounds.RightCopy(60, 0);
            this.rowBounds.fixedY = GuiStyle.TitleBarHeight;
            return this;
        }
    }
}

/// <summary>
/// Switch that can be greyed out: while disabled it takes no focus, clicks or keys and renders a
/// translucent overlay.
/// </summary>
internal class GuiElementDisableableSwitch : GuiElementSwitch
{
    public GuiElementDisableableSwitch(ICoreClientAPI api, Action<bool> onToggle, ElementBounds bounds, double size = 30, double padding = 4) : base(api, onToggle, bounds, size, padding)
    {
        // Keeps the unscaled size so the overlay can be built at the current GUI scale during
        // composition.
        this.unscaledSize = size;
        this.disabledTexture = new LoadedTexture(api);
    }

    public override bool Focusable => this.Enabled;

    private readonly double unscaledSize;
    private LoadedTexture disabledTexture;

    public override void ComposeElements(Cairo.Context ctxStatic, Cairo.ImageSurface surface)
    {
        base.ComposeElements(ctxStatic, surface);

        var size = scaled(this.unscaledSize);

        // The overlay surface matches the scaled switch size; for example, a size of 30 at scale
        // 1.5 gives 45 by 45 pixels.
        var disabledSurface = new Cairo.ImageSurface(Cairo.Format.Argb32, (int)size, (int)size);
        var disabledContext = genContext(disabledSurface);

        // Half-transparent mid grey, drawn as a rounded square with radius 1.
        disabledContext.SetSourceRGBA(.5, .5, .5, .5);
        RoundRectangle(disabledContext, 0, 0, size, size, 1);
        disabledContext.Fill();

        // Uploads the surface into the texture; the Cairo context and surface are then no longer
        // needed and are disposed.
        generateTexture(disabledSurface, ref this.disabledTexture);
        disabledContext.Dispose();
        disabledSurface.Dispose();
    }

    public override void RenderInteractiveElements(float deltaTime)
    {
        base.RenderInteractiveElements(deltaTime);

        if (!this.enabled)
        {
            // The overlay is drawn after the base switch, at its top-left render position, so that
            // it covers it.
            api.Render.Render2DLoadedTexture(this.disabledTexture, (int)this.Bounds.renderX, (int)this.Bounds.renderY, 50);
        }
    }

    public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
    {
        // Clicks are ignored while disabled, so the toggle callback cannot fire.
        if (this.enabled)
        {
            base.OnMouseDownOnElement(api, args);
        }
    }

    public override void OnKeyDown(ICoreClientAPI api, KeyEvent args)
    {
        // Key presses are ignored while disabled as well.
        if (this.enabled)
        {
            base.OnKeyDown(api, args);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // The overlay texture belongs to this switch and is released along with it.
        this.disabledTexture.Dispose();
    }
}
