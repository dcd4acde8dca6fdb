using System;
using Vintagestory.API.Client;

namespace InputsLib;

/// <summary>
/// Marks a method of an IActionsHandler as the handler of a hotkey, registered once under its code
/// with the given name (a lang key) and default key; the method must match
/// ActionsManagerPlayerBehavior.HotkeyEventCallbackDelegate.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public sealed class HotkeyEventHandlerAttribute : Attribute
{
    public HotkeyEventHandlerAttribute(string hotkeyCode, string hotkeyName, GlKeys key, HotkeyType hotkeyType = HotkeyType.CharacterControls, bool alt = false, bool ctrl = false, bool shift = false)
    {
        HotkeyCode = hotkeyCode;
        HotkeyName = hotkeyName;
        Key = key;
        HotkeyType = hotkeyType;
        Alt = alt;
        Ctrl = ctrl;
        Shift = shift;
    }

    public string HotkeyCode { get; }
    public string HotkeyName { get; }
    public GlKeys Key { get; }
    public HotkeyType HotkeyType { get; }
    public bool Alt { get; }
    public bool Ctrl { get; }
    public bool Shift { get; }
}
