/*
 * Helpers on ICoreAPI that name a player by UID and check or require the side the code runs on.
 */
using System;
using Vintagestory.API.Common;

namespace Coinage.Extensions;

internal static class CoreAPIExtensions
{
    public static string GetPlayerNameByUID(this ICoreAPI api, string playerUID)
    {
        // Falls back to the text Unknown player when no player with that UID is found.
        return api.World.PlayerByUid(playerUID)?.PlayerName ?? "Unknown player";
    }

    public static bool IsServerSide(this ICoreAPI api)
    {
        return api.Side == EnumAppSide.Server;
    }

    public static bool IsClientSide(this ICoreAPI api)
    {
        return api.Side == EnumAppSide.Client;
    }

    public static void RequireServer(this ICoreAPI api)
    {
        if (!api.IsServerSide())
        {
            throw new AccessViolationException("must only be used on server");
        }
    }

    public static void RequireClient(this ICoreAPI api)
    {
        // Only the server side is rejected, so any other side passes this check.
        if (api.IsServerSide())
        {
            throw new AccessViolationException("must only be used on client");
        }
    }
}
