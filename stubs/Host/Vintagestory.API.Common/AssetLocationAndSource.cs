// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An asset location and, for error messages, where it was asked for.</summary>
    public class AssetLocationAndSource : AssetLocation
    {
        public object Source;

        public AssetLocationAndSource(AssetLocation loc) : base(loc.Domain, loc.Path) { }
        public AssetLocationAndSource(AssetLocation loc, string source) : this(loc) { Source = source; }
    }
}
