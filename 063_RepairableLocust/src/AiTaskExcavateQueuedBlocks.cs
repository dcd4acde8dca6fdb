/*
 * Runs on the server and walks the locust through its queue of marked blocks, one block per run of
 * the task. ShouldExecute drops queue entries from the front until one is mineable and has a place
 * to stand beside it, and keeps that entry's position, decay and mining speed in fields.
 * StartExecute sends the locust to that stand spot, and ContinueExecute starts drilling once the
 * path callback reports arrival. After a wait based on the block's resistance and material speed,
 * BreakBlock removes the block, queues matching neighbours when it is an ore-like block, resets
 * the fields and stops the task so the next entry is chosen afresh.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.Common.Entities;
using System.Runtime.Intrinsics.Arm;
using System.Security.AccessControl;


namespace RepairableLocust
{
    public class AiTaskExcavateQueuedBlocks : AiTaskBase 
    {
        /// <summary>
        /// Holds the entity cast to the locust type; when the cast fails this is null and
        /// ShouldExecute never lets the task run.
        /// </summary>
        private EntityRepairableLocust locust;
        
        /// <summary>
        /// Position of the block being mined; ShouldExecute sets it from the dequeued node, and it
        /// is cleared after the block breaks or the path gets stuck.
        /// </summary>
        private BlockPos currentTarget;
        /// <summary>
        /// Decay taken from the queued node and passed to SpreadVein, so it limits how far a vein
        /// is followed from this block.
        /// </summary>
        private int currentDecay;
        private Vec3d targetStandPos;
        /// <summary>
        /// Speed factor chosen by CanExcavate for the block's material, later divided into its
        /// resistance by StartDrilling.
        /// </summary>
        private float currentMiningSpeed;
        
        /// <summary>
        /// Set only by the pathfinder callbacks and polled in ContinueExecute; StartExecute,
        /// FinishExecute and BreakBlock reset both to false.
        /// </summary>
        private bool goalReached = false;
        private bool pathStuck = false;
        
        private DigState state;
        /// <summary>
        /// Seconds spent drilling so far, summed from the dt of each tick and compared against
        /// requiredDigTime.
        /// </summary>
        private float digProgress;
        private float requiredDigTime;
        private enum DigState
        {
            Moving,
            Drilling,
        }


        public AiTaskExcavateQueuedBlocks(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            locust = entity as EntityRepairableLocust;
        }
        
        /// <summary>
        /// Returns true only with a target, stand position and speed already stored, which
        /// StartExecute relies on.
        /// </summary>
        public override bool ShouldExecute()
        {
            if (entity.World.Side != EnumAppSide.Server) return false;
            if (locust == null) return false;
            if (!locust.Alive) return false;
            if (locust.ExcavationQueue == null) return false;
            
            // Every path through the loop dequeues the front entry, so rejected entries are gone
            // for good and the loop always ends.
            while (locust.ExcavationQueue.Count > 0)
            {
                ExcavationNode changeTarget = locust.ExcavationQueue.Peek();
                BlockPos candidatePos = changeTarget.Pos;

                // A block that cannot be mined plays the idle sound and is dropped.
                if (!CanExcavate(candidatePos, out float candidateSpeed))
                {
                    locust.World.PlaySoundAt(new AssetLocation("game:sounds/creature/locust/idle"), locust, null, true, 32, 1);
                    locust.ExcavationQueue.Dequeue();
                    continue;
                }

                // Stored before the stand-spot search, so a candidate rejected there can leave its
                // speed behind until a later candidate overwrites it.
                currentMiningSpeed = candidateSpeed;

                // A block with no free, supported cell near it is dropped without a sound.
                bool found = TryFindExcavationPosition(candidatePos, out Vec3d standPos);
                if (!found)
                {
                    locust.ExcavationQueue.Dequeue();
                    continue;
                }

                ExcavationNode node = locust.ExcavationQueue.Dequeue();
                currentTarget = node.Pos;
                targetStandPos = standPos;
                currentDecay = node.Decay;
                string guardedPlayerUid = locust?.WatchedAttributes.GetString("guardedPlayerUid", null);
                
                // With the drill durability attribute at zero or less, the entry just taken and
                // every other queued block are discarded and the task does not start.
                if (entity.WatchedAttributes.GetInt("locustdrilldurability", 0) <= 0)
                {
                    locust.ExcavationQueue?.Clear();
                    return false;
                }
                    
                return true;
            }

            return false;
        }

        public override void StartExecute()
        {
            base.StartExecute();

            goalReached = false;
            pathStuck = false;

            // Any path still running is stopped before a new one is requested for the stored stand
            // position.
            pathTraverser?.Stop();
            
            locust.IsExcavating = false;
            state = DigState.Moving;
            digProgress = 0f;

            if (targetStandPos != null)
            {
                // The callbacks only set flags, so the switch to drilling or giving up happens on
                // a later ContinueExecute tick.
                pathTraverser.NavigateTo_Async(
                    targetStandPos,
                    0.017f,
                    0.5f,
                    OnGoalReached,
                    OnStuck
                );
            }
            
        }

        private void OnGoalReached()
        {
            goalReached = true;
        }

        private void OnStuck()
        {
            pathStuck = true;
        }

        public override bool ContinueExecute(float dt)
        {
            // The checks run in order, so on the tick the goal is reached drilling starts and its
            // first update runs in that same tick.
            if (!goalReached && state == DigState.Moving)
            {
                entity.AnimManager.StartAnimation("run");
            }
            
            if (goalReached && state == DigState.Moving)
            {
                entity.AnimManager?.StopAnimation("run");
                StartDrilling();
            }
            
            // While drilling, the method returns before the stuck check, so a late stuck report
            // has no effect until the block is broken.
            if (state == DigState.Drilling)
            {
                locust.IsExcavating = true;
                UpdateDrilling(dt);
                return true;
            }
            
            // The target was already dequeued, so a stuck path drops it and ends the task.
            if (pathStuck)
            {
                pathTraverser?.Stop();
                pathStuck = false;
                state = DigState.Moving;
                currentTarget = null;
                targetStandPos = null;
                
                return false;
            }

            return true;

        }

        /// <summary>
        /// Runs whether or not the task was cancelled, and stops the run and drill animations and
        /// the ambient sound.
        /// </summary>
        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            pathTraverser?.Stop();

            goalReached = false;
            pathStuck = false;
            targetStandPos = null;
            locust.IsExcavating = false;
            locust.ambientSound?.Stop();
            entity.AnimManager?.StopAnimation("run");
            entity.AnimManager?.StopAnimation("drilllooping");
        }

        private void StartDrilling()
        {
            state = DigState.Drilling;
            digProgress = 0f;
            Block block = entity.World.BlockAccessor.GetBlock(currentTarget);
            float resistance = block.Resistance;

            // For a block with resistance 6 and stone speed 5.5 this gives 6 / (0.23 × 5.5) ≈ 4.74
            // seconds; very soft blocks are held to at least 0.5 seconds.
            requiredDigTime = Math.Max(0.5f, resistance / (0.23f * currentMiningSpeed));
        }

        private void UpdateDrilling(float dt)
        {
            digProgress += dt;
            
            // The looping animation is started only when it is not already playing, so it is not
            // restarted each tick.
            if (entity.AnimManager?.IsAnimationActive("drilllooping") != true)
            {
                entity.AnimManager?.StartAnimation("drilllooping");
            }

            if (digProgress >= requiredDigTime)
            {
                entity.AnimManager?.StopAnimation("drilllooping");
                BreakBlock();
            }
        }
        

        private void BreakBlock()
        {
            // The block and its code are read before it is broken, so the sound and the vein check
            // use the mined block and not what replaces it.
            Block block = entity.World.BlockAccessor.GetBlock(currentTarget);
            string code = block?.Code?.Path;
            Vec3d soundPos = currentTarget.ToVec3d().Add(0.5, 0.5, 0.5);
            string soundPath = GetDigSound(block);

            entity.World.PlaySoundAt(new AssetLocation(soundPath), soundPos.X, soundPos.Y, soundPos.Z, null, 1.0F, 16, 1);
            entity.World.BlockAccessor.BreakBlock(currentTarget, null); //null is byPlayer

            // Each broken block takes one point off the drill.
            locust.drilldurability--;
            
            // Matching is by prefix of the code path, so every ore, peat or raw clay variant
            // counts.
            bool isOre = 
                code.StartsWith("ore") ||
                code.StartsWith("peat") ||
                code.StartsWith("rawclay");
            
            if (code != null && isOre)
            {
                SpreadVein(currentTarget, currentDecay);
            }
            

            goalReached = false;
            pathStuck = false;

            state = DigState.Moving;
            currentTarget = null;
            targetStandPos = null;
            locust.IsExcavating = false;
            pathTraverser?.Stop();
            // Stopping the task manager's tasks ends this run after the reset above, so the next
            // queued block goes through ShouldExecute again.
            entity.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager.StopTasks();
        }
        
        /// <summary>
        /// Queues ore-like neighbours on all six faces with decay one lower; for example decay 2
        /// queues neighbours at 1, those queue theirs at 0, and a node at 0 queues nothing.
        /// </summary>
        private void SpreadVein(BlockPos origin, int decay)
        {
            if (decay <= 0f) return;

            foreach (BlockFacing face in BlockFacing.ALLFACES)
            {
                BlockPos neighbor = origin.AddCopy(face);

                Block block = entity.World.BlockAccessor.GetBlock(neighbor);
                if (block == null) { continue; }

                string code = block?.Code?.Path;
                if (string.IsNullOrEmpty(code)) { continue; }

                bool isOre =
                    code.StartsWith("ore") ||
                    code.StartsWith("peat") ||
                    code.StartsWith("rawclay");

                if (!isOre) { continue; }

                // The queue is scanned linearly, so a position already waiting is not added twice
                // from two mined neighbours.
                bool alreadyQueued = false;
                foreach (ExcavationNode node in locust.ExcavationQueue)
                {
                    if (node.Pos.Equals(neighbor))
                    {
                        alreadyQueued = true;
                        break;
                    }
                }

                if (alreadyQueued) continue;

                int newDecay = decay - 1;
                locust.ExcavationQueue.Enqueue(new ExcavationNode(neighbor.Copy(), newDecay));
            }
        }
        
        /// <summary>
        /// Returns false for air, replaceable blocks, blocks in a claim the guarded player may not
        /// break, any error during the claim check, tiers above 3, and materials outside the list
        /// below.
        /// </summary>
        private bool CanExcavate(BlockPos pos, out float miningSpeed)
        {
            miningSpeed = 0f;

            Block block = entity.World.BlockAccessor.GetBlock(pos);
            if (block == null) return false;
            // Replaceable values of 6000 and above are treated as open space, the same threshold
            // TryFindExcavationPosition uses for a free cell.
            if (block.BlockId == 0 || block.Replaceable >= 6000) { return false; }
            
            string guardedPlayerUid = locust?.WatchedAttributes.GetString("guardedPlayerUid", null);
            try
            {
                if (!string.IsNullOrEmpty(guardedPlayerUid))
                {
                    // When the guarded player is not found, the claim check is skipped and the
                    // block stays eligible.
                    IPlayer guardedPlayer = entity.World.PlayerByUid(guardedPlayerUid);
                    if (guardedPlayer != null) {
                        bool hasClaimAccess = entity.World.Claims.TryAccess(guardedPlayer, pos, EnumBlockAccessFlags.BuildOrBreak);
                        if (!hasClaimAccess) {return false;}
                    }
                }
            }
            catch {return false;}
            
            if (block.RequiredMiningTier > 3) { return false; }

            // Larger values mean faster drilling through the formula in StartDrilling: hard
            // materials use 5.5, soil and ice 2.2, ceramic 2.0, gravel and sand 1.2.
            switch (block.BlockMaterial)
            {
                case EnumBlockMaterial.Stone:
                    miningSpeed = 5.5f;
                    return true;

                case EnumBlockMaterial.Ore:
                    miningSpeed = 5.5f;
                    return true;
                
                case EnumBlockMaterial.Metal:
                    miningSpeed = 5.5f;
                    return true;
                
                case EnumBlockMaterial.Ceramic:
                    miningSpeed = 2.0f;
                    return true;
                
                case EnumBlockMaterial.Ice: 
                    miningSpeed = 2.2f;
                    return true;

                case EnumBlockMaterial.Soil: 
                    miningSpeed = 2.2f;
                    return true;

                case EnumBlockMaterial.Gravel: 
                    miningSpeed = 1.2f;
                    return true;

                case EnumBlockMaterial.Sand:
                    miningSpeed = 1.2f;
                    return true; 

                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Maps the mined block's material to a break sound, with the pickaxe sound for a null
        /// block and for materials not listed, metal included.
        /// </summary>
        private string GetDigSound(Block block)
        {
            if (block == null) return "game:sounds/block/rock-break-pickaxe";
            
            switch (block.BlockMaterial) 
            {
                case EnumBlockMaterial.Ore:
                    return "game:sounds/block/rock-break-pickaxe";

                case EnumBlockMaterial.Stone:
                    return "game:sounds/block/rock-break-pickaxe";

                case EnumBlockMaterial.Gravel:
                    return "game:sounds/block/gravel";

                case EnumBlockMaterial.Ceramic:
                    return "game:sounds/block/ceramicplace";

                case EnumBlockMaterial.Soil:
                    return "game:sounds/block/dirt";

                case EnumBlockMaterial.Sand: 
                    return "game:sounds/block/sand";

                case EnumBlockMaterial.Ice: 
                    return "game:sounds/block/ice";

                default:
                    return "game:sounds/block/rock-break-pickaxe";
            }
        }

        /// <summary>
        /// Searches the 3 × 5 × 3 box around the target, skipping the target itself, for an open
        /// cell that is standable either because the block below has a solid top or because the
        /// cell itself has a solid side.
        /// </summary>
        private bool TryFindExcavationPosition(BlockPos target, out Vec3d standPos)
        {
            standPos = null;
            Vec3d ourPos = entity.Pos.XYZ;
            double minDist = double.MaxValue;
            Vec3d bestPos = null;

            // The vertical range is two blocks each way, so the locust may stand up to two levels
            // above or below the target.
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -2; dy <= 2; dy++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        if (dx == 0 && dy == 0 && dz == 0) continue;

                        BlockPos candidate = target.AddCopy(dx, dy, dz);
                        Block below = entity.World.BlockAccessor.GetBlock(candidate.DownCopy(1));
                        Block here = entity.World.BlockAccessor.GetBlock(candidate);
                        if (here == null || below == null) continue;

                        if (here.Replaceable < 6000) // not air
                            continue;
                        bool canStand = below.SideSolid[BlockFacing.UP.Index] || HasAnySolidSide(here);
                        if (!canStand) continue;

                        // The stand point is offset 0.3 on both horizontal axes inside the chosen
                        // cell.
                        Vec3d center = candidate.ToVec3d().Add(0.3, 0, 0.3);
                        double dist = center.SquareDistanceTo(ourPos);

                        double adjustedDist = dist;

                        // The nearest cell by squared distance wins; on a tie the first one found
                        // in loop order is kept.
                        if (adjustedDist < minDist)
                        {
                            minDist = adjustedDist;
                            bestPos = center;
                        }
                    }
                }
            }
            
            if (bestPos != null)
            {
                standPos = bestPos;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as any of the six faces of the block is solid.
        /// </summary>
        private bool HasAnySolidSide(Block block)
        {
            SmallBoolArray sides = block.SideSolid;
            foreach (BlockFacing face in BlockFacing.ALLFACES)
            {
                if (sides[face.Index])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
