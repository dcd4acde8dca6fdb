/*
 * Writes debug log lines only when the mod system reports debug logging as enabled for the given
 * world, replacing null format arguments with a placeholder first.
 */
using System;
using Vintagestory.API.Common;

namespace FoodPreferences;

internal static class FoodPreferenceDebug
{
    public static bool IsEnabled(IWorldAccessor? world = null)
        => FoodPreferencesModSystem.IsDebugLoggingEnabled(world);

    public static void Log(IWorldAccessor world, string format, params object[] args)
    {
        if (!IsEnabled(world))
        {
            return;
        }

        // The null-conditional call skips logging when world is null.
        world?.Logger.Debug(format, NormalizeArgs(args));
    }

    public static void Log(ILogger logger, IWorldAccessor? world, string format, params object[] args)
    {
        if (!IsEnabled(world))
        {
            return;
        }

        logger?.Debug(format, NormalizeArgs(args));
    }

    private static object[] NormalizeArgs(object[] args)
    {
        // Returns the shared empty array rather than allocating one when no arguments were passed.
        if (args.Length == 0)
        {
            return Array.Empty<object>();
        }

        object[] normalized = new object[args.Length];
        for (int i = 0; i < args.Length; i++)
        {
            // Each null argument becomes a visible placeholder string in the log output.
            normalized[i] = args[i] ?? "<null>";
        }

        return normalized;
    }
}
