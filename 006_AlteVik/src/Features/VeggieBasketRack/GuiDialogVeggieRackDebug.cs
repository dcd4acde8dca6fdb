/*
 * Builds a client-side panel that tunes how held items are laid out as piles by clutter-style
 * block entities (produce rack, produce stall, little things), storing every edit in
 * ClutterDebugState under the active ClutterDebugProfile and the held item's code. The constructor
 * composes all controls and reads the held item once; buttons can switch the profile or re-read
 * the held item later. Each control handler writes one value into ClutterDebugState, rewrites the
 * status line from stored state, then calls Refresh so nearby blocks redraw. The Sync methods run
 * the other way, pushing stored values into the sliders after the target, profile or pile changes.
 * Sliders carry integers, so scales travel as hundredths, offsets as thousandths and angles as
 * whole degrees.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Features.VeggieBasketRack
{
    internal sealed class GuiDialogVeggieRackDebug : GuiDialog
    {
        /// <summary>
        /// Each key is used twice: once when the element is added in ComposeDialog and once when it
        /// is looked up from SingleComposer, so both uses must change together.
        /// </summary>
        private const string PileSliderKey = "pile-index";
        private const string ScaleSliderKey = "scale";
        private const string SeparationSliderKey = "separation";
        private const string SurfacePitchSliderKey = "surface-pitch";
        private const string WholePileYSliderKey = "whole-pile-y";
        private const string PileScaleSliderKey = "pile-scale";
        private const string XSliderKey = "pile-x";
        private const string YSliderKey = "pile-y";
        private const string ZSliderKey = "pile-z";
        private const string RotXSliderKey = "pile-rotx";
        private const string RotYSliderKey = "pile-roty";
        private const string RotZSliderKey = "pile-rotz";
        private const string StatusKey = "status";
        private const string TargetKey = "target";
        private const string ProfileKey = "profile";
        /// <summary>
        /// These limits are in hundredths. Extra scale 10..1200 covers 0.10x..12.00x, extra
        /// separation 25..1200 covers 0.25x..12.00x, and pile scale 10..600 covers 0.10x..6.00x.
        /// </summary>
        private const int ExtraScaleSliderMin = 10;
        private const int ExtraScaleSliderMax = 1200;
        private const int ExtraSeparationSliderMin = 25;
        private const int ExtraSeparationSliderMax = 1200;
        private const int PileScaleSliderMin = 10;
        private const int PileScaleSliderMax = 600;

        /// <summary>
        /// Zero-based index of the pile being edited. The pile slider shows it plus one, so index 0
        /// reads as "Pile 1".
        /// </summary>
        private int selectedPileIndex;
        /// <summary>
        /// Whatever TryGetHeldItemCode returned. HasTarget decides whether it counts as a real
        /// target, and most handlers do nothing when it does not.
        /// </summary>
        private string targetCode;
        /// <summary>
        /// Starts on the produce rack profile and is replaced only through SetProfile.
        /// </summary>
        private ClutterDebugProfile currentProfile = BlockEntityVeggieBasketRack.DebugProfile;

        /// <summary>
        /// Composing here matters because every Sync and Update method fetches elements from
        /// SingleComposer and needs it built first.
        /// </summary>
        public GuiDialogVeggieRackDebug(ICoreClientAPI capi) : base(capi)
        {
            ComposeDialog();
        }

        /// <summary>
        /// With an empty code the dialog has no hotkey of its own.
        /// </summary>
        public override string ToggleKeyCombinationCode => string.Empty;

        /// <summary>
        /// Re-reads the held item and ensures an editable override exists for it under the current
        /// profile. It then moves back to the first pile and reloads every control. It does not
        /// redraw nearby blocks; OnUseHeldItem adds that step.
        /// </summary>
        public void RefreshTargetFromHeldItem()
        {
            targetCode = ClutterDebugState.TryGetHeldItemCode(capi);
            ClutterDebugState.EnsureEditableOverride(currentProfile, targetCode);
            selectedPileIndex = 0;
            SyncAllControls();
        }

        private void ComposeDialog()
        {
            // The target and its override are set up before composing, because the SyncAllControls
            // call at the end reads values for this target.
            targetCode = ClutterDebugState.TryGetHeldItemCode(capi);
            ClutterDebugState.EnsureEditableOverride(currentProfile, targetCode);

            // The dialog is a fixed 640 by 945 box, centered. The bottom buttons at y 885 with
            // height 30 end at 915, inside that height.
            var dialogBounds = ElementBounds.Fixed(0, 0, 640, 945)
                .WithAlignment(EnumDialogArea.CenterMiddle);

            var textBounds = ElementBounds.Fixed(20, 45, 600, 20);

            var composer = capi.Gui.CreateCompo("altevik-veggierack-debug", dialogBounds)
                .AddShadedDialogBG(ElementBounds.Fill, false)
                .AddDialogTitleBar("Clutter Debug", OnTitleBarClose)
                .AddStaticText(
                    "Temporary client-only tuning panel for produce rack, produce stalls, and littlethings visuals.",
                    CairoFont.WhiteSmallText(),
                    textBounds)
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 68, 220, 28), ProfileKey)
                .AddSmallButton("Produce Rack", OnUseProduceRackProfile, ElementBounds.Fixed(250, 65, 120, 30))
                .AddSmallButton("Produce Stall", OnUseProduceStallProfile, ElementBounds.Fixed(375, 65, 120, 30))
                .AddSmallButton("Little Things", OnUseLittleThingsProfile, ElementBounds.Fixed(500, 65, 120, 30))
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, 100, 360, 28), TargetKey)
                .AddSmallButton("Toggle Custom", OnToggleCustomProfiles, ElementBounds.Fixed(390, 97, 110, 30))
                .AddSmallButton("Use Held Item", OnUseHeldItem, ElementBounds.Fixed(510, 97, 110, 30));

            // Rows step down by 52 from 136. After the thirteen rows, y reaches 136 + 13 × 52 =
            // 812. The 40-high status text placed there ends at 852, above the buttons at 885.
            var y = 136d;
            composer
                .AddStaticText("Pile", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnPileIndexChanged, ElementBounds.Fixed(170, y, 300, 20), PileSliderKey);
            y += 52;
            composer
                .AddStaticText("Extra Scale", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnScaleChanged, ElementBounds.Fixed(170, y, 300, 20), ScaleSliderKey);
            y += 52;
            composer
                .AddStaticText("Extra Separation", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnSeparationChanged, ElementBounds.Fixed(170, y, 300, 20), SeparationSliderKey);
            y += 52;
            composer
                .AddStaticText("Surface Slope", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnSurfacePitchChanged, ElementBounds.Fixed(170, y, 300, 20), SurfacePitchSliderKey);
            y += 52;
            composer
                .AddStaticText("Whole Pile Y", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnWholePileYChanged, ElementBounds.Fixed(170, y, 300, 20), WholePileYSliderKey);
            y += 52;
            // Visible pile count uses two buttons instead of a slider. They are raised by 4 so the
            // 28-high buttons line up with the 20-high label.
            composer
                .AddStaticText("Visible Piles", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSmallButton("-1", OnDecreaseVisiblePiles, ElementBounds.Fixed(170, y - 4, 42, 28))
                .AddSmallButton("+1", OnIncreaseVisiblePiles, ElementBounds.Fixed(220, y - 4, 42, 28));
            y += 52;
            composer
                .AddStaticText("Pile Scale", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnPileScaleChanged, ElementBounds.Fixed(170, y, 300, 20), PileScaleSliderKey);
            y += 52;
            composer
                .AddStaticText("Pile X", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnXChanged, ElementBounds.Fixed(170, y, 300, 20), XSliderKey);
            y += 52;
            composer
                .AddStaticText("Pile Y", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnYChanged, ElementBounds.Fixed(170, y, 300, 20), YSliderKey);
            y += 52;
            composer
                .AddStaticText("Pile Z", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnZChanged, ElementBounds.Fixed(170, y, 300, 20), ZSliderKey);
            y += 52;
            composer
                .AddStaticText("Pile X Rotation", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnRotXChanged, ElementBounds.Fixed(170, y, 300, 20), RotXSliderKey);
            y += 52;
            composer
                .AddStaticText("Pile Y Rotation", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnRotYChanged, ElementBounds.Fixed(170, y, 300, 20), RotYSliderKey);
            y += 52;
            composer
                .AddStaticText("Pile Z Rotation", CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 140, 20))
                .AddSlider(OnRotZChanged, ElementBounds.Fixed(170, y, 300, 20), RotZSliderKey);
            y += 52;

            // Compose must run before SyncAllControls, since that method looks up sliders and
            // texts by key.
            SingleComposer = composer
                .AddDynamicText(string.Empty, CairoFont.WhiteSmallText(), ElementBounds.Fixed(20, y, 600, 40), StatusKey)
                .AddSmallButton("Reset Item", OnReset, ElementBounds.Fixed(20, 885, 100, 30))
                .AddSmallButton("Copy To Clipboard", OnCopyToClipboard, ElementBounds.Fixed(130, 885, 140, 30))
                .AddSmallButton("Close", OnCloseClicked, ElementBounds.Fixed(400, 885, 80, 30))
                .Compose();

            selectedPileIndex = 0;
            SyncAllControls();
        }

        /// <summary>
        /// Each profile button switches which block type's debug profile the panel edits, keeping
        /// the same held item target.
        /// </summary>
        private bool OnUseProduceRackProfile()
        {
            SetProfile(BlockEntityVeggieBasketRack.DebugProfile);
            return true;
        }

        private bool OnUseLittleThingsProfile()
        {
            SetProfile(AlteVik.Features.LittleThings.BlockEntityLittleThings.DebugProfile);
            return true;
        }

        private bool OnUseProduceStallProfile()
        {
            SetProfile(AlteVik.Features.ProduceStalls.BlockEntityProduceStall.DebugProfile);
            return true;
        }

        /// <summary>
        /// Unlike the public RefreshTargetFromHeldItem, this also redraws nearby blocks so the new
        /// target's state shows at once.
        /// </summary>
        private bool OnUseHeldItem()
        {
            RefreshTargetFromHeldItem();
            Refresh();
            return true;
        }

        private bool OnPileIndexChanged(int value)
        {
            // The pile slider runs from 1 to MaxDebugPiles, so one is subtracted and the result
            // clamped. For example, value 3 with MaxDebugPiles 4 gives index 2. Only the per-pile
            // sliders are resynced, since the global values do not depend on the pile.
            selectedPileIndex = GameMath.Clamp(value - 1, 0, currentProfile.MaxDebugPiles - 1);
            SyncPileSliders();
            UpdateStatus();
            return true;
        }

        /// <summary>
        /// Without a target the new value is ignored; nothing is stored and nothing is redrawn.
        /// </summary>
        private bool OnScaleChanged(int value)
        {
            if (!HasTarget())
            {
                return true;
            }

            // The slider value is in hundredths, so 150 is stored as a 1.5x multiplier.
            ClutterDebugState.SetExtraScaleMultiplier(currentProfile, targetCode, value / 100f);
            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnSeparationChanged(int value)
        {
            if (!HasTarget())
            {
                return true;
            }

            ClutterDebugState.SetExtraSeparationMultiplier(currentProfile, targetCode, value / 100f);
            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnSurfacePitchChanged(int value)
        {
            // Surface slope can still be edited without a target if the profile offers its own
            // setter. With a target, the per-item value in ClutterDebugState is written instead.
            // The handler gives up only when neither is available.
            if (!HasTarget() && currentProfile.SetSurfacePitchDeg == null)
            {
                return true;
            }

            if (HasTarget())
            {
                ClutterDebugState.SetSurfacePitchDeg(currentProfile, targetCode, value);
            }
            else
            {
                currentProfile.SetSurfacePitchDeg?.Invoke(value);
            }

            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnWholePileYChanged(int value)
        {
            if (!HasTarget() && currentProfile.SetWholePileYOffset == null)
            {
                return true;
            }

            if (HasTarget())
            {
                // The value is in thousandths, so -250 becomes -0.25 and 500 becomes 0.5. The same
                // no-target fallback to the profile setter applies as for surface slope.
                ClutterDebugState.SetWholePileYOffset(currentProfile, targetCode, value / 1000f);
            }
            else
            {
                currentProfile.SetWholePileYOffset?.Invoke(value / 1000f);
            }

            UpdateStatus();
            Refresh();
            return true;
        }

        /// <summary>
        /// Both delegates are required, because the new state is the negation of the current one.
        /// After flipping, ClearProfile is called for this profile and the panel reloads from the
        /// first pile.
        /// </summary>
        private bool OnToggleCustomProfiles()
        {
            if (currentProfile.GetCustomProfilesDisabled == null ||
                currentProfile.SetCustomProfilesDisabled == null)
            {
                return true;
            }

            currentProfile.SetCustomProfilesDisabled(!currentProfile.GetCustomProfilesDisabled());
            ClutterDebugState.ClearProfile(currentProfile);
            selectedPileIndex = 0;
            SyncAllControls();
            Refresh();
            return true;
        }

        private bool OnIncreaseVisiblePiles()
        {
            if (!HasTarget())
            {
                return true;
            }

            var current = ClutterDebugState.GetVisiblePileCountOverride(currentProfile, targetCode);
            // An override of 0 means "auto", as the status text shows. Max(current, 1) treats auto
            // as 1, so the first click from auto sets 2. The result never exceeds MaxDebugPiles.
            current = System.Math.Min(System.Math.Max(current, 1) + 1, currentProfile.MaxDebugPiles);
            ClutterDebugState.SetVisiblePileCountOverride(currentProfile, targetCode, current);
            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnDecreaseVisiblePiles()
        {
            if (!HasTarget())
            {
                return true;
            }

            var current = ClutterDebugState.GetVisiblePileCountOverride(currentProfile, targetCode);
            // Auto, 1 and 2 all end up at 1 here. These buttons therefore never set the count back
            // to 0 (auto).
            current = System.Math.Max(System.Math.Max(current, 1) - 1, 1);
            ClutterDebugState.SetVisiblePileCountOverride(currentProfile, targetCode, current);
            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnPileScaleChanged(int value)
        {
            if (!HasTarget())
            {
                return true;
            }

            // Pile scale applies only to the selected pile and is stored in hundredths, so 80
            // becomes 0.8x.
            ClutterDebugState.SetPileScale(currentProfile, targetCode, selectedPileIndex, value / 100f);
            UpdateStatus();
            Refresh();
            return true;
        }

        /// <summary>
        /// X, Y and Z offsets and the Y rotation share one Vec4f per pile, read and written through
        /// UpdateSelectedOffset. X and Z rotation have setters of their own.
        /// </summary>
        private bool OnXChanged(int value)
        {
            UpdateSelectedOffset(offset => offset.X = value / 1000f);
            return true;
        }

        private bool OnYChanged(int value)
        {
            UpdateSelectedOffset(offset => offset.Y = value / 1000f);
            return true;
        }

        private bool OnZChanged(int value)
        {
            UpdateSelectedOffset(offset => offset.Z = value / 1000f);
            return true;
        }

        private bool OnRotXChanged(int value)
        {
            if (!HasTarget())
            {
                return true;
            }

            ClutterDebugState.SetPileRotationX(currentProfile, targetCode, selectedPileIndex, value);
            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnRotYChanged(int value)
        {
            // W holds the Y rotation in plain degrees, with no 1000 scaling unlike X, Y and Z.
            UpdateSelectedOffset(offset => offset.W = value);
            return true;
        }

        private bool OnRotZChanged(int value)
        {
            if (!HasTarget())
            {
                return true;
            }

            ClutterDebugState.SetPileRotationZ(currentProfile, targetCode, selectedPileIndex, value);
            UpdateStatus();
            Refresh();
            return true;
        }

        private bool OnReset()
        {
            if (!HasTarget())
            {
                return true;
            }

            // After a reset the panel returns to the first pile and reloads every control, so the
            // sliders show the restored values.
            ClutterDebugState.Reset(currentProfile, targetCode);
            selectedPileIndex = 0;
            SyncAllControls();
            Refresh();
            return true;
        }

        private bool OnCopyToClipboard()
        {
            // There is no HasTarget check here, so Export receives targetCode as it is, even when
            // no item is targeted.
            var exported = ClutterDebugState.Export(currentProfile, targetCode);
            capi.Input.ClipboardText = exported;
            capi.ShowChatMessage("Clutter debug copied to clipboard.");
            return true;
        }

        private bool OnCloseClicked()
        {
            TryClose();
            return true;
        }

        private void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// The target code is kept. An editable override is ensured under the new profile before
        /// the controls reload from it.
        /// </summary>
        private void SetProfile(ClutterDebugProfile profile)
        {
            currentProfile = profile;
            selectedPileIndex = 0;
            ClutterDebugState.EnsureEditableOverride(currentProfile, targetCode);
            SyncAllControls();
            Refresh();
        }

        /// <summary>
        /// This is a read-modify-write step. It fetches the pile's offset, lets the caller change
        /// one component, then stores it with SetPileOffset. Writing back means the edit does not
        /// depend on whether GetPileOffset hands out the stored instance.
        /// </summary>
        private void UpdateSelectedOffset(System.Action<Vec4f> updater)
        {
            if (!HasTarget())
            {
                return;
            }

            var offset = ClutterDebugState.GetPileOffset(currentProfile, targetCode, selectedPileIndex);
            updater(offset);
            ClutterDebugState.SetPileOffset(currentProfile, targetCode, selectedPileIndex, offset);
            UpdateStatus();
            Refresh();
        }

        /// <summary>
        /// Reloads the labels, the global sliders and then the per-pile sliders and status. Without
        /// a target, scale and separation show 1.00x, and slope and whole-pile Y come from the
        /// profile getters or 0. Their tooltips read "n/a" when neither a target nor a getter
        /// exists.
        /// </summary>
        private void SyncAllControls()
        {
            SingleComposer.GetDynamicText(ProfileKey)
                .SetNewText("Profile: " + currentProfile.Title + GetProfileModeSuffix(), false, false, false);
            SingleComposer.GetDynamicText(TargetKey)
                .SetNewText(HasTarget() ? "Target: " + targetCode : "Target: hold an item, then click Use Held Item", false, false, false);
            ConfigureSlider(PileSliderKey, selectedPileIndex + 1, 1, currentProfile.MaxDebugPiles, value => $"Pile {value}");
            // The fallback of 1f becomes 100 through ToPercent and displays as "1.00x".
            ConfigureSlider(ScaleSliderKey, ToPercent(HasTarget() ? ClutterDebugState.GetExtraScaleMultiplier(currentProfile, targetCode) : 1f), ExtraScaleSliderMin, ExtraScaleSliderMax, value => $"{value / 100f:0.00}x");
            ConfigureSlider(SeparationSliderKey, ToPercent(HasTarget() ? ClutterDebugState.GetExtraSeparationMultiplier(currentProfile, targetCode) : 1f), ExtraSeparationSliderMin, ExtraSeparationSliderMax, value => $"{value / 100f:0.00}x");
            // Slope runs from -45 to 45 degrees. Whole-pile Y runs from -250 to 500 thousandths,
            // that is -0.25 to 0.5.
            ConfigureSlider(SurfacePitchSliderKey, (int)System.Math.Round(HasTarget() ? ClutterDebugState.GetSurfacePitchDeg(currentProfile, targetCode) : (currentProfile.GetSurfacePitchDeg?.Invoke() ?? 0f)), -45, 45, value => currentProfile.GetSurfacePitchDeg == null && !HasTarget() ? "n/a" : $"{value} deg");
            ConfigureSlider(WholePileYSliderKey, (int)System.Math.Round((HasTarget() ? ClutterDebugState.GetWholePileYOffset(currentProfile, targetCode) : (currentProfile.GetWholePileYOffset?.Invoke() ?? 0f)) * 1000f), -250, 500, value => currentProfile.GetWholePileYOffset == null && !HasTarget() ? "n/a" : $"{value / 1000f:0.000}");
            SyncPileSliders();
            UpdateStatus();
        }

        /// <summary>
        /// Without a target, the offsets come from the profile's default for the selected index,
        /// scale is 1 and the X and Z rotations are 0.
        /// </summary>
        private void SyncPileSliders()
        {
            var scale = HasTarget() ? ClutterDebugState.GetPileScale(currentProfile, targetCode, selectedPileIndex) : 1f;
            var offset = HasTarget()
                ? ClutterDebugState.GetPileOffset(currentProfile, targetCode, selectedPileIndex)
                : currentProfile.GetDefaultOffsetForIndex(selectedPileIndex);
            var rotX = HasTarget() ? ClutterDebugState.GetPileRotationX(currentProfile, targetCode, selectedPileIndex) : 0f;
            var rotZ = HasTarget() ? ClutterDebugState.GetPileRotationZ(currentProfile, targetCode, selectedPileIndex) : 0f;

            ConfigureSlider(PileScaleSliderKey, ToPercent(scale), PileScaleSliderMin, PileScaleSliderMax, value => $"{value / 100f:0.00}x");
            // The X and Z offsets span ±0.2 and Y spans ±1.0, all in thousandths. All three
            // rotation sliders span ±180 degrees.
            ConfigureSlider(XSliderKey, (int)System.Math.Round(offset.X * 1000f), -200, 200, value => $"{value / 1000f:0.000}");
            ConfigureSlider(YSliderKey, (int)System.Math.Round(offset.Y * 1000f), -1000, 1000, value => $"{value / 1000f:0.000}");
            ConfigureSlider(ZSliderKey, (int)System.Math.Round(offset.Z * 1000f), -200, 200, value => $"{value / 1000f:0.000}");
            ConfigureSlider(RotXSliderKey, (int)System.Math.Round(rotX), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotYSliderKey, (int)System.Math.Round(offset.W), -180, 180, value => $"{value} deg");
            ConfigureSlider(RotZSliderKey, (int)System.Math.Round(rotZ), -180, 180, value => $"{value} deg");
        }

        /// <summary>
        /// Sets the value and bounds with a step of 1 and installs the formatter that builds the
        /// slider label. ShowTextWhenResting keeps that label visible when the slider is not being
        /// dragged.
        /// </summary>
        private void ConfigureSlider(
            string key,
            int value,
            int min,
            int max,
            SliderTooltipDelegate tooltip)
        {
            var slider = SingleComposer.GetSlider(key);
            slider.SetValues(value, min, max, 1, "");
            slider.OnSliderTooltip = tooltip;
            slider.ShowTextWhenResting = true;
        }

        /// <summary>
        /// The status is rebuilt from what ClutterDebugState stores, not from slider positions, so
        /// it shows what was actually saved.
        /// </summary>
        private void UpdateStatus()
        {
            if (!HasTarget())
            {
                SingleComposer.GetDynamicText(StatusKey)
                    .SetNewText($"No held item target selected for {currentProfile.Title.ToLowerInvariant()}.", false, false, false);
                return;
            }

            var offset = ClutterDebugState.GetPileOffset(currentProfile, targetCode, selectedPileIndex);
            var scale = ClutterDebugState.GetPileScale(currentProfile, targetCode, selectedPileIndex);
            var rotX = ClutterDebugState.GetPileRotationX(currentProfile, targetCode, selectedPileIndex);
            var rotZ = ClutterDebugState.GetPileRotationZ(currentProfile, targetCode, selectedPileIndex);
            var visiblePileCountOverride = ClutterDebugState.GetVisiblePileCountOverride(currentProfile, targetCode);
            var visiblePileCountText = visiblePileCountOverride > 0 ? visiblePileCountOverride.ToString() : "auto";
            // Here "n/a" depends only on whether the profile has a getter. The slider tooltip, by
            // contrast, shows the per-item value whenever a target exists.
            var surfacePitchText = currentProfile.GetSurfacePitchDeg == null
                ? "n/a"
                : $"{ClutterDebugState.GetSurfacePitchDeg(currentProfile, targetCode):0} deg";
            var wholePileYText = currentProfile.GetWholePileYOffset == null
                ? "n/a"
                : $"{ClutterDebugState.GetWholePileYOffset(currentProfile, targetCode):0.000}";
            // Comparing with true treats a missing delegate like false, so a profile without it
            // reads "custom on".
            var profileModeText = currentProfile.GetCustomProfilesDisabled?.Invoke() == true
                ? "auto only"
                : "custom on";
            SingleComposer.GetDynamicText(StatusKey)
                .SetNewText($"{currentProfile.Title}, target {targetCode}. {profileModeText}. Global scale {ClutterDebugState.GetExtraScaleMultiplier(currentProfile, targetCode):0.00}x, separation {ClutterDebugState.GetExtraSeparationMultiplier(currentProfile, targetCode):0.00}x, surface slope {surfacePitchText}, whole y {wholePileYText}, visible piles {visiblePileCountText}, pile scale {scale:0.00}x, x {offset.X:0.000}, y {offset.Y:0.000}, z {offset.Z:0.000}, rotX {rotX:0}, rotY {offset.W:0}, rotZ {rotZ:0}.", false, false, false);
        }

        /// <summary>
        /// A profile without the getter gets no suffix. Otherwise the label ends in " (auto)" or "
        /// (custom)".
        /// </summary>
        private string GetProfileModeSuffix()
        {
            if (currentProfile.GetCustomProfilesDisabled == null)
            {
                return string.Empty;
            }

            return currentProfile.GetCustomProfilesDisabled() ? " (auto)" : " (custom)";
        }

        /// <summary>
        /// Each handler that stores a change calls this afterwards, so nearby blocks redraw with
        /// the new values.
        /// </summary>
        private void Refresh()
        {
            ClutterDebugState.RefreshNearby(capi);
        }

        /// <summary>
        /// Decides whether targetCode counts as a real target. Most handlers return early when it
        /// does not, and the Sync methods switch to fallback values.
        /// </summary>
        private bool HasTarget()
        {
            return ClutterDebugState.HasTarget(targetCode);
        }

        /// <summary>
        /// Rounds to the nearest integer, so 1.25 gives 125 and 0.999 gives 100 rather than
        /// truncating to 99.
        /// </summary>
        private static int ToPercent(float value)
        {
            return (int)System.Math.Round(value * 100f);
        }
    }
}
