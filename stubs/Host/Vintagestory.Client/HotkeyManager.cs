// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace Vintagestory.Client
{
    /// <summary>The client's hotkeys by code (the same ones the input API holds).</summary>
    public class HotkeyManager
    {
        public Dictionary<string, HotKey> HotKeys { get; }

        public HotkeyManager(Dictionary<string, HotKey> hotKeys) { HotKeys = hotKeys; }
    }
}
