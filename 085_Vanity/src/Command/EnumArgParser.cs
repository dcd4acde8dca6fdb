/*
 * Parses one word of a text command into a member of enum T, matching member names without regard
 * to case. PreProcess clears the previous result before each parse, TryProcess consumes the word
 * and stores the member or reports the allowed names, and GetValue hands the result to the command
 * handler.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vanity.Command;

/// <summary>
/// Contains a case-insensitive set of enum names or numbers that can be resolved from a text command input.
/// </summary>
class EnumArgParser<T> : ArgumentParserBase where T : struct, Enum
{
    private T? value;

    private readonly string[] enumNames = Enum.GetNames<T>();

    public EnumArgParser(string argName, bool isMandatoryArg) : base(argName, isMandatoryArg)
    {
    }

    public override string GetSyntaxExplanation(string indent)
    {
        return $"{indent}{GetSyntax()} is" + (isMandatoryArg ? "" : " (optionally)") + " one of the following words (case-insensitive): " + string.Join(", ", enumNames);
    }

    public override string[] GetValidRange(CmdArgs args)
    {
        return enumNames;
    }

    public override void PreProcess(TextCommandCallingArgs args)
    {
        base.PreProcess(args);
        // Reset so a failed parse cannot leave the previous call's member behind.
        value = null;
    }

    public override EnumParseResult TryProcess(TextCommandCallingArgs args, Action<AsyncParseResults>? onReady = null)
    {
        var word = args.RawArgs.PopWord();

        // TryParse also accepts numeric strings, so "99" parses to an undefined value; the
        // IsDefined check rejects it, while a number matching a member passes.
        if (!Enum.TryParse(word, true, out T result) || !Enum.IsDefined(result))
        {
            value = null;
            lastErrorMessage = $"{Lang.Get("Invalid word, not in word range")} [{string.Join(", ", enumNames)}]";
            return EnumParseResult.Bad;
        }

        value = result;
        return EnumParseResult.Good;
    }

    public override object? GetValue()
    {
        return value;
    }

    public override void SetValue(object data)
    {
        value = (T)data;
    }
}
