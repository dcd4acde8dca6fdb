/*
 * Finds the living, non-item entity the player is aiming at. Every candidate within 12 blocks is
 * checked against a ray cast from the player's eyes. Among the boxes whose centre lies close
 * enough to that ray, the one nearest along the ray wins. The method returns null when no
 * candidate qualifies.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using System;

namespace RepairableLocust;

public static class HackingSpearUtility
{
    public static Entity FindDirectedTarget(EntityAgent byEntity)
    {
        // The eye point is the feet position raised by the local eye height. The ray starts from
        // there, not from the feet.
        var eyePos = byEntity.Pos.XYZ.AddCopy(0, byEntity.LocalEyePos.Y, 0);
        var viewVec = byEntity.Pos.GetViewVector();
        var dir = new Vec3d(viewVec.X, viewVec.Y, viewVec.Z);
        // The direction is normalised so that the dot product below gives distance along the ray
        // in blocks.
        dir.Normalize();

        Entity target = null;
        double lastDist = double.MaxValue;

        var entities = byEntity.World.GetEntitiesAround(
            byEntity.Pos.XYZ, 12, 12,
            (e) => e != byEntity
                && e.Alive
                && e is not EntityItem
        );

        foreach (var entity in entities)
        {
            // Selection boxes are relative to the entity, so the box is shifted to world
            // coordinates before its centre is taken.
            var cub = entity.SelectionBox.ToDouble().Translate(entity.Pos.X, entity.Pos.InternalY, entity.Pos.Z);
            var center = new Vec3d(
                (cub.X1 + cub.X2) * 0.5,
                (cub.Y1 + cub.Y2) * 0.5,
                (cub.Z1 + cub.Z2) * 0.5
            );

            var toCenter = center.SubCopy(eyePos);
            double along = toCenter.Dot(dir);
            // Centres behind the player (negative projection) or more than 12 blocks down the ray
            // are ignored.
            if (along < 0) continue;
            if (along > 12) continue;

            var projPoint = eyePos.AddCopy(dir.X * along, dir.Y * along, dir.Z * along);
            double perp = center.DistanceTo(projPoint);
            double entitySizeX = cub.X2 - cub.X1;
            double entitySizeY = cub.Y2 - cub.Y1;
            // The tolerance grows with box size. For example, a box 1 wide and 0.5 tall gives
            // max(1, 0.5) * 0.75 + 0.35 = 1.1 blocks.
            double radius = Math.Max(entitySizeX, entitySizeY) * 0.75 + 0.35;

            if (perp <= radius)
            {
                // Ties on the ray are settled by distance along it, not by how close the centre is
                // to the ray, so the first box in line wins.
                if (along < lastDist)
                {
                    lastDist = along;
                    target = entity;
                }
            }
        }

        return target;
    }
}
