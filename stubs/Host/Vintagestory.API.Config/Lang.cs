// Stand-in for the host game's API.
using System;
using System.Collections.Generic;

namespace Vintagestory.API.Config
{
    /// <summary>Translations by key; an unknown key stands for itself. The arguments are formatted into the text.</summary>
    public static class Lang
    {
        public static Dictionary<string, string> Translations { get; } = new Dictionary<string, string>();

        /// <summary>Whether the key has a translation.</summary>
        public static bool HasTranslation(string key, bool findWildcarded = true, bool logErrors = true) => key != null && Translations.ContainsKey(key);

        /// <summary>The translation without formatting; an unknown key stands for itself.</summary>
        public static string GetUnformatted(string key) => key != null && Translations.TryGetValue(key, out var t) ? t : key;

        /// <summary>As Get, in the given language (the stand-in has one language).</summary>
        public static string GetL(string langcode, string key, params object[] args) => Get(key, args);

        /// <summary>The translation, or null when the key has none.</summary>
        public static string GetIfExists(string key, params object[] args) => HasTranslation(key) ? Get(key, args) : null;

        /// <summary>Like Get, but a translation key may hold * wildcards that match the asked key.</summary>
        public static string GetMatching(string key, params object[] args)
        {
            if (key != null && !Translations.ContainsKey(key))
            {
                foreach (var k in Translations.Keys)
                {
                    if (k.Contains('*') && System.Text.RegularExpressions.Regex.IsMatch(key, "^" + System.Text.RegularExpressions.Regex.Escape(k).Replace("\\*", ".*") + "$")) return Get(k, args);
                }
            }
            return Get(key, args);
        }

        public static string Get(string key, params object[] args)
        {
            string text = key != null && Translations.TryGetValue(key, out var t) ? t : key;
            if (text == null || args == null || args.Length == 0) return text;
            try { return string.Format(text, args); }
            catch (FormatException) { return text; }
        }
    }
}
