/*
 * Holds one stored action record: who acted, what kind of action, the integer block coordinates,
 * the optional block, entity or item codes, a quantity and free text, plus a timestamp.
 * GetDateTime turns the timestamp into local time, and GetDescription builds a short verb phrase
 * from the action kind and the code fields that kind uses.
 */
using System;

namespace SepiaLog.Database;

/// <summary>
/// Represents a logged action entry.
/// </summary>
public class ActionLogEntry
{
    public long Id { get; set; }
    /// <summary>
    /// Seconds since the Unix epoch, as read by GetDateTime.
    /// </summary>
    public long Timestamp { get; set; }
    public string PlayerUid { get; set; } = null!;
    public string PlayerName { get; set; } = null!;
    public ActionType ActionType { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Z { get; set; }
    public string? BlockCode { get; set; }
    public string? EntityCode { get; set; }
    public string? ItemCode { get; set; }
    public int Quantity { get; set; }
    public string? ExtraData { get; set; }

    public DateTime GetDateTime() => DateTimeOffset.FromUnixTimeSeconds(Timestamp).LocalDateTime;

    public string GetDescription()
    {
        return ActionType switch
        {
            ActionType.BlockBreak => $"broke {BlockCode}",
            ActionType.BlockPlace => $"placed {BlockCode}",
            ActionType.ContainerOpen => "opened container",
            ActionType.ContainerClose => "closed container",
            ActionType.ContainerItemAdd => $"added {Quantity}x {ItemCode}",
            ActionType.ContainerItemRemove => $"removed {Quantity}x {ItemCode}",
            ActionType.EntityDamage => $"damaged {EntityCode}" + (ExtraData != null ? $" ({ExtraData})" : ""),
            ActionType.EntityKill => $"killed {EntityCode}",
            _ => "unknown action"
        };
    }
}
