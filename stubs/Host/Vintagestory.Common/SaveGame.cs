// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace Vintagestory.Common
{
    /// <summary>The save game's mod data: named byte arrays kept for the life of the host (a host restarted on the same SaveGame finds them again).</summary>
    public class SaveGame : ISaveGame
    {
        public readonly Dictionary<string, byte[]> Data = new Dictionary<string, byte[]>();
        public int Seed { get; set; } = 12345;
        public string WorldName { get; set; } = "Test World";
        public string SavegameIdentifier { get; set; } = "00000000-test-world";
        public bool IsNew { get; set; } = true;
        public void StoreData(string name, byte[] value) => Data[name] = value;
        public void StoreData<T>(string name, T data) => Data[name] = SerializerUtil.Serialize(data);
        public byte[] GetData(string name) => Data.TryGetValue(name, out var v) ? v : null;
        public T GetData<T>(string name, T defaultValue = default) => Data.TryGetValue(name, out var v) && v != null ? SerializerUtil.Deserialize<T>(v) : defaultValue;
    }
}
