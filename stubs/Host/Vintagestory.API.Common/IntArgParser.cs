// Stand-in for the host game's API.
using System.Globalization;

namespace Vintagestory.API.Common
{
    /// <summary>A whole-number command argument within min..max; an optional one falls back to its default.</summary>
    public class IntArgParser : ArgumentParserBase
    {
        public IntArgParser(string argName, int defaultValue, bool isMandatoryArg) : this(argName, int.MinValue, int.MaxValue, defaultValue, isMandatoryArg) { }

        public IntArgParser(string argName, int min, int max, int defaultValue, bool isMandatoryArg = false)
            : base(argName, isMandatoryArg, defaultValue, (raw, _) => int.TryParse(raw.PopWord(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) && v >= min && v <= max ? (true, v) : (false, null))
        {
        }
    }
}
