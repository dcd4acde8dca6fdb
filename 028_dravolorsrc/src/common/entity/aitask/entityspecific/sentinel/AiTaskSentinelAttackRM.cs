/*
 * A melee attack AI task that, instead of striking one chosen target, damages every living,
 * interactable creature in contact with a point just ahead of the entity, while leaving out drone,
 * sentry, ravager and sentinel entities. Contact is measured from a probe point at half the
 * entity's height and half its width ahead along its current yaw. The class also holds a
 * wander-target picker that scores up to 29 random offsets by habitat, ledges, walls, light and
 * distance from spawn. That picker shrinks or grows its range through a failure counter and a
 * range multiplier kept in the entity's attributes. Animation helpers start an animation by code,
 * cloning its configured metadata or building new metadata.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.entityspecific.sentinel
{
    public class AiTaskSentinelAttackRM : AiTaskMeleeAttack
    {
        /// <summary>
        /// Assigned to Id in the constructor, so the task is identified by its class name.
        /// </summary>
        public static string NAME { get; } = nameof(AiTaskSentinelAttackRM);

        public Vec3d MainTarget;
        float wanderChance = 0.02f;
        float maxHeight = 7;
        float targetDistance = 0.12f;
        private float? preferredLightLevel = null;
        public bool StayCloseToSpawn = false;
        public Vec3d SpawnPosition;
        public double MaxDistanceToSpawn;

        /// <summary>
        /// Source of offset magnitudes; each draw gets a random sign and is scaled by the current
        /// range multiplier.
        /// </summary>
        NatFloat wanderRangeHorizontal = NatFloat.createStrongerInvexp(3, 40);
        NatFloat wanderRangeVertical = NatFloat.createStrongerInvexp(3, 10);

        long lastTimeInRangeMs = 0;
        int failedWanders = 0;
        public int FailedConsecutivePathfinds
        {
            // Kept in entity.Attributes rather than a field, so the count belongs to the entity
            // and reads as 0 until first set.
            get { return entity.Attributes.GetInt("failedConsecutivePathfinds"); }
            set { entity.Attributes.SetInt("failedConsecutivePathfinds", value); }
        }
        public float WanderRangeMul
        {
            // Reads as 1 when the attribute was never set.
            get { return entity.Attributes.GetFloat("wanderRangeMul", 1); }
            set { entity.Attributes.SetFloat("wanderRangeMul", value); }
        }


        public AiTaskSentinelAttackRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;
            attackRange = 4.25f;
            // The base task is told not to rotate toward its target, so the probe point in
            // hasDirectContact follows whatever yaw the entity already has.
            turnToTarget = false;
        }

        protected override void attackTarget()
        {
            Vec3d dmgPos = entity.Pos.XYZ;

            // Scans creatures within 6 blocks of the entity; every branch returns true, so the
            // walk never stops early and all qualifying creatures are hit.
            partitionUtil.WalkEntities(dmgPos, 6,
                delegate (Entity e)
                {
                    // minDist and minVerDist come from the base attack task and are passed into
                    // the contact test below.
                    if (e.EntityId == entity.EntityId || !e.IsInteractable || !e.Alive || !hasDirectContact(e, minDist, minVerDist)) { return true; }

                    if (e is EntityDroneRM || e is EntitySentryRM || e is EntityRavagerRM || e is EntitySentinelRM)
                    {
                        return true;
                    }

                    // Knockback is halved, and damage is scaled by the global creature damage
                    // modifier.
                    e.ReceiveDamage(new DamageSource
                    {
                        Source = EnumDamageSource.Entity,
                        SourceEntity = entity,
                        Type = damageType,
                        DamageTier = damageTier,
                        KnockbackStrength = knockbackStrength / 2
                    }, damage * GlobalConstants.CreatureDamageModifier);

                    return true;
                },
                EnumEntitySearchType.Creatures
            );
        }

        protected override bool hasDirectContact(Entity targetEntity, float minDist, float minVerDist)
        {
            // The target's selection box is moved from local to world coordinates so distances
            // compare like with like.
            Cuboidd targetBox = targetEntity.SelectionBox.ToDouble().Translate(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

            // Probe point example: a box 2 tall and 1.5 wide gives a point 1 block above the feet
            // and 0.75 blocks ahead along the yaw.
            tmpPos
                .Set(entity.Pos)
                .Add(0, entity.SelectionBox.Y2 / 2, 0)
                .Ahead(entity.SelectionBox.XSize / 2, 0, entity.Pos.Yaw)
            ;

            double distance = targetBox.ShortestDistanceFrom(tmpPos);
            double verDistance = Math.Abs(targetBox.ShortestVerticalDistanceFrom(tmpPos.Y));

            // Both limits are strict, so a target exactly at minDist is not in contact.
            return distance < minDist && verDistance < minVerDist;
        }


        private void TryStartNewAnimation(string animIn, float speedIn)
        {
            // Starting only when not already active keeps a running animation from restarting, and
            // the manager is marked dirty so the change is picked up.
            if (!entity.AnimManager.IsAnimationActive(animIn))
            {
                RunNewAnimation(animIn, speedIn);
                entity.AnimManager.AnimationsDirty = true;
            }
        }

        private void RunNewAnimation(string animIn, float speedIn)
        {
            // Configured metadata is cloned so that changing its speed does not alter the entry
            // shared through the entity's properties.
            AnimationMetaData animData = entity.Properties.Client.Animations.FirstOrDefault(a => a.Code == animIn);
            if (animData != null)
            {
                animMeta = animData.Clone();
                animMeta.AnimationSpeed = speedIn;
            }
            else
            {
                //Otherwise, make a new animation
                animMeta = new AnimationMetaData()
                {
                    Code = animIn,
                    Animation = animIn,
                    AnimationSpeed = speedIn,
                }.Init();

                // Newly built metadata gets ease-in and ease-out speeds of 1.
                animMeta.EaseInSpeed = 1f;
                animMeta.EaseOutSpeed = 1f;
            }

            if (animMeta != null)
            {
                entity.AnimManager.StartAnimation(animMeta);
            }
        }

        /// <summary>
        /// Returns the best-scoring candidate position, or null when no candidate scored above 0;
        /// either outcome also adjusts FailedConsecutivePathfinds.
        /// </summary>
        public Vec3d loadNextWanderTarget()
        {
            var habitat = entity.Properties.Habitat;
            bool fallDamage = entity.Properties.FallDamage;
            bool isImmobile = true;

            int maxTries = 29;

            Vec4d bestTarget = null;

            Vec4d test = new Vec4d();
            BlockPos tmpPos = new BlockPos();

            // If we're failing way to many wander targets, then try smaller wanders.
            // If we're only missing some, then occasionally pick a slightly larger wander.
            if (FailedConsecutivePathfinds > 10)
            {
                // More than 10 failures shrinks the range by 10% per call, down to 0.1; otherwise
                // it regrows by 10%, with a 5% chance of an extra 1.5x, and is never above 1.
                WanderRangeMul = Math.Max(0.1f, WanderRangeMul * 0.9f);
            }
            else
            {
                WanderRangeMul = Math.Min(1, WanderRangeMul * 1.1f);
                if (rand.NextDouble() < 0.05)
                {
                    WanderRangeMul = Math.Min(1, WanderRangeMul * 1.5f);
                }
            }
            float mul = WanderRangeMul;

            // Every so often yeet it out far away
            if (rand.NextDouble() < 0.05)
            {
                // The tripling applies only to this call's local mul; the stored multiplier is
                // unchanged.
                mul *= 3;
            }

            while (maxTries-- > 0)
            {
                // rand.Next(2) * 2 - 1 yields -1 or +1, giving each axis a random direction.
                double dx = wanderRangeHorizontal.nextFloat() * (rand.Next(2) * 2 - 1) * mul;
                double dy = wanderRangeVertical.nextFloat() * (rand.Next(2) * 2 - 1) * mul;
                double dz = wanderRangeHorizontal.nextFloat() * (rand.Next(2) * 2 - 1) * mul;

                test.X = entity.Pos.X + dx;
                test.Y = entity.Pos.Y + dy;
                test.Z = entity.Pos.Z + dz;
                // W is the candidate's score: 1 is ideal, 0 or below rejects it.
                test.W = 1;

                if (StayCloseToSpawn)
                {
                    var dsq = test.SquareDistanceTo(SpawnPosition);
                    // Example: with MaxDistanceToSpawn 10 and a candidate 5 away, dsq is 25, f is
                    // 0.25 and W becomes 0.75; beyond 10 the score goes negative.
                    double f = dsq / (MaxDistanceToSpawn * MaxDistanceToSpawn);
                    test.W = 1 - f;
                }

                switch (habitat)
                {
                    case EnumHabitat.Sea:
                        if (!world.BlockAccessor.GetBlock((int)test.X, (int)test.Y, (int)test.Z, BlockLayersAccess.Fluid).IsLiquid())
                        {
                            test.W = 0;
                        }
                        break;

                    case EnumHabitat.Land:
                        // Snaps the candidate onto the floor below it; a result of -1 means no
                        // floor was found within 5 blocks.
                        test.Y = moveDownToFloor((int)test.X, test.Y, (int)test.Z);

                        if (test.Y < 0)
                        {
                            test.W = 0;
                        }
                        else
                        {
                            if (world.BlockAccessor.GetBlock((int)test.X, (int)test.Y, (int)test.Z, BlockLayersAccess.Fluid).IsLiquid())
                            {
                                test.W /= 2;
                            }

                            bool stop = false;
                            bool willFall = false;

                            // A line is traced in XZ from one block ahead of the entity to one
                            // block past the candidate, following the ground, to look for drops
                            // along the way.
                            float angle = (float)Math.Atan2(dx, dz) + (float)Math.PI / 2;
                            Vec3d ahead = test.XYZ.Ahead(1, 0, angle);
                            Vec3d start = entity.Pos.XYZ.Ahead(1, 0, angle);

                            int prevY = (int)start.Y;

                            GameMath.BresenHamPlotLine2d((int)start.X, (int)start.Z, (int)ahead.X, (int)ahead.Z, (x, z) =>
                            {
                                if (!stop)
                                {
                                    double result = moveDownToFloor(x, prevY, z);
                                    // A missing floor or a drop of more than 4 blocks between
                                    // steps, for example from 64 to 59, marks the route as a fall
                                    // and ends the trace.
                                    if (result < 0 || prevY - result > 4)
                                    {
                                        willFall = true;
                                        stop = true;
                                    }
                                    // A climb of more than 2 blocks ends the trace without
                                    // penalty.
                                    if (result - prevY > 2)
                                    {
                                        stop = true;
                                    }
                                    prevY = (int)result;
                                }
                            });

                            if (willFall)
                            {
                                test.W = 0;
                            }
                        }

                        break;

                    case EnumHabitat.Air:
                        int mapheight = world.BlockAccessor.GetRainMapHeightAt((int)test.X, (int)test.Z);
                        // Flying candidates are capped at 7 blocks above the rain map height at
                        // that column.
                        test.Y = Math.Min(test.Y, mapheight + maxHeight);
                        if (world.BlockAccessor.GetBlock((int)test.X, (int)test.Y, (int)test.Z, BlockLayersAccess.Fluid).IsLiquid())
                        {
                            test.W = 0;
                        }
                        break;

                    case EnumHabitat.Underwater:
                        if (!world.BlockAccessor.GetBlock((int)test.X, (int)test.Y, (int)test.Z, BlockLayersAccess.Fluid).IsLiquid())
                        {
                            test.W = 0;
                        }
                        else
                        {
                            // This replaces any earlier score; a vertical offset of 3 gives 0.25.
                            test.W = 1.0 / (Math.Abs(dy) + 1);
                        }
                        break;
                }

                // Prefer not to be very close to walls
                if (test.W > 0)
                {
                    // Each of the four horizontal neighbours with a solid face toward the
                    // candidate halves its score, so two walls quarter it.
                    for (int i = 0; i < BlockFacing.HORIZONTALS.Length; i++)
                    {
                        BlockFacing bf = BlockFacing.HORIZONTALS[i];

                        if (world.BlockAccessor.IsSideSolid((int)test.X + bf.Normali.X, (int)test.Y, (int)test.Z + bf.Normali.Z, bf.Opposite))
                        {
                            test.W *= 0.5;
                        }
                    }
                }

                if (preferredLightLevel != null && test.W != 0)
                {
                    tmpPos.Set((int)test.X, (int)test.Y, (int)test.Z);
                    // The score is divided by the difference from the preferred light level, at
                    // least 1; a preferred level of 7 against light 12 divides by 5.
                    var lightlevel = Math.Abs((int)preferredLightLevel - entity.World.BlockAccessor.GetLightLevel(tmpPos, EnumLightLevelType.MaxLight));
                    test.W /= Math.Max(1, lightlevel);
                }

                // The first candidate is always taken, even with a score of 0 or below; after that
                // a candidate must score strictly higher, and a score of 1 or more ends the
                // search.
                if (bestTarget == null || test.W > bestTarget.W)
                {
                    bestTarget = new Vec4d(test.X, test.Y, test.Z, test.W);

                    // We found our ideal target, stop searching
                    if (test.W >= 1) break;
                }
            }

            if (bestTarget.W > 0)
            {
                // A success takes 3 off the failure count, not going below 0, while a failure adds
                // 1, so the range shrinks only after repeated failures.
                FailedConsecutivePathfinds = Math.Max(FailedConsecutivePathfinds - 3, 0);
                return bestTarget.XYZ;
            }
            else
            {
                FailedConsecutivePathfinds++;
                return null;
            }
        }

        private double moveDownToFloor(int x, double y, int z)
        {
            // Checks at most 5 heights, starting at y and going down; for y = 70 with a solid top
            // face at 68, it checks 70, 69, 68 and returns 69.
            int maxIter = 5;

            while (maxIter-- > 0)
            {
                if (world.BlockAccessor.IsSideSolid(x, (int)y, z, BlockFacing.UP))
                {
                    return y + 1;
                }
                y = y - 1;
            }

            return -1;
        }
    }
}
