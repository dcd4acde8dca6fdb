/*
 * Logs damage and kills that players deal to entities. Damage arrives through a Harmony postfix on
 * Entity.ReceiveDamage, which on the server calls the static OnEntityDamaged. Kills come from the
 * server's entity death event. The database and API sit in static fields that the constructor sets
 * and Dispose clears, so the static damage path logs nothing before construction or after
 * disposal.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using SepiaLog.Database;

namespace SepiaLog.Logging;

public class EntityLogger
{
    private static LogDatabase? _db;
    private static ICoreServerAPI _api = null!;

    public EntityLogger(ICoreServerAPI api, LogDatabase db)
    {
        _api = api;
        _db = db;

        if (SepiaLogCore.Config.LogEntityDamage || SepiaLogCore.Config.LogEntityKills)
        {
            api.Event.OnEntityDeath += OnEntityDeath;
        }
    }

    /// <summary>
    /// Called from Harmony patch when entity receives damage.
    /// </summary>
    public static void OnEntityDamaged(Entity entity, DamageSource damageSource, float damage)
    {
        if (_db is null || !SepiaLogCore.Config.LogEntityDamage) return;
        if (entity is null || damageSource is null) return;

        // Determine who caused the damage
        IServerPlayer? sourcePlayer = null;

        // The player is taken from SourceEntity first and then from CauseEntity, so damage whose
        // SourceEntity is not a player is still credited to a player CauseEntity.
        if (damageSource.SourceEntity is EntityPlayer srcPlayer)
            sourcePlayer = srcPlayer.Player as IServerPlayer;
        else if (damageSource.CauseEntity is EntityPlayer causePlayer)
            sourcePlayer = causePlayer.Player as IServerPlayer;

        // Only log player-caused damage
        if (sourcePlayer is null) return;

        // The casts truncate toward zero, so an X of -3.7 is logged as -3, not -4.
        var pos = entity.ServerPos;

        // Damage is stored in ExtraData with one decimal place, so a damage of 7 becomes "7.0
        // damage".
        _db.LogAction(
            sourcePlayer.PlayerUID,
            sourcePlayer.PlayerName,
            ActionType.EntityDamage,
            (int)pos.X, (int)pos.Y, (int)pos.Z,
            entityCode: entity.Code?.ToString(),
            extraData: $"{damage:F1} damage");
    }

    private void OnEntityDeath(Entity entity, DamageSource damageSource)
    {
        // The death event is subscribed when either flag is on, so this check keeps kills out when
        // only damage logging is enabled.
        if (_db is null || !SepiaLogCore.Config.LogEntityKills) return;
        if (entity is null || damageSource is null) return;

        // Determine who caused the death
        IServerPlayer? sourcePlayer = null;

        if (damageSource.SourceEntity is EntityPlayer srcPlayer)
            sourcePlayer = srcPlayer.Player as IServerPlayer;
        else if (damageSource.CauseEntity is EntityPlayer causePlayer)
            sourcePlayer = causePlayer.Player as IServerPlayer;

        // Only log player-caused kills
        if (sourcePlayer is null) return;

        var pos = entity.ServerPos;

        _db.LogAction(
            sourcePlayer.PlayerUID,
            sourcePlayer.PlayerName,
            ActionType.EntityKill,
            (int)pos.X, (int)pos.Y, (int)pos.Z,
            entityCode: entity.Code?.ToString());
    }

    public void Dispose()
    {
        if (SepiaLogCore.Config.LogEntityDamage || SepiaLogCore.Config.LogEntityKills)
        {
            _api.Event.OnEntityDeath -= OnEntityDeath;
        }

        _db = null;
        _api = null!;
    }
}

/// <summary>
/// Harmony patches for entity events.
/// </summary>
[HarmonyPatch]
[HarmonyPatchCategory("entityLogging")]
public static class EntityPatches
{
    [HarmonyPatch(typeof(Entity), nameof(Entity.ReceiveDamage))]
    [HarmonyPostfix]
    public static void OnEntityReceiveDamage(Entity __instance, DamageSource damageSource, float damage)
    {
        // Calls on the client side are skipped, so only the server reaches the logger.
        if (!__instance.Api.Side.IsServer()) return;
        EntityLogger.OnEntityDamaged(__instance, damageSource, damage);
    }
}
