// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace Vintagestory.Common
{
    /// <summary>The client's settings, kept for the session.</summary>
    public class ClientSettings : ISettings
    {
        /// <summary>The field of view (degrees) starts at 70.</summary>
        public ISettingsClass<int> Int { get; } = new Values<int> { Stored = { ["fieldOfView"] = 70 } };
        public ISettingsClass<string> String { get; } = new Values<string>();
        public ISettingsClass<bool> Bool { get; } = new Values<bool>();
        public ISettingsClass<float> Float { get; } = new Values<float>();

        public class Values<T> : ISettingsClass<T>
        {
            public readonly Dictionary<string, T> Stored = new Dictionary<string, T>();
            public T Get(string key, T defaultValue = default) => Stored.TryGetValue(key, out var v) ? v : defaultValue;
            /// <summary>
            /// shouldTriggerWatchers is ignored; this stub keeps no watchers, so nothing is told of
            /// the change, whereas on the host the flag decides whether watchers hear of it.
            /// </summary>
            public void Set(string key, T value, bool shouldTriggerWatchers) => Stored[key] = value;
            public bool Exists(string key) => Stored.ContainsKey(key);
            public T this[string key] { get => Get(key); set => Stored[key] = value; }
        }
    }
}
