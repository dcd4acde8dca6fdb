/*
 * Plays the water-fill sound at the local player's entity when a wash starts, and does nothing if
 * the client API, world, player or entity is not yet available.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace manualdishes;

public static class Effects
{
    /// <summary>
    /// Created once and reused for every call.
    /// </summary>
    private static readonly AssetLocation WaterFillSound =
        new AssetLocation("sounds/effect/water-fill");

    public static void PlayWaterFill(ICoreClientAPI capi)
    {
        if (capi == null) return;
        if (capi.World == null) return;

        var player = capi.World.Player;
        if (player == null) return;
        if (player.Entity == null) return;

        // Volume 1.0, falloff 32 tiles
        capi.World.PlaySoundAt(
            WaterFillSound,
            player.Entity,
            null,
            randomizePitch: false,
            range: 32f,
            volume: 1f
        );
    }
}
