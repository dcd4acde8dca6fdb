/*
 * Helpers shared by the per-stick config classes. A config's LoadOrCreate calls BuildPath and then
 * Sanitize on its Stats dictionary. Its computed properties later call GetFloatStat and
 * GetBoolStat, which accept the same loose value types that Sanitize leaves in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WalkingStick
{
    internal static class StickConfigHelper
    {
        public const string Folder = "WalkingSticks";

        public const string StatWalkingSpeed = "WalkingSpeed";
        public const string StatHunger = "Hunger";
        public const string StatAutoStep = "AutoStep";

        /// <summary>
        /// For example, "walkingstick-crude" becomes "WalkingSticks/walkingstick-crude.json".
        /// </summary>
        public static string BuildPath(string codePath)
            => Folder + "/" + codePath + ".json";

        /// <summary>
        /// Only the exact, case-sensitive code "walkingstick" gets defaults; any other code gets an
        /// empty dictionary, so every stat then reads as 0 or false. Each call returns a new
        /// dictionary.
        /// </summary>
        public static Dictionary<string, object> DefaultStatsFor(string codePath)
        {
            if (string.Equals(codePath, "walkingstick", StringComparison.Ordinal))
            {
                return new Dictionary<string, object>
                {
                    [StatWalkingSpeed] = 5f,
                    [StatHunger] = -10f,
                    [StatAutoStep] = true
                };
            }

            return new Dictionary<string, object>();
        }

        public static string CommentForSingleStick()
        {
            return
                "Stats applied for this stick. Delete or leave it empty to ignore a stat."
                + "'WalkingSpeed': movement speed. "
                + "'Hunger': hunger rate. "
                + "'AutoStep': Autostep 1 blocks height.";
        }

        /// <summary>
        /// Normalizes stats in place. Whole-number types are kept. A NaN or infinite float or
        /// double becomes 0. A string becomes its invariant-culture float, so "2.5" gives 2.5f and
        /// "fast" gives 0. A bool becomes 0, and any other type is left unchanged.
        /// </summary>
        public static void Sanitize(Dictionary<string, object> stats)
        {
            if (stats == null) return;

            foreach (var key in new[] { StatWalkingSpeed, StatHunger })
            {
                if (!stats.TryGetValue(key, out var raw)) continue;

                switch (raw)
                {
                    case float f:
                        if (float.IsNaN(f) || float.IsInfinity(f)) stats[key] = 0f;
                        break;
                    case double d:
                        if (double.IsNaN(d) || double.IsInfinity(d)) stats[key] = 0f;
                        break;
                    case string s:
                        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
                            stats[key] = parsed;
                        else
                            stats[key] = 0f;
                        break;
                    case int:
                    case long:
                    case short:
                    case byte:
                        break;
                    case bool:
                        stats[key] = 0f;
                        break;
                }
            }

            // AutoStep is always rewritten as a bool: "TRUE" gives true, 0.0 gives false and 3
            // gives true. Any unlisted type, including short, gives false.
            if (stats.TryGetValue(StatAutoStep, out var autoRaw))
            {
                var b = autoRaw switch
                {
                    bool x => x,
                    string s => s.Equals("true", StringComparison.OrdinalIgnoreCase),
                    int i => i != 0,
                    long l => l != 0,
                    float f => Math.Abs(f) > float.Epsilon,
                    double d => Math.Abs(d) > double.Epsilon,
                    _ => false
                };
                stats[StatAutoStep] = b;
            }
        }

        /// <summary>
        /// A missing key, a null dictionary, an unparsable string or an unlisted type returns def.
        /// For example, "-10" returns -10f, while true returns def.
        /// </summary>
        public static float GetFloatStat(Dictionary<string, object> stats, string key, float def = 0f)
        {
            if (stats == null || !stats.TryGetValue(key, out var raw)) return def;

            return raw switch
            {
                float f => f,
                double d => (float)d,
                int i => i,
                long l => l,
                short sh => sh,
                byte b => b,
                string s when float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) => p,
                _ => def
            };
        }

        /// <summary>
        /// Unlike GetFloatStat, a string never falls back to def: only a case-insensitive "true"
        /// gives true, so "yes" gives false.
        /// </summary>
        public static bool GetBoolStat(Dictionary<string, object> stats, string key, bool def = false)
        {
            if (stats == null || !stats.TryGetValue(key, out var raw)) return def;

            return raw switch
            {
                bool b => b,
                string s => s.Equals("true", StringComparison.OrdinalIgnoreCase),
                int i => i != 0,
                long l => l != 0,
                float f => Math.Abs(f) > float.Epsilon,
                double d => Math.Abs(d) > double.Epsilon,
                _ => def
            };
        }
    }
}
