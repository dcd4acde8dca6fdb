using System;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace shipwright;

/// <summary>
/// The plug-in's boat entity; its storage is reachable from within the player's picking range.
/// </summary>
public class EntityShipwrightBoat : Entity
{
    public bool InRangeOf(Vec3d pos, float rangeSq, float range)
    {
        // Cheap per-axis reject before the squared distance.
        if (Math.Abs(Pos.X - pos.X) > range || Math.Abs(Pos.Y - pos.Y) > range || Math.Abs(Pos.Z - pos.Z) > range) return false;
        return Pos.InRangeOf(pos, rangeSq);
    }
}
