/*
 * Holds a creature still: starting the task stops any path movement, and the task ends once
 * rootDurationMs of world time has passed. Its priority of 50.5 is the highest of the spell tasks
 * here.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.unique;

/**
 * Custom task that does nothing, but is immediate (since immobilization must feel immediate).
 */
public class AiTaskSpellEffectRootRM : AiTaskBaseTargetable
{
    public static string NAME { get; } = "AiTaskSpellEffectRootRM";
    public override bool AggressiveTargeting { get { return false; } } // Juuust in case it gets a target XD
    
    private long rootStartMs;
    private float rootDurationMs = 10000f;

    public AiTaskSpellEffectRootRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
        : base(entity, taskConfig, aiConfig)
    {
        Id = NAME;
        Priority = 50.5f; // Priority and priorityForCancel together determine what AI behaviors are cancelled and when
        priorityForCancel = 50.6f;
        Slot = 0;
    }

    public override bool ShouldExecute()
    {
        return true;
    }

    public override void StartExecute()
    {
        base.StartExecute();

        rootStartMs = entity.World.ElapsedMilliseconds;
        
        // Ends any walk already in progress, so the hold starts immediately.
        pathTraverser.Stop();
    }

    public override bool ContinueExecute(float dt)
    {
        long nowMs = entity.World.ElapsedMilliseconds;

        // The end is timed by world time, not dt. Example: with rootDurationMs at 10000, a start
        // at 5000 ms holds until 15000 ms.
        return nowMs - rootStartMs < rootDurationMs;
    }

    public override void FinishExecute(bool cancelled)
    {
        // Stops the traverser again in case anything started it during the hold.
        pathTraverser.Stop();
        base.FinishExecute(cancelled);
    }
}
