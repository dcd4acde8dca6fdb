// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>
    /// Codes follow the game's key numbering, but F13 to F35, Clear, Sleep and NonUSBackSlash are
    /// missing; the explicit values keep the later keys at the same numbers.
    /// </summary>
    public enum GlKeys
    {
        Unknown = 0, ShiftLeft, ShiftRight, ControlLeft, ControlRight, LShift = ShiftLeft, RShift = ShiftRight, LControl = ControlLeft, RControl = ControlRight, AltLeft, AltRight, WinLeft, WinRight, Menu,
        F1 = 10, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Up = 45, Down, Left, Right, Enter, Escape, Space, Tab, BackSpace, Insert, Delete, PageUp, PageDown, Home, End, CapsLock, ScrollLock, PrintScreen, Pause, NumLock,
        Keypad0 = 67, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadDecimal, KeypadEnter,
        A = 83, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Number0 = 109, Number1, Number2, Number3, Number4, Number5, Number6, Number7, Number8, Number9,
        Tilde = 119, Minus, Plus, BracketLeft, BracketRight, Semicolon, Quote, Comma, Period, Slash, BackSlash,
        LBracket = BracketLeft,
        LastKey = 131
    }
}
