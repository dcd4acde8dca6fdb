/*
 * An AI task that walks an entity back to its owner once it drifts too far away. ShouldExecute
 * sometimes refreshes the owner through GetGuardedEntity. It then passes a second random gate and
 * a sit check before testing whether the distance exceeds maxDistance. StartExecute paths toward
 * the owner's current position, and the task continues only while the path traverser reports
 * ready. The owner is looked up by a stored player UID first, with a stored entity id as the
 * fallback.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Vintagestory.ServerMods.NoObf;

namespace dravolor.src.common.entity.aitask
{
    public class AiTaskFollowOwnerRM : AiTaskStayCloseToEntity
    {
        public static string NAME { get; } = "followowner_rm";
        public Entity guardedEntity;

        public AiTaskFollowOwnerRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { Id = NAME; }

        public override bool ShouldExecute()
        {
            // The owner lookup runs on roughly one call in ten, so guardedEntity keeps its last
            // value between refreshes and stays null until the first refresh lands.
            if (entity.World.Rand.NextDouble() < 0.1)
            {
                guardedEntity = GetGuardedEntity();
            }
            if (guardedEntity == null)
            {
                return false;
            }

            if (rand.NextDouble() > 0.1f) return false;
            if (entity.WatchedAttributes.GetBool("commandSit", false) == true) return false;
            targetEntity = guardedEntity;
            double x = guardedEntity.Pos.X;
            double y = guardedEntity.Pos.Y;
            double z = guardedEntity.Pos.Z;
            // Squared distances are compared, so no square root is needed; with maxDistance 4, the
            // task starts only beyond a squared distance of 16, i.e. more than 4 blocks away.
            return (double)entity.Pos.SquareDistanceTo(x, y, z) > (double)(maxDistance * maxDistance);
        }


        public override void StartExecute()
        {
            base.StartExecute();
            float range = targetEntity.SelectionBox.XSize;
            // The goal tolerance is the owner's selection box width plus 0.2, so the walk ends
            // once the entity is about that close rather than at the exact point.
            pathTraverser.NavigateTo_Async(targetEntity.Pos.XYZ, moveSpeed, range + 0.2f, OnGoalReached, OnStuck, base.tryTeleport, 1000, 1);
            targetOffset.Set(entity.World.Rand.NextDouble() * 2.0 - 1.0, 0.0, entity.World.Rand.NextDouble() * 2.0 - 1.0);
            stuck = false;
        }

        public override bool CanContinueExecute()
        {
            return pathTraverser.Ready;
        }

        public Entity GetGuardedEntity()
        {
            var ownerplayer = entity.WatchedAttributes.GetString("entity-watchedattribute-petowner_rm");
            if(ownerplayer != null)
            {
                
                    if (entity.World.PlayerByUid(ownerplayer) != null)
                    {
                        return (Entity)entity.World.PlayerByUid(ownerplayer).Entity;
                    }
                
            }
                // Reached when no UID is stored or that player is not found; GetLong yields 0 when
                // the id attribute is absent.
                return entity.World.GetEntityById(entity.WatchedAttributes.GetLong("entity-watchedattribute-petowner-id_rm"));
        }
    }
}
