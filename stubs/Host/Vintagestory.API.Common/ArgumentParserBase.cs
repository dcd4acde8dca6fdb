// Stand-in for the host game's API.
using System;

namespace Vintagestory.API.Common
{
    /// <summary>A typed command argument: parses from the front of the raw args; an optional one falls back to its default when no word is left. Subclasses override the parsing.</summary>
    public class ArgumentParserBase : ICommandArgumentParser
    {
        readonly Func<CmdArgs, TextCommandCallingArgs, (bool ok, object value)> parse;
        readonly object defaultValue;
        object value;
        protected string argName;
        protected bool isMandatoryArg;
        protected string lastErrorMessage;

        public ArgumentParserBase(string name, bool mandatory, object defaultValue, Func<CmdArgs, TextCommandCallingArgs, (bool ok, object value)> parse, string typeName = null)
        {
            argName = name; isMandatoryArg = mandatory; this.defaultValue = defaultValue; this.parse = parse; TypeName = typeName;
        }

        protected ArgumentParserBase(string argName, bool isMandatoryArg)
        {
            this.argName = argName; this.isMandatoryArg = isMandatoryArg;
        }

        public string ArgumentName => argName;
        public bool IsMandatoryArg => isMandatoryArg;
        public string TypeName { get; }
        public int ArgCount => 1;
        public string LastErrorMessage { get => lastErrorMessage; protected set => lastErrorMessage = value; }

        /// <summary>True when the last parse found no argument and used the default.</summary>
        public bool IsMissing { get; protected set; }

        public virtual void PreProcess(TextCommandCallingArgs args) { value = defaultValue; LastErrorMessage = null; IsMissing = false; }

        public virtual EnumParseResult TryProcess(TextCommandCallingArgs args, Action<AsyncParseResults> onReady = null)
        {
            if (args.RawArgs.Length == 0)
            {
                if (IsMandatoryArg) { LastErrorMessage = "Missing argument: " + ArgumentName; return EnumParseResult.Bad; }
                value = defaultValue;
                IsMissing = true;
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

        public virtual object GetValue() => value;
        public virtual void SetValue(object data) => value = data;
        public string GetSyntax() => IsMandatoryArg ? "<" + ArgumentName + ">" : "[" + ArgumentName + "]";
        /// <summary>The help line about this argument.</summary>
        public virtual string GetSyntaxExplanation(string indent) => indent + GetSyntax();
        /// <summary>The words this argument accepts (null: any).</summary>
        public virtual string[] GetValidRange(CmdArgs args) => null;
    }
}
