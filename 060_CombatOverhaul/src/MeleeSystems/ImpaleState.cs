/*
 * Computes where an impaled target is held in front of its attacker, with ImpaleClientState
 * carrying the entity ids, hand and offsets this needs. GetAttachedPosition builds a forward
 * direction from the attacker's view, a horizontal right axis mirrored for the off hand and a
 * world up axis. It then offsets from shoulder height and lowers the result by part of the
 * target's height.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace CombatOverhaul.MeleeSystems;

internal sealed class ImpaleClientState
{
    public long AttackerEntityId { get; set; }
    public long TargetEntityId { get; set; }
    public bool MainHand { get; set; }
    /// <summary>
    /// By default, hold is 1.25 forward and target is 0.6 down; GetAttachedPosition adds the two
    /// per axis.
    /// </summary>
    public float[] HoldOffset { get; set; } = [0f, 0f, 1.25f];
    public float[] TargetOffset { get; set; } = [0f, -0.6f, 0f];
}

internal static class ImpalePositioning
{
    public static float[] NormalizeOffset(float[]? value, float[] fallback)
    {
        // Input with at least three elements is copied into a new three-element array; shorter or
        // null input returns the fallback array itself.
        return value is { Length: >= 3 }
            ? [value[0], value[1], value[2]]
            : fallback;
    }

    public static Vec3d GetAttachedPosition(
        EntityAgent attacker,
        Entity target,
        bool mainHand,
        float[] hold,
        float[] targetOffset,
        bool useServerPos)
    {
        EntityPos attackerPos = useServerPos ? attacker.ServerPos : attacker.Pos;
        Vec3f viewVector = attackerPos.GetViewVector();
        Vec3d forward = new(viewVector.X, viewVector.Y, viewVector.Z);
        // A near-zero view vector falls back to -Z so the following Normalize has a direction.
        if (forward.LengthSq() < 0.0001)
        {
            forward = new Vec3d(0, 0, -1);
        }

        forward.Normalize();
        Vec3d planarForward = new(forward.X, 0, forward.Z);
        if (planarForward.LengthSq() < 0.0001)
        {
            planarForward = new Vec3d(0, 0, -1);
        }

        planarForward.Normalize();
        // Turns the flat forward a quarter turn about the vertical axis; e.g. forward (0,0,-1)
        // gives right (1,0,0).
        Vec3d right = new(-planarForward.Z, 0, planarForward.X);
        if (!mainHand)
        {
            right.Mul(-1);
        }

        Vec3d up = new(0, 1, 0);
        float rightDistance = mainHand ? 0.28f : -0.28f;
        // E.g. an eye height of 1.7 gives a shoulder height of 1.53.
        float shoulderHeight = (float)attacker.LocalEyePos.Y * 0.9f;
        Vec3d offset = attackerPos.XYZ
            .Add(0, shoulderHeight, 0)
            .AddCopy(right * (rightDistance + hold[0] + targetOffset[0]))
            .AddCopy(up * (hold[1] + targetOffset[1]))
            .AddCopy(forward * (hold[2] + targetOffset[2]));
        // Lowers the point by 45% of the target's selection box height, e.g. 0.45 for a box one
        // block tall.
        offset.Y -= target.SelectionBox.YSize * 0.45;
        return offset;
    }
}
