/*
 * Makes a frightened creature run from a living target entity or, when IsTalismanOfWarding is set,
 * from a fixed block position. StartExecute picks a gait, records the start time and starts a flee
 * path. ContinueExecute ends the task after ten seconds or once the creature is far enough from
 * the source; otherwise it refreshes the flee point at most once every 500 ms. Reaching the goal
 * or getting stuck just starts another flee path, so movement alone never ends the task.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.unique;

/**
 * Pathfinds to an entity and runs away from it until out of distance.
 */

public class AiTaskSpellEffectFearRM : AiTaskBaseTargetable
{
    public static string NAME { get; } = "AiTaskSpellEffectFearRM";
    public override bool AggressiveTargeting { get { return false; } } // Juuust in case it gets a target XD
    
    private readonly Vec3d targetPos = new Vec3d();
    
    /// <summary>
    /// StartExecute resets this because the wolf and elemental branches change it.
    /// </summary>
    private float moveSpeed = 0.02f;

    /// <summary>
    /// Both values are world milliseconds. fleeStartMs limits the run to fleeDurationMs, and
    /// nextRetargetMs limits flee point updates to one per 500 ms.
    /// </summary>
    private long fleeStartMs;
    private long nextRetargetMs;

    private float fleeingDistance = 30f;
    private float fleeDurationMs = 10000f; // 10 seconds
    
    // Talisman of Warding is a special case: the creature flees from a location instead of from an entity. All else operates the same.
    public bool IsTalismanOfWarding = false;
    private float wardingTriggerDistance = 5f; // If an entity gets within this distance of the warding location, fear kicks in.
    private float wardingFleeDistance = 12f; // The entity will flee until this distance.
    
    /// <summary>
    /// The warding source. In warding mode UpdateFleeTarget reads it without checking for null, so
    /// it relies on the null checks in ShouldExecute and ContinueExecute running first.
    /// </summary>
    public BlockPos targetBlockPos = null;
    
    public AiTaskSpellEffectFearRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
        : base(entity, taskConfig, aiConfig)
    {
        Id = NAME;
        Priority = 50.1f; // Higher than the fleeing entity's own FleeRM task (50.0) so fear always overrides fleeing.
        priorityForCancel = 50.2f;
        Slot = 0;
    }

    public override bool ShouldExecute()
    {
        // Warding location
        if (IsTalismanOfWarding)
        {
            if (targetBlockPos == null) return false;
            
            // Squared distances avoid a square root: being within 5 blocks means a squared
            // distance of at most 25.
            return entity.Pos.SquareDistanceTo(targetBlockPos.ToVec3d()) <= wardingTriggerDistance * wardingTriggerDistance;
        } 
        // Ye olde fear (by source)
        return targetEntity != null && targetEntity.Alive;
    }

    public override void StartExecute()
    {
        base.StartExecute();

        moveSpeed = 0.02f;
        if (entity.Code.Path.Contains("wolf-"))
        {
            moveSpeed = 0.035f;

            TryStartNewAnimation("run", 1.5f);
        }
        else if (entity.Code.Path.Contains("pig-"))
        {
            TryStartNewAnimation("run", 5f);
        }
        else if (entity.Code.Path.Contains("drifter-"))
        {
            TryStartNewAnimation("standrun", 1f);
        }
        else if (entity.Code.Path.Contains("elementaldrone-") || entity.Code.Path.Contains("elementalsentry-") || entity.Code.Path.Contains("elementalravager-"))
        {
            moveSpeed = 0.015f;
            TryStartNewAnimation("walk", 1f);
        }
        else
        {
            TryStartNewAnimation("run", 1.5f);
        }

        fleeStartMs = entity.World.ElapsedMilliseconds;
        nextRetargetMs = fleeStartMs + 500;

        StartNewFleePath();
    }

