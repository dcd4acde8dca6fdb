// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>The client's hotkeys; Press(code) calls the handler set for it.</summary>
    public class InputAPI : IInputAPI
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public string ClipboardText { get; set; }
        public Dictionary<string, HotKey> HotKeys { get; } = new Dictionary<string, HotKey>();

        /// <summary>The game's own movement controls are there from the start.</summary>
        public InputAPI()
        {
            foreach (var (code, name, key) in new[] { ("walkforward", "Walk forward", GlKeys.W), ("walkbackward", "Walk backward", GlKeys.S), ("walkleft", "Walk left", GlKeys.A), ("walkright", "Walk right", GlKeys.D), ("jump", "Jump", GlKeys.Space), ("sneak", "Sneak", GlKeys.ShiftLeft), ("sprint", "Sprint", GlKeys.ControlLeft) })
            {
                var comb = new KeyCombination { KeyCode = (int)key };
                HotKeys[code] = new HotKey { Code = code, Name = name, KeyCombinationType = HotkeyType.MovementControls, CurrentMapping = comb, DefaultMapping = comb, IsIngameHotkey = true };
            }
        }
        public bool[] KeyboardKeyStateRaw { get; } = new bool[512];
        public bool[] KeyboardKeyState => KeyboardKeyStateRaw;

        public void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false)
        {
            var comb = new KeyCombination { KeyCode = (int)key, Alt = altPressed, Ctrl = ctrlPressed, Shift = shiftPressed };
            HotKeys[hotkeyCode] = new HotKey { Code = hotkeyCode, Name = name, KeyCombinationType = type, CurrentMapping = comb, DefaultMapping = comb };
            OnRegistered?.Invoke($"hotkey {hotkeyCode} ({key})");
        }

        /// <summary>Told of each registered hotkey (the client adds it to what the start reports).</summary>
        public System.Action<string> OnRegistered;

        public void RegisterHotKeyFirst(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false)
            => RegisterHotKey(hotkeyCode, name, key, type, altPressed, ctrlPressed, shiftPressed);

        public void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler)
        {
            if (HotKeys.TryGetValue(hotkeyCode, out var hk)) hk.Handler = handler;
        }

        /// <summary>Whether the key of the hotkey is held (KeyboardKeyStateRaw).</summary>
        public bool IsHotKeyPressed(string hotKeyCode) => GetHotKeyByCode(hotKeyCode) is HotKey hk && KeyboardKeyStateRaw[hk.CurrentMapping.KeyCode];

        public bool IsHotKeyPressed(HotKey hotKey) => hotKey?.CurrentMapping != null && KeyboardKeyStateRaw[hotKey.CurrentMapping.KeyCode];
        public float MouseYaw { get; set; }
        public float MousePitch { get; set; }
        public MouseButtonState MouseButton { get; } = new MouseButtonState();
        public int MouseX { get; set; }
        public void TriggerOnMouseLeaveSlot(ItemSlot slot) { }
        public int MouseY { get; set; }

        public event OnEntityAction InWorldAction;

        /// <summary>Runs the InWorldAction handlers; false when one of them refused the switch.</summary>
        public bool TriggerInWorldAction(EnumEntityAction action, bool on)
        {
            var handled = EnumHandling.PassThrough;
            InWorldAction?.Invoke(action, on, ref handled);
            return handled == EnumHandling.PassThrough;
        }

        public HotKey GetHotKeyByCode(string toggleKeyCombinationCode) => toggleKeyCombinationCode != null && HotKeys.TryGetValue(toggleKeyCombinationCode, out var hk) ? hk : null;

        /// <summary>Called for a pressed hotkey that has no handler (the GUI toggles dialogs bound to it).</summary>
        public System.Func<string, bool> Fallback;

        /// <summary>Presses a hotkey: returns what its handler returned; without a handler the fallback runs.</summary>
        public bool Press(string hotkeyCode)
        {
            var hk = GetHotKeyByCode(hotkeyCode);
            if (hk?.Handler != null) return hk.Handler(hk.CurrentMapping);
            return Fallback?.Invoke(hotkeyCode) ?? false;
        }
    }
}
