// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A kind of asset: its code is the top folder of its files in a domain (e.g. "shapes").</summary>
    public class AssetCategory
    {
        public string Code { get; }
        public AssetCategory(string code) { Code = code; }
        public override string ToString() => Code;
    }
}
