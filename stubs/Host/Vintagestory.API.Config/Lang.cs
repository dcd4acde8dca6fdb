// Stand-in for the host game's API.
using System;
using System.Collections.Generic;

namespace Vintagestory.API.Config
{
    /// <summary>Translations by key; an unknown key stands for itself. The arguments are formatted into the text.</summary>
    public static class Lang
    {
        public static Dictionary<string, string> Translations { get; } = new Dictionary<string, string>();

        public static string Get(string key, params object[] args)
        {
            string text = key != null && Translations.TryGetValue(key, out var t) ? t : key;
            if (text == null || args == null || args.Length == 0) return text;
            try { return string.Format(text, args); }
            catch (FormatException) { return text; }
        }
    }
}
