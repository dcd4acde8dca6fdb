using System;
using System.Linq;

using Vintagestory.API.Common;

namespace InputsLib.Utils;

public static class LoggerUtil
{
    private const string _prefix = "[Inputs lib]";

    private const string _markPrefix = "inptlb-";

    public static void Notify(ICoreAPI? api, object caller, string format)
    {
        api?.Logger?.Notification(Format(caller, format));
    }

    public static void Notify(ICoreAPI? api, Type type, string format) 
    {
        api?.Logger?.Notification(Format(type, format));
    }

    public static void Warn(ICoreAPI? api, object caller, string format)
    {
        api?.Logger?.Warning(Format(caller, format));
    }

    public static void Warn(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.Warning(Format(type, format));
    }

    public static void Error(ICoreAPI? api, object caller, string format)
    {
        api?.Logger?.Error(Format(caller, format));
    }

    public static void Error(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.Error(Format(type, format));
    }

    public static void Debug(ICoreAPI? api, object caller, string format)
    {
        api?.Logger?.Debug(Format(caller, format));
    }

    public static void Debug(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.Debug(Format(type, format));
    }

    public static void Verbose(ICoreAPI? api, object caller, string format)
    {
        api?.Logger?.VerboseDebug(Format(caller, format));
    }

    public static void Verbose(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.VerboseDebug(Format(type, format));
    }

    public static void Audit(ICoreAPI? api, object caller, string format)
    {
        api?.Logger?.Audit(Format(caller, format));
    }

    public static void Audit(ICoreAPI? api, Type type, string format)
    {
        api?.Logger?.Audit(Format(type, format));
    }

    public static void Dev(ICoreAPI? api, object caller, string format)
    {
#if DOTNET_DEBUG
        api?.Logger?.Notification("[Inputs lib] Developer debug message: " + Format(caller, format));
#endif
    }

    public static void Dev(ICoreAPI? api, Type type, string format)
    {
#if DOTNET_DEBUG
        api?.Logger?.Notification("[Inputs lib] Developer debug message: " + Format(type, format));
#endif
    }

    public static void Dev(ICoreAPI? api, string format)
    {
#if DOTNET_DEBUG
        api?.Logger?.Notification("[Inputs lib] Developer debug message: " + Format(format));
#endif
    }

    public static void Mark(ICoreAPI? api, string marker)
    {
        api?.World?.FrameProfiler?.Mark(_markPrefix, marker);
    }

    public static string Format(object caller, string format)
    {
        return $"{_prefix} [{GetCallerTypeName(caller)}] {format}".Replace("{", "{{").Replace("}", "}}");
    }

    public static string Format(Type type, string format)
    {
        return $"{_prefix} [{GetTypeName(type)}] {format}".Replace("{", "{{").Replace("}", "}}");
    }

    public static string Format(string format)
    {
        return $"{_prefix} {format}".Replace("{", "{{").Replace("}", "}}");
    }

    public static string GetCallerTypeName(object caller)
    {
        Type type = caller.GetType();

        if (type.IsGenericType)
        {
            string name = type.Name.Split('`', StringSplitOptions.RemoveEmptyEntries)[0];
            string allParamsStr = type.GetGenericArguments().Select(GetTypeName).Aggregate((first, second) => first + "," + second);
            return $"{name}<{allParamsStr}>";
        }

        return type.Name;
    }

    public static string GetTypeName(Type type)
    {
        if (type.IsGenericType)
        {
            string name = type.Name.Split('`', StringSplitOptions.RemoveEmptyEntries)[0];
            string allParamsStr = type.GetGenericArguments().Select(GetTypeName).Aggregate((first, second) => first + "," + second);
            return $"{name}<{allParamsStr}>";
        }

        return type.Name;
    }
}
