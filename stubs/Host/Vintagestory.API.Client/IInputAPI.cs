// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public interface IInputAPI
    {
        /// <summary>The system clipboard's text.</summary>
        string ClipboardText { get; set; }
        Dictionary<string, HotKey> HotKeys { get; }
        bool[] KeyboardKeyStateRaw { get; }
        bool[] KeyboardKeyState { get; }
        void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false);
        void RegisterHotKeyFirst(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false);
        void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
        HotKey GetHotKeyByCode(string toggleKeyCombinationCode);
        bool IsHotKeyPressed(string hotKeyCode);
        /// <summary>Whether the hotkey's keys are held.</summary>
        bool IsHotKeyPressed(HotKey hotKey);
        /// <summary>The camera's yaw as the mouse turned it (radians).</summary>
        float MouseYaw { get; set; }
        /// <summary>The camera's pitch as the mouse turned it (radians).</summary>
        float MousePitch { get; set; }
        /// <summary>Whether the game holds the mouse (no cursor shown).</summary>
        bool MouseGrabbed => false;
        /// <summary>The mouse buttons held now.</summary>
        MouseButtonState MouseButton { get; }
        /// <summary>The mouse cursor's screen position.</summary>
        int MouseX { get; }
        /// <summary>The mouse left a slot (its tooltip goes).</summary>
        void TriggerOnMouseLeaveSlot(Vintagestory.API.Common.ItemSlot slot);
        int MouseY { get; }
        /// <summary>Raised when the own player switches a control, before the player's controls see it.</summary>
        event OnEntityAction InWorldAction;
    }

    public enum HotkeyType { HelpAndOverlays, GUIOrOtherControls, InventoryHotkeys, CreativeTool, CreativeOrSpectatorTool, CharacterControls, DevTool, MouseModifiers, MouseControls, MovementControls }

    public class KeyCombination
    {
        public int KeyCode;
        public int? SecondKeyCode;
        public bool Ctrl;
        public bool Alt;
        public bool Shift;
        public bool OnKeyUp;
        public override string ToString() => (Ctrl ? "CTRL + " : "") + (Alt ? "ALT + " : "") + (Shift ? "SHIFT + " : "") + (GlKeys)KeyCode;
    }

    public class HotKey
    {
        public string Code;
        public string Name;
        public HotkeyType KeyCombinationType;
        public KeyCombination CurrentMapping;
        public KeyCombination DefaultMapping;
        public ActionConsumable<KeyCombination> Handler;
        public bool TriggerOnUpAlso;
        /// <summary>Whether the hotkey works while playing (no dialog open).</summary>
        public bool IsIngameHotkey;
    }
}
