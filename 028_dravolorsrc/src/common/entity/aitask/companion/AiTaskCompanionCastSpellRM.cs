/*
 * Runs a timed spellcasting action for a companion. Once its cooldown has passed and at least one
 * eligible player is nearby, it plays the task's animation, fires the configured spell at every
 * eligible player partway through, and then schedules the next attempt. ShouldExecute checks the
 * spell name, the cooldown timestamp and a quick target scan. ContinueExecute sums elapsed seconds
 * to decide when to release the spell and when to stop, and FinishExecute sets the next cooldown
 * whether or not the run was cancelled. The scan and the cast share one eligibility predicate, so
 * both agree on who counts.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionCastSpellRM : AiTaskThrowAtEntity
    {
        public static string NAME { get; } = "AiTaskCompanionCastSpellRM";

        private readonly string SpellName;
        /// <summary>The spell is cast straight on its target, so it gets no block or entity selection.</summary>
        private BlockSelection blockSel;
        private EntitySelection entitySel;
        private readonly float CastRadius;
        private readonly float VerticalRange;
        private readonly int DurationMs;
        private readonly int ReleaseAtMs;
        private readonly int MinCooldownMs;
        private readonly int MaxCooldownMs;
        private readonly bool IncludeOwner;
        private readonly bool IncludeOtherPlayers;

        private readonly EntityPartitioning PartitionUtil;

        /// <summary>
        /// Seconds elapsed since StartExecute, summed from the dt values passed to ContinueExecute
        /// and compared against the millisecond settings divided by 1000.
        /// </summary>
        private float Accum;
        /// <summary>
        /// Makes sure the spell is released only once per run, even though ContinueExecute keeps
        /// being called after the release point.
        /// </summary>
        private bool SpellReleased;
        /// <summary>
        /// World time in milliseconds before which ShouldExecute refuses to start. It is zero at
        /// construction, so only the lack of targets can hold back the first cast.
        /// </summary>
        private long NextCastMs;

        private EntityCompanionRM Companion => entity as EntityCompanionRM;

        public AiTaskCompanionCastSpellRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;

            SpellName = taskConfig["spellName"].AsString(string.Empty);
            CastRadius = taskConfig["castRadius"].AsFloat(10f);
            VerticalRange = taskConfig["verticalRange"].AsFloat(5f);
            DurationMs = taskConfig["durationMs"].AsInt(1000);
            ReleaseAtMs = taskConfig["releaseAtMs"].AsInt(800);
            MinCooldownMs = taskConfig["mincooldown"].AsInt(10000);
            MaxCooldownMs = taskConfig["maxcooldown"].AsInt(12000);
            IncludeOwner = taskConfig["includeOwner"].AsBool(true);
            IncludeOtherPlayers = taskConfig["includeOtherPlayers"].AsBool(true);

            PartitionUtil = entity.Api.ModLoader.GetModSystem<EntityPartitioning>(true);
        }

        public override bool ShouldExecute()
        {
            if (Companion == null) return false;
            if (string.IsNullOrWhiteSpace(SpellName)) return false;
            if (NextCastMs > entity.World.ElapsedMilliseconds) return false;
            if (!HasValidTargets()) return false;

            return true;
        }

        public override void StartExecute()
        {
            Accum = 0f;
            SpellReleased = false;

            if (animMeta != null)
            {
                entity.AnimManager.StartAnimation(animMeta);
            }
        }

        public override bool ContinueExecute(float dt)
        {
            if (Companion == null) return false;

            Accum += dt;

            // With the defaults the spell goes out when Accum reaches 0.8 s and the run ends at
            // 1.0 s. The release check comes before the end check, so a release time equal to the
            // duration still fires on the final tick, while a release time beyond the duration
            // never fires.
            if (!SpellReleased && Accum >= ReleaseAtMs / 1000f)
            {
                CastSpellOnPlayersInRange();
                SpellReleased = true;
            }

            return Accum < DurationMs / 1000f;
        }

        public override void FinishExecute(bool cancelled)
        {
            if (animMeta != null)
            {
                entity.AnimManager.StopAnimation(animMeta.Animation);
            }

            // The cooldown is set even on cancelled runs, so an interrupted cast still waits
            // before trying again.
            SetNextCooldown();
            base.FinishExecute(cancelled);
        }

        private bool HasValidTargets()
        {
            bool foundTarget = false;

            // Returning false from the callback stops the walk as soon as one eligible player is
            // found; returning true keeps it going.
            PartitionUtil.WalkEntities(entity.Pos.XYZ, CastRadius, (entityIn) =>
            {
                if (IsValidTarget(entityIn))
                {
                    foundTarget = true;
                    return false;
                }

                return true;
            });

            return foundTarget;
        }

        private void CastSpellOnPlayersInRange()
        {
            // Spells are cast only on the server; on a client the release point passes with no
            // effect.
            if (entity.World.Side != EnumAppSide.Server) return;

            // Players are collected first and the spells are cast after the walk has finished, so
            // no spell runs inside the partition walk.
            var targets = new List<EntityPlayer>();

            PartitionUtil.WalkEntities(entity.Pos.XYZ, CastRadius, (entityIn) =>
            {
                if (IsValidTarget(entityIn) && entityIn is EntityPlayer target)
                {
                    targets.Add(target);
                }

                return true;
            });

            foreach (var target in targets)
            {
                CastSpellOnTarget(target);
            }
        }

        private bool IsValidTarget(Entity entityIn)
        {
            if (entityIn is not EntityPlayer player) return false;
            if (!player.Alive || player.ShouldDespawn) return false;

            // Vertical distance is checked separately from the walk radius. With the defaults, a
            // player 3 blocks away horizontally but 6 blocks higher is skipped.
            double verticalDistance = Math.Abs(player.Pos.Y - entity.Pos.Y);
            if (verticalDistance > VerticalRange) return false;

            // A blank owner UID means no player is the owner, so every player falls under
            // IncludeOtherPlayers.
            bool isOwner =
                !string.IsNullOrWhiteSpace(Companion.OwnerPlayerUID) &&
                player.PlayerUID == Companion.OwnerPlayerUID;

            if (isOwner)
            {
                return IncludeOwner;
            }

            return IncludeOtherPlayers;
        }

        private void CastSpellOnTarget(EntityPlayer targetIn)
        {
            if (targetIn == null) return;

            var spell = DravoLor.FullSpellDictionary[SpellName];

            spell.OnCastStop(
                0f,
                null,
                targetIn,
                blockSel,
                entitySel,
                false,
                false,
                false,
                0f,
                false
            );
        }

        /// <summary>
        /// The cooldown runs from MinCooldownMs up to, but not including, MaxCooldownMs: with 10000
        /// and 12000, Rand.Next(2000) adds 0 to 1999. If the maximum is not above the minimum, the
        /// minimum alone is used.
        /// </summary>
        private void SetNextCooldown()
        {
            int cooldown = MinCooldownMs;

            if (MaxCooldownMs > MinCooldownMs)
            {
                cooldown += entity.World.Rand.Next(MaxCooldownMs - MinCooldownMs);
            }

            NextCastMs = entity.World.ElapsedMilliseconds + cooldown;
        }
    }
}
