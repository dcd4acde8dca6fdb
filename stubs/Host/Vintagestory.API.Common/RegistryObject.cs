// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public abstract class RegistryObject
    {
        public AssetLocation Code;
        public string Class;

        public string FirstCodePart(int atPosition = 0)
        {
            var parts = Code?.Path?.Split('-');
            return parts != null && atPosition < parts.Length ? parts[atPosition] : null;
        }

        public string LastCodePart(int posFromRight = 0)
        {
            var parts = Code?.Path?.Split('-');
            return parts != null && posFromRight < parts.Length ? parts[parts.Length - 1 - posFromRight] : null;
        }

        /// <summary>The code's path without its first <paramref name="partsCount"/> dash-separated parts.</summary>
        public string CodeEndWithoutParts(int partsCount)
        {
            var parts = Code?.Path?.Split('-');
            return parts == null ? null : string.Join("-", parts, System.Math.Min(partsCount, parts.Length), parts.Length - System.Math.Min(partsCount, parts.Length));
        }

        public bool WildCardMatch(AssetLocation wildCard) => wildCard?.WildCardMatch(Code) ?? false;
        public bool WildCardMatch(string wildCard) => WildCardMatch(new AssetLocation(wildCard));
        public bool WildCardMatch(string[] wildCards) => System.Array.Exists(wildCards, WildCardMatch);

        public AssetLocation CodeWithPath(string path) => Code.CopyWithPath(path);
        /// <summary>The code with the part at that place ('-'-separated, counted from the start) replaced.</summary>
        public AssetLocation CodeWithPart(string part, int atPosition = 0)
        {
            var parts = Code.Path.Split('-');
            parts[atPosition] = part;
            return Code.CopyWithPath(string.Join("-", parts));
        }
        public AssetLocation CodeWithParts(params string[] components)
        {
            var parts = Code.Path.Split('-');
            int start = parts.Length - components.Length;
            for (int i = 0; i < components.Length; i++) parts[start + i] = components[i];
            return Code.CopyWithPath(string.Join("-", parts));
        }
    }
}
