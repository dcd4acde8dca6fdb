// Stand-in for the host game's API.
using System;
using System.Globalization;
using System.Linq;

namespace Vintagestory.API.Common
{
    public class CommandArgumentParsers
    {
        readonly ICoreAPI api;

        public CommandArgumentParsers(ICoreAPI api) { this.api = api; }

        static ICommandArgumentParser Make(string name, bool mandatory, object def, Func<string, (bool, object)> parseWord)
            => new ArgumentParserBase(name, mandatory, def, (raw, _) => parseWord(raw.PopWord()));

        static (bool, object) ParseInt(string w) => int.TryParse(w, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? (true, v) : (false, null);
        static (bool, object) ParseLong(string w) => long.TryParse(w, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? (true, v) : (false, null);
        static (bool, object) ParseDouble(string w) => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? (true, v) : (false, null);
        static (bool, object) ParseFloat(string w) => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? (true, v) : (false, null);
        static (bool, object) ParseBool(string w)
        {
            w = w.ToLowerInvariant();
            if (w == "1" || w == "true" || w == "yes" || w == "on") return (true, true);
            if (w == "0" || w == "false" || w == "no" || w == "off") return (true, false);
            return (false, null);
        }

        public ICommandArgumentParser Int(string argName) => Make(argName, true, 0, ParseInt);
        public ICommandArgumentParser OptionalInt(string argName, int defaultValue = 0) => Make(argName, false, defaultValue, ParseInt);
        public ICommandArgumentParser IntRange(string argName, int min, int max) => Make(argName, true, 0, w => ParseInt(w) is (true, int v) && v >= min && v <= max ? (true, v) : (false, null));
        public ICommandArgumentParser OptionalIntRange(string argName, int min, int max, int defaultValue = 0) => Make(argName, false, defaultValue, w => ParseInt(w) is (true, int v) && v >= min && v <= max ? (true, v) : (false, null));
        public ICommandArgumentParser Long(string argName) => Make(argName, true, 0L, ParseLong);
        public ICommandArgumentParser OptionalLong(string argName, long defaultValue = 0) => Make(argName, false, defaultValue, ParseLong);
        public ICommandArgumentParser Double(string argName) => Make(argName, true, 0.0, ParseDouble);
        public ICommandArgumentParser OptionalDouble(string argName, double defaultValue = 0) => Make(argName, false, defaultValue, ParseDouble);
        public ICommandArgumentParser Float(string argName) => Make(argName, true, 0f, ParseFloat);
        public ICommandArgumentParser OptionalFloat(string argName, float defaultValue = 0) => Make(argName, false, defaultValue, ParseFloat);
        public ICommandArgumentParser Bool(string argName, string trueAlias = "on") => Make(argName, true, false, w => w.ToLowerInvariant() == trueAlias ? (true, true) : ParseBool(w));
        public ICommandArgumentParser OptionalBool(string argName, string trueAlias = "on") => Make(argName, false, false, w => w.ToLowerInvariant() == trueAlias ? (true, true) : ParseBool(w));
        public ICommandArgumentParser Word(string argName) => Make(argName, true, null, w => (true, w));
        public ICommandArgumentParser OptionalWord(string argName) => Make(argName, false, null, w => (true, w));
        /// <summary>
        /// This stub ignores the suggestions and accepts any single word, while the game's parser
        /// also offers them as completions.
        /// </summary>
        public ICommandArgumentParser Word(string argName, string[] wordSuggestions) => Word(argName);
        public ICommandArgumentParser WordRange(string argName, params string[] words) => Make(argName, true, null, w => words.Contains(w) ? (true, w) : (false, null));
        public ICommandArgumentParser OptionalWordRange(string argName, params string[] words) => Make(argName, false, null, w => words.Contains(w) ? (true, w) : (false, null));
        public ICommandArgumentParser All(string argName) => new ArgumentParserBase(argName, true, null, (raw, _) => (true, raw.PopAll()));
        public ICommandArgumentParser OptionalAll(string argName) => new ArgumentParserBase(argName, false, "", (raw, _) => (true, raw.PopAll()));
        public ICommandArgumentParser Unparsed(string argName, params string[] validRange) => new ArgumentParserBase(argName, false, null, (raw, _) => (true, raw.PeekWord()));

        public ICommandArgumentParser OnlinePlayer(string argName) => Make(argName, true, null, w =>
        {
            var p = api.World.AllOnlinePlayers.FirstOrDefault(pl => string.Equals(pl.PlayerName, w, StringComparison.OrdinalIgnoreCase));
            return p != null ? (true, p) : (false, null);
        });

        public ICommandArgumentParser PlayerUids(string argName) => Make(argName, true, null, w =>
        {
            var p = api.World.AllPlayers.FirstOrDefault(pl => string.Equals(pl.PlayerName, w, StringComparison.OrdinalIgnoreCase));
            return p != null ? (true, new[] { new PlayerUidName(p.PlayerUID, p.PlayerName) }) : (false, null);
        });
    }

    public class PlayerUidName
    {
        public string Uid;
        public string Name;
        public PlayerUidName(string uid, string name) { Uid = uid; Name = name; }
    }
}
