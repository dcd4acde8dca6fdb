/*
 * Looks up the entity that a directed target order points at. It reads the target id and start
 * time from watched attributes and returns the entity only while the order is under five minutes
 * old and the target exists and is alive. Otherwise it returns null and removes the stale
 * attributes as it goes.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace RepairableLocust
{
    public static class DirectedTargetUtil
    {
        public static Entity GetValidDirectedTarget(EntityAgent entity)
        {
            long targetId = entity.WatchedAttributes.GetLong("directTargetEntityId", -1);
            // The default of -1 means no order; any negative id counts as absent.
            if (targetId < 0) return null;

            long startMs = entity.WatchedAttributes.GetLong("directTargetStartMs", -1);
            // An id without a start time cannot expire, so only the id is removed.
            if (startMs < 0)
            {
                entity.WatchedAttributes.RemoveAttribute("directTargetEntityId");
                entity.WatchedAttributes.MarkPathDirty("directTargetEntityId");
                return null;
            }

            long elapsedMs = entity.World.ElapsedMilliseconds;
            // The limit is 300000 ms, five minutes. For example, with startMs 10000 and elapsed
            // 320000 the age is 310000, so the order is cleared.
            if (elapsedMs - startMs > 300000)
            {
                entity.WatchedAttributes.RemoveAttribute("directTargetEntityId");
                entity.WatchedAttributes.RemoveAttribute("directTargetStartMs");
                entity.WatchedAttributes.MarkPathDirty("directTargetEntityId");
                entity.WatchedAttributes.MarkPathDirty("directTargetStartMs");
                return null;
            }

            Entity target = entity.World.GetEntityById(targetId);
            // A despawned or dead target clears both attributes, so later calls return null at the
            // first check.
            if (target == null || !target.Alive)
            {
                entity.WatchedAttributes.RemoveAttribute("directTargetEntityId");
                entity.WatchedAttributes.RemoveAttribute("directTargetStartMs");
                entity.WatchedAttributes.MarkPathDirty("directTargetEntityId");
                entity.WatchedAttributes.MarkPathDirty("directTargetStartMs");
                return null;
            }

            return target;
        }
    }
}