    public override bool ContinueExecute(float dt)
    {
        long nowMs = entity.World.ElapsedMilliseconds;

        if (nowMs - fleeStartMs >= fleeDurationMs) {
            return false;
        }
        if (IsTalismanOfWarding) {
            if (targetBlockPos == null) return false;
            
            // The release distance (12) is larger than the trigger distance (5). The creature
            // therefore keeps running well past the point where fear began, instead of switching
            // on and off at the edge.
            if (entity.Pos.SquareDistanceTo(targetBlockPos.ToVec3d()) >= wardingFleeDistance * wardingFleeDistance) {
                return false;
            }
        }
        else {
            if (targetEntity == null || !targetEntity.Alive)
            {
                return false;
            }
            
            // The comparison is squared, so 30 blocks becomes 900.
            if (entity.Pos.SquareDistanceTo(targetEntity.Pos) > fleeingDistance * fleeingDistance)
            {
                return false;
            }
        }

        // Same limiting practice as FleeRM
        if (nowMs >= nextRetargetMs)
        {
            UpdateFleeTarget();

            // An active traverser is retargeted in place. If it has stopped, a new walk is started
            // with fresh callbacks.
            if (pathTraverser.Active)
            {
                pathTraverser.CurrentTarget.Set(targetPos);
                pathTraverser.Retarget();
            }
            else
            {
                StartNewFleePath();
            }

            nextRetargetMs = nowMs + 500;
        }

        return true;
    }

    public override void FinishExecute(bool cancelled)
    {
        pathTraverser.Stop();
        base.FinishExecute(cancelled);
    }

    private void StartNewFleePath()
    {
        UpdateFleeTarget();

        pathTraverser.WalkTowards(targetPos, moveSpeed, 0.2f, OnGoalReached, OnStuck);
    }

    private void UpdateFleeTarget()
    {
        // dirYaw points from the creature toward the source. updateTargetPosFleeMode takes that
        // yaw and fills targetPos, which the traverser then follows.
        float dirYaw;
        if (IsTalismanOfWarding)
        {
            Vec3d targetVec3d = targetBlockPos.ToVec3d();
            dirYaw = (float)Math.Atan2(targetVec3d.X - entity.Pos.X, targetVec3d.Z - entity.Pos.Z);
        }
        else
        {
            dirYaw = (float)Math.Atan2(targetEntity.Pos.X - entity.Pos.X, targetEntity.Pos.Z - entity.Pos.Z);    
        }
        
        updateTargetPosFleeMode(targetPos, dirYaw);
    }

    /// <summary>
    /// Because both callbacks start another path straight away, the run only ends through the
    /// checks in ContinueExecute.
    /// </summary>
    private void OnStuck()
    {
        // If we're stuck, just try to path out another way:
        StartNewFleePath();
    }

    private void OnGoalReached()
    {
        // If we've reached our goal again, just start a new escape path:
        StartNewFleePath();
    }

    // Clone of the AnimationStop and replaced with AnimationStart lmao
    private void TryStartNewAnimation(string animIn, float speedIn)
    {
        // Skips an animation that is already playing. A configured animation is cloned before its
        // speed is overridden; if none is configured, a minimal one is built.
        if (!entity.AnimManager.IsAnimationActive(animIn))
        {
            RunNewAnimation(animIn, speedIn);
            entity.AnimManager.AnimationsDirty = true;
        }
    }
    private void RunNewAnimation(string animIn, float speedIn)
    {
        AnimationMetaData animationMetaData = entity.Properties.Client.Animations.FirstOrDefault((AnimationMetaData a) => a.Code == animIn);
        if (animationMetaData != null)
        {
            animMeta = animationMetaData.Clone();
            animMeta.AnimationSpeed = speedIn;
        }
        else
        {
            animMeta = new AnimationMetaData
            {
                Code = animIn,
                Animation = animIn,
                AnimationSpeed = speedIn
            }.Init();
            animMeta.EaseInSpeed = 1f;
            animMeta.EaseOutSpeed = 1f;
        }
        entity.AnimManager.StartAnimation(animMeta);
    }
}
