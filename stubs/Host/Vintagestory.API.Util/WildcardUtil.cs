// Stand-in for the host game's API.
using System.Text.RegularExpressions;

namespace Vintagestory.API.Util
{
    public static class WildcardUtil
    {
        /// <summary>True when the text matches the pattern, where each "*" stands for any run of characters (case-insensitive).</summary>
        public static bool Match(string needle, string haystack)
        {
            if (needle == null || haystack == null) return false;
            if (!needle.Contains('*')) return string.Equals(needle, haystack, System.StringComparison.OrdinalIgnoreCase);
            return Regex.IsMatch(haystack, "^" + Regex.Escape(needle).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>Same domain and the path matches the pattern's path.</summary>
        public static bool Match(Vintagestory.API.Common.AssetLocation needle, Vintagestory.API.Common.AssetLocation haystack)
            => needle != null && haystack != null && string.Equals(needle.Domain, haystack.Domain, System.StringComparison.OrdinalIgnoreCase) && Match(needle.Path, haystack.Path);
    }
}
