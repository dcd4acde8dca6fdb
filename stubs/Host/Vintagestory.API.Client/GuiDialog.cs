// Stand-in for the host game's API.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Vintagestory.API.Client
{
    /// <summary>A dialog: opened and closed through TryOpen/TryClose, toggled by its hotkey once registered with the GUI API.</summary>
    public abstract class GuiDialog : IDisposable
    {
        public class DlgComposers : IEnumerable<KeyValuePair<string, GuiComposer>>
        {
            readonly Dictionary<string, GuiComposer> dict = new Dictionary<string, GuiComposer>();
            public GuiComposer this[string key] { get => dict.TryGetValue(key, out var c) ? c : null; set { if (value == null) dict.Remove(key); else dict[key] = value; } }
            public IEnumerable<GuiComposer> Values => dict.Values;
            public IEnumerable<string> Keys => dict.Keys;
            public void Remove(string key) => dict.Remove(key);
            public bool ContainsKey(string key) => dict.ContainsKey(key);
            public GuiComposer[] ToArray() => new List<GuiComposer>(dict.Values).ToArray();
            public void ClearComposers() { foreach (var c in dict.Values) c.Dispose(); dict.Clear(); }
            public IEnumerator<KeyValuePair<string, GuiComposer>> GetEnumerator() => dict.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => dict.GetEnumerator();
        }

        protected ICoreClientAPI capi;
        protected bool opened;
        protected bool focused;
        public DlgComposers Composers = new DlgComposers();
        /// <summary>The bounds of the dialog's main composer.</summary>
        public virtual ElementBounds Bounds => SingleComposer?.Bounds;
        public event Action OnOpened;
        public event Action OnClosed;

        protected GuiDialog(ICoreClientAPI capi) { this.capi = capi; }

        public virtual GuiComposer SingleComposer { get => Composers["single"]; set => Composers["single"] = value; }
        public abstract string ToggleKeyCombinationCode { get; }
        public virtual string DebugName => GetType().Name;
        public virtual EnumDialogType DialogType => EnumDialogType.Dialog;
        public virtual double DrawOrder => 0.1;
        /// <summary>The order in which open dialogs are offered input (lower first).</summary>
        public virtual double InputOrder => 0.5;
        public virtual bool Focused => focused;
        public virtual bool Focusable => true;
        public virtual bool PrefersUngrabbedMouse => true;
        /// <summary>Whether the dialog takes every key and mouse input while open.</summary>
        public virtual bool CaptureAllInputs() => false;
        /// <summary>Whether the dialog takes the raw mouse (the world then gets no mouse input).</summary>
        public virtual bool CaptureRawMouse() => false;
        public virtual bool DisableMouseGrab => false;
        public virtual bool UnregisterOnClose => false;
        public virtual bool ShouldReceiveRenderEvents() => opened;
        public virtual bool ShouldReceiveKeyboardEvents() => focused;
        public virtual bool ShouldReceiveMouseEvents() => IsOpened();
        public virtual float ZSize => 150;

        public virtual void OnBlockTexturesLoaded() { }
        public virtual void OnLevelFinalize() { }
        public virtual void OnOwnPlayerDataReceived() { }
        public virtual void OnGuiOpened() { }
        public virtual void OnGuiClosed() { }
        protected virtual void OnFocusChanged(bool on) { }
        public virtual bool IsOpened() => opened;
        public virtual bool IsOpened(string dialogComposerName) => opened;
        public virtual void Focus() => focused = true;
        public virtual void UnFocus() => focused = false;

        public virtual bool TryOpen() => TryOpen(true);
        public virtual bool TryOpen(bool withFocus)
        {
            if (opened) return false;
            opened = true;
            if (withFocus) focused = true;
            (capi?.Gui as IGuiAPIHost)?.DialogOpened(this);
            OnGuiOpened();
            OnOpened?.Invoke();
            return true;
        }

        public virtual bool TryClose()
        {
            if (!opened) return false;
            opened = false;
            focused = false;
            (capi?.Gui as IGuiAPIHost)?.DialogClosed(this);
            OnGuiClosed();
            OnClosed?.Invoke();
            return true;
        }

        public virtual bool Toggle() => opened ? TryClose() : TryOpen();
        public virtual void ClearComposers() => Composers.ClearComposers();

        public virtual void OnRenderGUI(float deltaTime) { foreach (var c in Composers.Values) c.Render(deltaTime); }
        public virtual void OnFinalizeFrame(float dt) { }
        public virtual void OnBeforeRenderFrame3D(float deltaTime) { }
        /// <summary>
        /// Unlike the game, which stops once a composer marks the key event handled, this stub
        /// hands every key down to all composers regardless.
        /// </summary>
        public virtual void OnKeyDown(KeyEvent args) { foreach (var c in Composers.Values) c.OnKeyDown(args, focused); }
        public virtual void OnKeyUp(KeyEvent args) { }
        /// <summary>
        /// Empty in this stub, while the game passes key presses on to each composer, so text
        /// fields here receive no typed characters.
        /// </summary>
        public virtual void OnKeyPress(KeyEvent args) { }
        /// <summary>
        /// This closes every dialog type, while the game returns false for HUD dialogs and leaves
        /// them open.
        /// </summary>
        public virtual bool OnEscapePressed() => TryClose();
        public virtual void OnMouseDown(MouseEvent args) { foreach (var c in Composers.Values) c.OnMouseDown(args); }
        public virtual void OnMouseUp(MouseEvent args) { foreach (var c in Composers.Values) c.OnMouseUp(args); }
        public virtual void OnMouseMove(MouseEvent args) { foreach (var c in Composers.Values) c.OnMouseMove(args); }
        /// <summary>
        /// Empty in this stub, while the game forwards the wheel to each composer, so scrollable
        /// elements here never see it.
        /// </summary>
        public virtual void OnMouseWheel(MouseWheelEventArgs args) { }
        public virtual void Dispose() { foreach (var c in Composers.Values) c.Dispose(); }

        /// <summary>The screen places a small dialog may dock to.</summary>
        [Flags]
        public enum EnumPosFlag { RightMid = 1, RightTop = 2, RightBot = 4, LeftMid = 8, LeftTop = 16, LeftBot = 32 }

        static readonly Dictionary<string, EnumPosFlag> occupiedPos = new Dictionary<string, EnumPosFlag>();

        /// <summary>The first place of the given kind that no open dialog occupies (right side first); 0 when all are taken.</summary>
        public EnumPosFlag GetFreePos(string code)
        {
            occupiedPos.TryGetValue(code, out var used);
            foreach (EnumPosFlag f in Enum.GetValues(typeof(EnumPosFlag))) if ((used & f) == 0) return f;
            return 0;
        }
        public void OccupyPos(string code, EnumPosFlag pos) { occupiedPos.TryGetValue(code, out var used); occupiedPos[code] = used | pos; }
        public void FreePos(string code, EnumPosFlag pos) { if (occupiedPos.TryGetValue(code, out var used)) occupiedPos[code] = used & ~pos; }
        public bool IsRight(EnumPosFlag pos) => (pos & (EnumPosFlag.RightMid | EnumPosFlag.RightTop | EnumPosFlag.RightBot)) != 0;
        /// <summary>Vertical shift of a docked dialog: -1 top, 1 bottom, 0 middle.</summary>
        public float YOffsetMul(EnumPosFlag pos) => (pos & (EnumPosFlag.RightTop | EnumPosFlag.LeftTop)) != 0 ? -1 : (pos & (EnumPosFlag.RightBot | EnumPosFlag.LeftBot)) != 0 ? 1 : 0;
        /// <summary>Horizontal shift of a docked dialog: -1 on the right, 1 on the left.</summary>
        public float XOffsetMul(EnumPosFlag pos) => IsRight(pos) ? -1 : 1;
    }

    /// <summary>The host side of the GUI API that dialogs report opening and closing to.</summary>
    public interface IGuiAPIHost
    {
        void DialogOpened(GuiDialog dialog);
        void DialogClosed(GuiDialog dialog);
    }
}
