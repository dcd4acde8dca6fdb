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

        /// <summary>When code matches search (same domain, "*" in the path matching any run), the replace location with its "*" filled by what the search's "*" matched; else null.</summary>
        public static Vintagestory.API.Common.AssetLocation WildCardReplace(Vintagestory.API.Common.AssetLocation code, Vintagestory.API.Common.AssetLocation search, Vintagestory.API.Common.AssetLocation replace)
        {
            if (code == null || search == null || replace == null || !Match(search, code)) return null;
            if (!search.Path.Contains('*')) return replace.Clone();
            var m = Regex.Match(code.Path, "^" + Regex.Escape(search.Path).Replace("\\*", "(.*)") + "$", RegexOptions.IgnoreCase);
            return new Vintagestory.API.Common.AssetLocation(replace.Domain, replace.Path.Replace("*", m.Groups[1].Value));
        }

        /// <summary>Same domain and the path matches the pattern's path.</summary>
        public static bool Match(Vintagestory.API.Common.AssetLocation needle, Vintagestory.API.Common.AssetLocation haystack)
            => needle != null && haystack != null && string.Equals(needle.Domain, haystack.Domain, System.StringComparison.OrdinalIgnoreCase) && Match(needle.Path, haystack.Path);
    }
}
