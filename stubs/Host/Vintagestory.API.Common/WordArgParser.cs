// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>A one-word command argument.</summary>
    public class WordArgParser : ArgumentParserBase
    {
        public WordArgParser(string argName, bool isMandatoryArg) : base(argName, isMandatoryArg, null, (raw, _) => (true, raw.PopWord()))
        {
        }
    }
}
