// Stand-in for the host game's API.
namespace Vintagestory.API.Util
{
    public static class StringUtil
    {
        /// <summary>Ordinal equality.</summary>
        /// <summary>Whether s starts with value, comparing ordinally.</summary>
        /// <summary>The text with its first letter upper case.</summary>
        public static string UcFirst(this string text) => string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        public static bool StartsWithFast(this string s, string value) => s.StartsWith(value, System.StringComparison.Ordinal);
        public static bool EqualsFast(this string s, string value) => string.Equals(s, value, System.StringComparison.Ordinal);
        public static bool EqualsFastIgnoreCase(this string s, string value) => string.Equals(s, value, System.StringComparison.OrdinalIgnoreCase);
        public static bool EndsWithOrdinal(this string s, string value) => s.EndsWith(value, System.StringComparison.Ordinal);
        public static bool StartsWithOrdinal(this string s, string value) => s.StartsWith(value, System.StringComparison.Ordinal);

        /// <summary>The text as a number (invariant culture); the default when it is null or no number.</summary>
        /// <summary>The text as a whole number; the default when it is null or no number.</summary>
        public static int ToInt(this string text, int defaultValue = 0)
            => int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public static float ToFloat(this string text, float defaultValue = 0)
            => float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
    }
}
