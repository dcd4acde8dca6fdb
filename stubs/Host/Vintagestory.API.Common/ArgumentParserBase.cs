// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    /// <summary>A typed command argument: parses from the front of the raw args; an optional one falls back to its default when no word is left.</summary>
    public class ArgumentParserBase : ICommandArgumentParser
    {
        readonly Func<CmdArgs, TextCommandCallingArgs, (bool ok, object value)> parse;
        readonly object defaultValue;
        object value;

        public ArgumentParserBase(string name, bool mandatory, object defaultValue, Func<CmdArgs, TextCommandCallingArgs, (bool ok, object value)> parse, string typeName = null)
        {
            ArgumentName = name; IsMandatoryArg = mandatory; this.defaultValue = defaultValue; this.parse = parse; TypeName = typeName;
        }

        public string ArgumentName { get; }
        public bool IsMandatoryArg { get; }
        public string TypeName { get; }
        public int ArgCount => 1;
        public string LastErrorMessage { get; protected set; }

        public void PreProcess(TextCommandCallingArgs args) { value = defaultValue; LastErrorMessage = null; }

        public EnumParseResult TryProcess(TextCommandCallingArgs args, Action<AsyncParseResults> onReady = null)
        {
            if (args.RawArgs.Length == 0)
            {
                if (IsMandatoryArg) { LastErrorMessage = "Missing argument: " + ArgumentName; return EnumParseResult.Bad; }
                value = defaultValue;
                return EnumParseResult.Good;
            }
            var (ok, v) = parse(args.RawArgs, args);
            if (!ok)
            {
                LastErrorMessage = "Invalid value for argument " + ArgumentName;
                return EnumParseResult.Bad;
            }
            value = v;
            return EnumParseResult.Good;
        }

        public object GetValue() => value;
        public void SetValue(object data) => value = data;
        public string GetSyntax() => IsMandatoryArg ? "<" + ArgumentName + ">" : "[" + ArgumentName + "]";
    }
}
