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
    }
}
