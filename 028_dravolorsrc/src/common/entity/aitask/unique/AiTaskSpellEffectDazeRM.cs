/*
 * Drives a dazed creature's movement as an AI task that is always ready to run. On start it picks
 * a gait animation from the entity code and a first wander point. Each tick it picks a new point
 * whenever the current one is missing or reached, and the traverser's goal and stuck callbacks
 * also request a new point. LoadNextWanderTarget samples up to fifteen random offsets and scores
 * each by habitat, liquid, nearby solid sides and, for land creatures, a fall check along the
 * path, then keeps the best. failedConsecutivePathfinds and wanderRangeMul are shared by the
 * callbacks and the search: repeated failures shrink the sampling radius, and successes let it
 * grow back to full size.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.unique;


/// <summary>
/// Disoriented/dizzy wander. Unlike WanderRM (which keeps moving toward one chosen
/// destination), this picks a fresh nearby random point every time it reaches the
/// previous one, so the creature lurches around in stumbling, half-random loops
/// rather than walking in a straight line. Borrows WanderRM's void/fluid coherence
/// checks so it doesn't voluntarily walk off edges or into holes.
/// </summary>
public class AiTaskSpellEffectDazeRM : AiTaskBaseTargetable
{
    public static string NAME { get; } = "AiTaskSpellEffectDazeRM";
    
    public override bool AggressiveTargeting { get { return false; } } // Juuust in case it gets a target XD


    /// <summary>
    /// Walk speed passed to WalkTowards. StartExecute resets it first because the elemental branch
    /// raises it, and the raised value would otherwise carry over into the next run.
    /// </summary>
    private float moveSpeed = 0.01f;
    /// <summary>
    /// Used only for the Air habitat: the most a target may sit above the rain-map height of its
    /// column, in blocks.
    /// </summary>
    private float maxHeight = 7f;
    /// <summary>
    /// Arrival distance passed to WalkTowards for each wander point.
    /// </summary>
    private float targetDistance = 0.12f;
    
    /// <summary>
    /// Counts consecutive reached-the-end-with-no-valid-target cycles. Higher means
    /// the creature is sealed in (or over a drop) and can't find anywhere safe to go,
    /// so we shrink the next search area to try to find something reachable in the
    /// time that remains before the curse wears off.
    /// </summary>
    private int failedConsecutivePathfinds;

    /// <summary>
    /// Current wander search-area multiplier, eased (not snapped) toward 1.0 over
    /// repeated reach-the-end-with-no-goal cycles so the creature heads back outward
    /// smoothly instead of jerking its search radius back a full step at a time.
    /// </summary>
    private float wanderRangeMul = 1f;

    /// <summary>
    /// Magnitude of the horizontal offset. It is drawn separately for X and for Z on each sample,
    /// given a random sign and scaled by wanderRangeMul.
    /// </summary>
    private NatFloat wanderRangeHorizontal = NatFloat.createInvexp(1f, 3f);
    
    /// <summary>
    /// Magnitude of the vertical offset, used the same way. For land creatures the sampled Y only
    /// sets the height where MoveDownToFloor begins.
    /// </summary>
    private NatFloat wanderRangeVertical = NatFloat.createStrongerInvexp(3f, 10f);
    
    /// <summary>
    /// Current wander point. Null means no point is set, which makes ContinueExecute ask for a new
    /// one on its next tick.
    /// </summary>
    private Vec3d mainTarget;

    /// <summary>
    /// These priorities sit between the fear task (50.1) and the root task (50.5) in this document,
    /// and all three use slot 0.
    /// </summary>
    public AiTaskSpellEffectDazeRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
        : base(entity, taskConfig, aiConfig)
    {
        Id = NAME;
        Priority = 50.3f;
        priorityForCancel = 50.4f;
        Slot = 0;
    }

    /// <summary>
    /// Nothing in this class limits when the task may start, and ContinueExecute never returns
    /// false, so a run lasts until something outside this class cancels it.
    /// </summary>
    public override bool ShouldExecute()
    {
        return true; // Always wander 
    }

    public override void StartExecute()
    {
        base.StartExecute();

        moveSpeed = 0.01f;
        // The gait is chosen by matching a substring of the entity code path. The checks run in
        // order, so the first match wins.
        if (entity.Code.Path.Contains("pig-"))
        {
            TryStartNewAnimation("run", 5f);
        }
        else if (entity.Code.Path.Contains("drifter-"))
        {
            TryStartNewAnimation("standwalk", 1.5f);
        }
        else if (entity.Code.Path.Contains("elementaldrone-") || entity.Code.Path.Contains("elementalsentry-") || entity.Code.Path.Contains("elementalravager-"))
        {
            moveSpeed = 0.015f;
            TryStartNewAnimation("walk", 15f);
        }
        else
        {
            TryStartNewAnimation("run", 1.5f);
        }

        StartNewWanderTarget();
    }

    public override bool ContinueExecute(float dt)
    {
        base.ContinueExecute(dt);

        // When the entity climbs against a face, check each axis separately. If the target lies in
        // the same direction as the face's normal on that axis, that coordinate is set to the
        // entity's own. The traverser then stops pushing into the face along that axis. Only the
        // traverser's current target is changed; mainTarget stays as it was.
        if (entity.Controls.IsClimbing && entity.Properties.CanClimbAnywhere && entity.ClimbingIntoFace != null)
        {
            BlockFacing climbAgainstFacing = entity.ClimbingIntoFace;
            if (Math.Sign(climbAgainstFacing.Normali.X) == Math.Sign(pathTraverser.CurrentTarget.X - entity.Pos.X))
            {
                pathTraverser.CurrentTarget.X = entity.Pos.X;
            }
            if (Math.Sign(climbAgainstFacing.Normali.Y) == Math.Sign(pathTraverser.CurrentTarget.Y - entity.Pos.Y))
            {
                pathTraverser.CurrentTarget.Y = entity.Pos.Y;
            }
            if (Math.Sign(climbAgainstFacing.Normali.Z) == Math.Sign(pathTraverser.CurrentTarget.Z - entity.Pos.Z))
            {
                pathTraverser.CurrentTarget.Z = entity.Pos.Z;
            }
        }

        // HorizontalSquareDistanceTo returns a squared distance, so 0.5 means within about 0.71
        // blocks in X and Z. Y is ignored, so a point a little above or below still counts as
        // reached.
        if (mainTarget == null || mainTarget.HorizontalSquareDistanceTo(entity.Pos.X, entity.Pos.Z) < 0.5f)
        {
            StartNewWanderTarget();
        }

        return true; // "Forever"
    }

    public override void FinishExecute(bool cancelled)
    {
        base.FinishExecute(cancelled);

        // Stops movement at once and clears the wander point, so no old target carries into the
        // next run.
        pathTraverser.Stop();
        mainTarget = null;
    }

    /// <summary>
    /// There are three outcomes. If no point is found, the traverser stops, and ContinueExecute
    /// retries every tick because mainTarget is null. If the traverser is already active, it is
    /// retargeted in place. Otherwise a new walk starts, and its goal and stuck callbacks both lead
    /// back here.
    /// </summary>
    private void StartNewWanderTarget()
    {
        mainTarget = LoadNextWanderTarget();

        if (mainTarget == null)
        {
            pathTraverser.Stop();
        } else if(pathTraverser.Active)
        {
            pathTraverser.CurrentTarget.Set(mainTarget);
            pathTraverser.Retarget();
        } else
        {
            pathTraverser.WalkTowards(mainTarget, moveSpeed, targetDistance, OnGoalReached, OnStuck);
        }
    }

    /// <summary>
    /// Each stuck report counts as a failure. Once there are more than ten in a row,
    /// LoadNextWanderTarget starts shrinking its radius.
    /// </summary>
    private void OnStuck()
    {
        failedConsecutivePathfinds++;
        StartNewWanderTarget();
    }

    private void OnGoalReached()
    {
        failedConsecutivePathfinds = 0; // Found a real wander point, so stop shrinking the search area.
        StartNewWanderTarget();
    }

    /* Borrowed from aitaskwander */
    private void TryStartNewAnimation(string animIn, float speedIn)
    {
        // Skips an animation that is already playing, so repeated calls don't restart it.
        if (!entity.AnimManager.IsAnimationActive(new string[] { animIn }))
        {
            RunNewAnimation(animIn, speedIn);
            entity.AnimManager.AnimationsDirty = true;
        }
    }
    private void RunNewAnimation(string animIn, float speedIn)
    {
        // A configured animation is cloned so that the speed override doesn't change the entity's
        // shared properties. If none is configured, a minimal one named after the code is built
        // instead.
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
	
    /* These three functions basically trimmed from wandertask (and tweaked a little) */
    private Vec3d LoadNextWanderTarget()
    {
        var mode = entity.Properties.Habitat;
        
        // The multiplier is read before this call adjusts it, so each adjustment only affects the
        // next search. Example: at 1.0 with twelve failures, this search still uses 1.0 and the
        // next one uses 0.9.
        float strengthMul = wanderRangeMul;
        Vec4d target = null;
        Vec4d targetPretest = new Vec4d();
        int i = 15; // Up from 5 OOTB. This time we scan a wider area for a valid landing spot, instead of giving up after a few tries.
        
        // Shrink or expand the search area based on how stuck we've been, so the
        // creature's cursed wander can penetrate outward again once it has escaped or
        // room appears.
        if (failedConsecutivePathfinds > 10)
        {
            // With more than ten failures the multiplier shrinks 10% per call, down to a floor of
            // 0.1. Otherwise it grows 10% per call, capped at 1.0. Example: starting from 0.5,
            // recovery goes 0.55, 0.605 and so on, reaching 1.0 after eight calls.
            wanderRangeMul = Math.Max(0.1f, wanderRangeMul * 0.9f);
        } else
        {
            wanderRangeMul = Math.Min(1f, wanderRangeMul * 1.1f);
        }
        while (i-- > 0)
        {
            // Each axis gets its own magnitude. rand.Next(2)*2-1 gives either -1 or 1 as the sign.
            double dx = wanderRangeHorizontal.nextFloat() * (rand.Next(2) * 2 - 1) * strengthMul;
            double dy = wanderRangeVertical.nextFloat() * (rand.Next(2) * 2 - 1) * strengthMul;
            double dz = wanderRangeHorizontal.nextFloat() * (rand.Next(2) * 2 - 1) * strengthMul;
            targetPretest.X = entity.Pos.X + dx;
            targetPretest.Y = entity.Pos.Y + dy;
            targetPretest.Z = entity.Pos.Z + dz;
            // W is the candidate's score. 1 is best and 0 rejects the point; the checks below can
            // only lower it.
            targetPretest.W = 1.0;

            switch (mode)
            {
                case EnumHabitat.Sea:
                        // Sea creatures accept only points whose fluid layer holds a liquid.
                        if (!entity.World.BlockAccessor.GetBlock(new BlockPos((int) targetPretest.X, (int) targetPretest.Y, (int) targetPretest.Z, entity.Pos.Dimension), BlockLayersAccess.Fluid).IsLiquid()) {
                            targetPretest.W = 0;
                        }
                    break;
                    
                case EnumHabitat.Land:
                        // Land points are first dropped onto a floor. A result of -1 means no
                        // floor was found within five blocks, which rejects the point.
                        targetPretest.Y = MoveDownToFloor((int)targetPretest.X, targetPretest.Y, (int)targetPretest.Z);
                        if (targetPretest.Y < 0) {
                            targetPretest.W = 0;
                        } else {
                            if (entity.World.BlockAccessor.GetBlock(new BlockPos((int) targetPretest.X, (int) targetPretest.Y, (int) targetPretest.Z, entity.Pos.Dimension), BlockLayersAccess.Fluid).IsLiquid()) {
                                // Liquid is allowed but halves the score, so a dry spot wins
                                // whenever one is sampled.
                                targetPretest.W *= 0.5f;
                            }

                            // Reject the spot if it will end up falling after moving
                            if (WillFallOnPath(targetPretest, dx, dz)) {
                                targetPretest.W = 0;
                            }
                        }
                    break;
                    
                case EnumHabitat.Air:
                        // Air points are capped at maxHeight above the rain-map height of their
                        // column, and any point in liquid is rejected.
                        int maxy = world.BlockAccessor.GetRainMapHeightAt((int)targetPretest.X, (int)targetPretest.Z);
                        targetPretest.Y = Math.Min(targetPretest.Y, maxy + maxHeight);
                        if (entity.World.BlockAccessor.GetBlock(new BlockPos((int)targetPretest.X, (int)targetPretest.Y, (int)targetPretest.Z, entity.Pos.Dimension), BlockLayersAccess.Fluid).IsLiquid()) {
                            targetPretest.W = 0;
                        }
                    break;
                    
                case EnumHabitat.Underwater:
                        if (!entity.World.BlockAccessor.GetBlock(new BlockPos((int) targetPretest.X, (int) targetPretest.Y, (int) targetPretest.Z, entity.Pos.Dimension), BlockLayersAccess.Fluid).IsLiquid()) {
                            targetPretest.W = 0;
                        } else {
                            // The underwater score falls as vertical travel grows, which favours
                            // level moves. Example: dy of 3 gives 1/(3+1) = 0.25.
                            targetPretest.W = 1.0 / (Math.Abs(dy) + 1.0);
                        }
                    break;
            }

            if (targetPretest.W > 0) {
                // Each of the four horizontal neighbours whose facing side is solid halves the
                // score. A point beside two walls therefore scores 0.25 at most.
                for (int j = 0; j < BlockFacing.HORIZONTALS.Length; j++) {
                    BlockFacing blockFacing = BlockFacing.HORIZONTALS[j];
                    if (entity.World.BlockAccessor.IsSideSolid((int) targetPretest.X + blockFacing.Normali.X, (int) targetPretest.Y, (int) targetPretest.Z + blockFacing.Normali.Z, blockFacing.Opposite)) {
                        targetPretest.W *= 0.5f;
                    }
                }
            }

            // The first candidate is always kept, even if it was rejected, so later candidates
            // only need a higher score. A W of 0 is filtered out after the loop.
            if(target == null || targetPretest.W > target.W)
            {
                target = new Vec4d(targetPretest.X, targetPretest.Y, targetPretest.Z, targetPretest.W);
                
                // Stop immediately if we find a valid, sheltered landing spot.
                if (targetPretest.W >= 1.0) {
                    break;
                }
            }
        }

        if (target != null && target.W > 0)
        {
            // Give back (or gain) some progress
            failedConsecutivePathfinds = Math.Max(failedConsecutivePathfinds - 3, 0);
            
            return target.XYZ;
        } else
        {
            // Keep track of how many times we've failed
            failedConsecutivePathfinds++;
        }

        return null;
    }

    // Lifted from aitaskwander
    private bool WillFallOnPath(Vec4d targetIn, double dxIn, double dzIn)
    {
        // Predict what the future positions might be and test them along the path:
        bool stop = false;
        bool willFall = false;
        
        // goalYaw turns the sampled offset into a yaw for Ahead. Both ends of the checked line are
        // pushed one block forward along that yaw, so the line starts one step out and ends one
        // block past the target.
        float goalYaw = (float) Math.Atan2(dxIn, dzIn) + 1.57079637f;
        Vec3d futureTarget = targetIn.XYZ.Ahead(1, 0, goalYaw);
        
        Vec3d firstStep = entity.Pos.XYZ.Ahead(1, 0, goalYaw);
        
        int prevY = (int)firstStep.Y; // Initial Y
        
        // Each X/Z column on the straight line is visited in turn. Once stop is set, the remaining
        // callbacks return at once. prevY follows the ground, so each column's floor search begins
        // at the previous column's floor. A column where MoveDownToFloor finds no floor counts as
        // a fall.
        GameMath.BresenHamPlotLine2d((int) firstStep.X, (int) firstStep.Z, (int) futureTarget.X, (int) futureTarget.Z, (int x, int z) => {
            if (stop) return;
            
            // Tiny lil loop to get a consistent Y level across x, z
            double groundY = MoveDownToFloor(x, prevY, z);

            // No floor found, or the drop is too deep: treat it as a fall
            if (groundY < 0 || prevY - groundY > 4)
            {
                willFall = true;
                stop = true;
            }
            // We should also avoid paths that require a lot of jumping/climbing over stuff (Ground itself changed drastically)
            else if(groundY - prevY > 2)
            {
                stop = true;
            }
            else prevY = (int) groundY;
        });

        return willFall;
    }

    private  double MoveDownToFloor(int xIn, double yIn, int zIn)
    {
        // Checks five heights, starting at yIn and dropping one block each time, for a block whose
        // top face is solid, then returns the height just above that block. Example: yIn 64.3 with
        // solid ground at 62 checks 64, 63 and 62, then returns 63.3. If nothing is solid down to
        // 60, it returns -1.
        var j = 5;
        while (j-- > 0)
        {
            if (world.BlockAccessor.IsSideSolid(xIn, (int)yIn, zIn, BlockFacing.UP))
            {
                return yIn + 1;
            }
            yIn = yIn - 1;
        }
        return -1;
    }
}
