// Stand-in for the host game's API.
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    public class Asset : IAsset
    {
        public Asset(byte[] data, AssetLocation location) { Data = data; Location = location; }
        public Asset(byte[] data, AssetLocation location, IAssetOrigin origin) : this(data, location) { Origin = origin; }
        /// <summary>Where it was read from, and its file there.</summary>
        public IAssetOrigin Origin { get; set; }
        public string FilePath { get; set; }
        public string Name => Location.Path.Substring(Location.Path.LastIndexOf('/') + 1);
        public AssetLocation Location { get; }
        public byte[] Data { get; set; }
        public string ToText() => Encoding.UTF8.GetString(Data).TrimStart('\uFEFF');
        public T ToObject<T>(JsonSerializerSettings settings = null) => JsonConvert.DeserializeObject<T>(ToText(), settings);
        public bool IsLoaded() => Data != null;
        public BitmapRef ToBitmap(Vintagestory.API.Client.ICoreClientAPI capi) => BitmapExternal.FromPng(Data);
    }
}
