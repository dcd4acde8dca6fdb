// Stand-in for the host game's API.
namespace Vintagestory.API.Util
{
    public static class StringUtil
    {
        /// <summary>Ordinal equality.</summary>
        /// <summary>Whether s starts with value, comparing ordinally.</summary>
        public static bool StartsWithFast(this string s, string value) => s.StartsWith(value, System.StringComparison.Ordinal);
        public static bool EqualsFast(this string s, string value) => string.Equals(s, value, System.StringComparison.Ordinal);
        public static bool EndsWithOrdinal(this string s, string value) => s.EndsWith(value, System.StringComparison.Ordinal);
        public static bool StartsWithOrdinal(this string s, string value) => s.StartsWith(value, System.StringComparison.Ordinal);

        /// <summary>The text as a number (invariant culture); the default when it is null or no number.</summary>
        public static float ToFloat(this string text, float defaultValue = 0)
            => float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
    }
}
