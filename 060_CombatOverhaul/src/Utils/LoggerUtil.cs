using System;
using Vintagestory.API.Common;

namespace CombatOverhaul.Utils;

/// <summary>Writes to the side's log with the mod's prefix and the calling type's name.</summary>
public static class LoggerUtil
{
    private const string _prefix = "[Combat Overhaul]";

    public static void Notify(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.Notification(Format(type, format));
    }

    public static void Warn(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.Warning(Format(type, format));
    }

    /// <summary>Braces are doubled, since the logger formats the text.</summary>
    public static string Format(Type type, string format)
    {
        return $"{_prefix} [{type.Name}] {format}".Replace("{", "{{").Replace("}", "}}");
    }
}
