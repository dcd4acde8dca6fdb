// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface IAsset
    {
        string Name { get; }
        AssetLocation Location { get; }
        byte[] Data { get; set; }
        string ToText();
        T ToObject<T>(Newtonsoft.Json.JsonSerializerSettings settings = null);
        bool IsLoaded();
        /// <summary>Decodes the png asset.</summary>
        BitmapRef ToBitmap(Vintagestory.API.Client.ICoreClientAPI capi);
    }
}
