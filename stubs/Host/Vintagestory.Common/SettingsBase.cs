// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Vintagestory.Common
{
    /// <summary>Settings stored by key.</summary>
    public class SettingsBase
    {
        public readonly Dictionary<string, int> IntSettings = new Dictionary<string, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetIntSetting(string key) => IntSettings.TryGetValue(key, out var value) ? value : 0;
    }
}
