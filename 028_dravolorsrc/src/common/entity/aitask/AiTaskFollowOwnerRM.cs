/*
 * Sends a companion back toward its owner when it strays beyond maxDistance, unless commandSit is
 * set. ShouldExecute finds the owner and makes the decision, StartExecute starts pathing, and the
 * task continues while the path traverser reports ready.
 */
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask;

public class AiTaskFollowOwnerRM : AiTaskStayCloseToEntity {
  public new static string NAME { get; } = "followowner_rm";

  public Entity guardedEntity;

  public AiTaskFollowOwnerRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) {
    Id = NAME;
  }

  public override bool ShouldExecute() {
    // The owner is looked up again on only about one call in ten, so guardedEntity can stay stale
    // or null for several calls.
    if (entity.World.Rand.NextDouble() < 0.1) {
      guardedEntity = GetGuardedEntity();
    }

    if (guardedEntity is null) return false;
    if (rand.NextDouble() > 0.1f) return false;
    if (entity.WatchedAttributes.GetBool("commandSit")) return false;

    targetEntity = guardedEntity;

    var tdist = guardedEntity.Pos.X;
    var tpos = guardedEntity.Pos.Y;
    var rdist = guardedEntity.Pos.Z;

    // Compares squared distances to avoid a root: with maxDistance 4 and a 5-block gap, 25 > 16,
    // so the task runs.
    return (double) entity.Pos.SquareDistanceTo(tdist, tpos, rdist) > (double) (maxDistance * maxDistance);
  }

  public override void StartExecute() {
    base.StartExecute();

    // The goal radius is the target's selection box width plus 0.2.
    var pos = targetEntity.SelectionBox.XSize;

    pathTraverser.NavigateTo_Async(
      targetEntity.Pos.XYZ,
      moveSpeed,
      pos + 0.2f,
      OnGoalReached,
      OnStuck,
      tryTeleport,
      1000,
      1
    );
    targetOffset.Set(
      entity.World.Rand.NextDouble() * 2d - 1d,
      0.0d,
      entity.World.Rand.NextDouble() * 2d - 1d
    );
    stuck = false;
  }

  public override bool CanContinueExecute() {
    return pathTraverser.Ready;
  }

  public Entity GetGuardedEntity() {
    // The owner's player UID is checked first; if no player matches it, the stored entity id is
    // used instead.
    var guardName = entity.WatchedAttributes.GetString("entity-watchedattribute-petowner_rm");

    if (guardName is not null) {
      if (entity.World.PlayerByUid(guardName) is not null) {
        return entity.World.PlayerByUid(guardName).Entity;
      }
    }

    var guardId = entity.WatchedAttributes.GetLong("entity-watchedattribute-petowner-id_rm");

    return entity.World.GetEntityById(guardId);
  }
}
