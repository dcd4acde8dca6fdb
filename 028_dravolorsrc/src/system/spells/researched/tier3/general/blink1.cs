/*
 * Implements a short-range teleport spell that moves the casting player along their line of sight
 * when the cast is released. On the server, OnCastStop traces from the eye position along pitch
 * and yaw up to Range. It then picks a destination from the face of the first block with collision
 * boxes, or uses the far end of the ray when no block is hit, and teleports the player there. The
 * client only sends a spell-effect packet for the player's position, while both sides consume
 * mana. The picking-ray helpers store either an end point or an offset in the Ray's dir field, and
 * the traced selections are kept in instance fields between casts.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Blink1 : SpellBase
    {
        #region "RayMax"
        /// <summary>
        /// Rebuilt on each server cast from the eye to the point Range ahead. Its dir holds that
        /// end point, not a direction, and the no-hit branch teleports to it.
        /// </summary>
        protected Ray RayMax {get; set;}
        #endregion "RayMax"
        #region "RayCollision"
        /// <summary>
        /// Eye-to-block offset for the hit block. Its length is the distance that the side-face
        /// branch shortens.
        /// </summary>
        protected Ray RayCollision {get; set;}
        #endregion "RayCollision"
        #region "RayCollisionAdjusted"
        /// <summary>
        /// Shortened view ray for side-face hits. The floored end point in its dir becomes the
        /// destination block.
        /// </summary>
        protected Ray RayCollisionAdjusted {get; set;}
        #endregion "RayCollisionAdjusted"
        /// <summary>
        /// Filled by reference in RayTraceForSelection during OnCastStop. The null check after the
        /// trace chooses between the block-face branches and the full-range branch.
        /// </summary>
        protected BlockSelection blockSel1 = new BlockSelection();
        protected EntitySelection entitySel1 = new EntitySelection();
        public Blink1() : base(ESpellNames.blink1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.BLINK1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BLINK1_BASE_CASTTIME;
            Range = DravoLor.configSpell.BLINK1_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting= EParticleSpellEffects.castinglight.ToString();
            RayMax = new Ray();
            RayCollision = new Ray();
            RayCollisionAdjusted = new Ray();
            // School is "general", so this resolves to
            // dravolor:sounds/effects/castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }
        #region "Events"
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {}
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No per-tick work is done; the whole effect happens in OnCastStop.
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                Vec3d start = player.Pos.XYZ;
                Vec3d localeye = player.LocalEyePos;
                // Eye position is the entity position plus the local eye offset. The trace and
                // every picking ray start here.
                Vec3d fullEyePosition = start.Add(localeye.X, localeye.Y, localeye.Z);
                Vec3d vecTarget = null;
                // A destination is chosen only on the server. On the client vecTarget stays null,
                // so the SetPos below is skipped there.
                if(player.World.Side==EnumAppSide.Server)
                {
                    // Only blocks with collision boxes stop the trace, and any non-null entity may
                    // be selected.
                    BlockFilter bfilter = (BlockPos pos, Block block) => block.CollisionBoxes != null;
                    EntityFilter efilter = (Entity entity) => entity != null;
                    this.RayMax = GetPickingRay(fullEyePosition, player.Pos.Pitch, player.Pos.Yaw, Range);
                    player.World.RayTraceForSelection(fullEyePosition, player.Pos.Pitch, player.Pos.Yaw, Range, ref this.blockSel1, ref this.entitySel1, bfilter, efilter);
                    if (this.blockSel1 != null)
                    {
                        BlockPos blockpos = this.blockSel1.Position;
                        // Aims at the bottom center of the hit block, with X and Z offset by 0.5.
                        // The resulting length is the eye-to-block distance used by the side-face
                        // branch.
                        this.RayCollision = GetPickingRay(fullEyePosition, new Vec3d(blockpos.X + 0.5f, blockpos.Y, blockpos.Z + 0.5f));
                        double raydistance = this.RayCollision.dir.Length();
                        if (this.blockSel1.Face == BlockFacing.UP)
                        {
                            // Add changes the selection's own position. The target becomes the
                            // block directly on top of the hit block, centered on X and Z.
                            blockpos.Add(0, 1, 0);
                            player.TeleportToDouble(blockpos.X + 0.5f, blockpos.Y, blockpos.Z + 0.5f);
                            vecTarget = new Vec3d(blockpos.X + 0.5f, blockpos.Y, blockpos.Z + 0.5f);
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z);
                        }
                        else if (this.blockSel1.Face == BlockFacing.DOWN)
                        {
                            // The target is two blocks below the block whose underside was hit,
                            // centered on X and Z.
                            blockpos.Sub(0, 2, 0);
                            player.TeleportToDouble(blockpos.X + 0.5f, blockpos.Y, blockpos.Z + 0.5f);
                            vecTarget = new Vec3d(blockpos.X + 0.5f, blockpos.Y, blockpos.Z + 0.5f);
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z);
                        }
                        else if (this.blockSel1.Face == BlockFacing.NORTH || this.blockSel1.Face == BlockFacing.EAST || this.blockSel1.Face == BlockFacing.SOUTH || this.blockSel1.Face == BlockFacing.WEST)
                        {
                            // Backs the destination one block toward the caster. Example: a
                            // distance of 5.3 becomes 4.3, so the shortened ray ends short of the
                            // wall. A distance of 1.6 becomes 0.6, which is under 1 and is set to
                            // 0, so the ray ends at the eye position itself.
                            raydistance -= 1;
                            if (raydistance < 1)
                            {
                                raydistance = 0;
                            }
                            this.RayCollisionAdjusted = GetPickingRay(fullEyePosition, player.Pos.Pitch, player.Pos.Yaw, (float)raydistance);
                            // AsBlockPos floors the end point, and the player is placed at the
                            // center of that block on X and Z. This branch plays no sound.
                            BlockPos newpos = this.RayCollisionAdjusted.dir.AsBlockPos;
                            player.TeleportToDouble(newpos.X + 0.5f, newpos.Y, newpos.Z + 0.5f);
                            vecTarget = new Vec3d(newpos.X + 0.5f, newpos.Y, newpos.Z + 0.5f);
                            // Records player.Pos, read right after the teleport call, as the fall
                            // start point.
                            player.PositionBeforeFalling = player.Pos.XYZ;
                        }
                    }
                    else
                    {
                        if (RayMax != null)
                        {
                            // X and Z are kept exact here, while Y is floored to a block.
                            // vecTarget uses the same coordinates, so the final SetPos below keeps
                            // the player at this teleport target.
                            player.TeleportToDouble(RayMax.dir.X, RayMax.dir.AsBlockPos.Y, RayMax.dir.Z);
                            vecTarget = new Vec3d(RayMax.dir.X, RayMax.dir.AsBlockPos.Y, RayMax.dir.Z);
                            // The fall start point is set to the rain map height of the player's
                            // column rather than to the arrival height.
                            player.PositionBeforeFalling = new Vec3d(player.Pos.XYZ.X, player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos), player.Pos.XYZ.Z);
                            player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z);
                        }
                    }
                }
                if (vecTarget != null)
                {
                    // Also writes the target straight into Pos after the teleport call. vecTarget
                    // is only non-null on the server.
                    player.Pos.SetPos(vecTarget);
                }
                if (player.World.Side.IsClient())
                {
                    // The client sends a spell-effect packet with effect number 1, this spell's Id
                    // and the player's UID.
                    RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 1, Id, player.PlayerUID);
                }
                // Mana is charged on every player cast, on both sides, including when the trace
                // runs to full range without a hit.
                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        #endregion "Events"        
        /// <summary>
        /// Returns a Ray whose dir is the absolute point pickingRange ahead of pos along pitch and
        /// yaw, not a unit direction.
        /// </summary>
        public Ray GetPickingRay(Vec3d pos, float pitch, float yaw, float pickingRange)
        {
            return new Ray
            {
                origin = pos,
                dir = pos.AheadCopy(pickingRange, pitch, yaw)
            };
        }
        /// <summary>
        /// Here dir is the offset toPos minus fromPos, so its Length is the distance between the
        /// two points.
        /// </summary>
        public Ray GetPickingRay(Vec3d fromPos, Vec3d toPos)
        {
            return new Ray
            {
                origin = fromPos,
                dir = toPos.SubCopy(fromPos)
            };
        }
    }
}
