/*
 * Binds the toolbelt's client input: two hotkeys and one chat command. The V hotkey toggles the
 * slot dialog through GuiHandler when BeltDetect reports a belt; otherwise it hides the slot
 * dialog and closes the transform dialog. The B hotkey toggles a transform-editing dialog, which
 * is created on first use and shares the body renderer's SlotTransformManager. After Dispose sets
 * the disposed flag, the hotkey handlers return false and the chat command returns an error.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Toolbelt
{
    public sealed class InputHandler : IDisposable
    {
        private const string HotkeyCode = "toolbelt-open";
        private const string SlotTransformHotkeyCode = "toolbelt-slottransform";
        private const string ChatCommandRoot = "toolbelt";
        private const string ChatCommandRootAlias = "tb";

        private readonly ICoreClientAPI capi;
        private readonly BeltDetect beltDetect;
        private readonly GuiHandler guiHandles;
        private readonly ToolbeltBodyRenderer bodyRenderer;
        private ToolbeltSlotTransformDialog slotTransformDialog;
        private bool disposed;

        public InputHandler(ICoreClientAPI capi, BeltDetect beltDetect, GuiHandler guiHandles, ToolbeltBodyRenderer bodyRenderer)
        {
            this.capi = capi;
            this.beltDetect = beltDetect;
            this.guiHandles = guiHandles;
            this.bodyRenderer = bodyRenderer;

            RegisterHotkey();
            RegisterChatCommands();
        }

        private void RegisterHotkey()
        {
            // The code is registered only when absent, so an existing binding is reused rather
            // than registered twice. The handler below is set every time, so the key always calls
            // this instance.
            if (!capi.Input.HotKeys.ContainsKey(HotkeyCode))
            {
                capi.Input.RegisterHotKey(
                    HotkeyCode,
                    "Tool Belt",
                    GlKeys.V,
                    HotkeyType.GUIOrOtherControls,
                    false,
                    false,
                    false
                );
            }

            capi.Input.SetHotKeyHandler(HotkeyCode, OnCheckBeltHotKey);

            if (!capi.Input.HotKeys.ContainsKey(SlotTransformHotkeyCode))
            {
                capi.Input.RegisterHotKey(
                    SlotTransformHotkeyCode,
                    "Toolbelt Slot Transform",
                    GlKeys.B,
                    HotkeyType.GUIOrOtherControls,
                    false,
                    false,
                    false
                );
            }

            capi.Input.SetHotKeyHandler(SlotTransformHotkeyCode, OnToggleSlotTransformHotKey);
        }

        private void RegisterChatCommands()
        {
            var root = capi.ChatCommands.GetOrCreate(ChatCommandRoot)
                .WithDescription("Toolbelt commands")
                .WithRootAlias(ChatCommandRootAlias);

            // Builds the command path "toolbelt slottransforms save", which can also be reached
            // through the "tb" root alias.
            root.BeginSubCommand("slottransforms")
                .WithDescription("Slot transform JSON operations")
                .BeginSubCommand("save")
                .WithDescription("Save ToolbeltSlotTransforms.json now")
                .HandleWith(OnChatSaveSlotTransforms)
                .EndSubCommand()
                .EndSubCommand();
        }

        private TextCommandResult OnChatSaveSlotTransforms(TextCommandCallingArgs args)
        {
            if (disposed)
            {
                return TextCommandResult.Error("Toolbelt InputHandler is disposed.");
            }

            try
            {
                // An exception from saving becomes an error result that carries its message, so a
                // failed write is reported back instead of propagating.
                bodyRenderer.SlotTransformManager.SaveClientConfig();
                return TextCommandResult.Success("Saved ToolbeltSlotTransforms.json");
            }
            catch (Exception ex)
            {
                return TextCommandResult.Error("Failed to save ToolbeltSlotTransforms.json: " + ex.Message);
            }
        }

        private bool OnCheckBeltHotKey(KeyCombination comb)
        {
            if (disposed) return false;

            if (beltDetect.IsWearingBelt())
            {
                guiHandles.Toggle();
            }
            else
            {
                guiHandles.Hide();
                CloseSlotTransformDialog();
            }

            // The key counts as handled in both branches. False is returned only after disposal.
            return true;
        }

        private bool OnToggleSlotTransformHotKey(KeyCombination comb)
        {
            if (disposed) return false;

            // Without a belt, this key can only close an already open transform dialog. It never
            // creates one.
            if (!beltDetect.IsWearingBelt())
            {
                CloseSlotTransformDialog();
                return true;
            }

            EnsureSlotTransformDialog();

            if (slotTransformDialog.IsOpened())
            {
                slotTransformDialog.TryClose();
            }
            else
            {
                slotTransformDialog.TryOpen();
            }

            return true;
        }

        private void EnsureSlotTransformDialog()
        {
            if (slotTransformDialog == null)
            {
                // The dialog is built once and registered with the GUI. Later presses reuse the
                // same instance until Dispose releases it.
                slotTransformDialog = new ToolbeltSlotTransformDialog(capi, bodyRenderer.SlotTransformManager, 0);
                capi.Gui.RegisterDialog(slotTransformDialog);
            }
        }

        private void CloseSlotTransformDialog()
        {
            if (slotTransformDialog != null && slotTransformDialog.IsOpened())
            {
                slotTransformDialog.TryClose();
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;

            // Setting the handlers to null stops the hotkeys from calling into this disposed
            // instance. The registrations remain, which is why RegisterHotkey checks ContainsKey
            // before registering.
            if (capi.Input.HotKeys.ContainsKey(HotkeyCode))
            {
                capi.Input.SetHotKeyHandler(HotkeyCode, null);
            }

            if (capi.Input.HotKeys.ContainsKey(SlotTransformHotkeyCode))
            {
                capi.Input.SetHotKeyHandler(SlotTransformHotkeyCode, null);
            }

            CloseSlotTransformDialog();
            // The dialog is closed before it is disposed so that an open one leaves the screen.
            // The field is then cleared so the disposed instance is no longer referenced.
            slotTransformDialog?.Dispose();
            slotTransformDialog = null;
        }
    }
}
