/*
 * Teleports the casting player a fixed distance along their line of sight when the cast ends. All
 * the work happens in OnCastStop, which splits by side. The server builds a ray from the eye
 * position out to Range and moves the player to its end point, with Y truncated to the block. It
 * then resets the fall reference, plays the sound, and applies rust sickness if the landing block
 * has collision boxes. The client only sends the spell effect packet, and both sides then consume
 * mana.
 */
using Newtonsoft.Json;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using System.Security;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    public class Riftwalker1 : SpellBase
    {
        /// <summary>
        /// Ray built on the last server-side cast. Because of how the first GetPickingRay overload
        /// fills it, its dir holds the absolute end point of the view line, not a direction.
        /// </summary>
        protected Ray RayMax { get; set; }
        protected Ray RayCollision { get; set; }
        protected Ray RayCollisionAdjusted { get; set; }

        /// <summary>
        /// Filled by reference by RayTraceForSelection on each server-side cast. As instance
        /// fields, they keep the previous cast's selection until the next cast overwrites them.
        /// </summary>
        protected BlockSelection blockSel1 = new BlockSelection();
        protected EntitySelection entitySel1 = new EntitySelection();

        /// <summary>
        /// The success sound path is built from the lowercased school, which gives
        /// dravolor:sounds/effects/castcomplete-incantation.ogg.
        /// </summary>
        public Riftwalker1() : base(ESpellNames.riftwalker1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.RIFTWALKER1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RIFTWALKER1_BASE_CASTTIME;
            this.Range = DravoLor.configSpell.RIFTWALKER1_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();

            this.RayMax = new Ray();
            this.RayCollision = new Ray();
            this.RayCollisionAdjusted = new Ray();


            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation(
                    "dravolor:sounds/effects/castcomplete-"
                    + this.School.ToLower()
                    + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start, and OnCastStep returns false on every step; only the stop
        /// hook acts.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn) 
        {

            // Non-player casters are ignored entirely, so they neither teleport nor pay mana.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)byEntity;

                // The view ray starts at the entity position plus the local eye offset, so the
                // line begins at eye height rather than at the feet.
                Vec3d npos = byPlayer.Pos.XYZ;
                Vec3d epos = byPlayer.LocalEyePos;
                Vec3d pos = npos.Add(epos);
                Vec3d targetpos = null;

                // Only the server computes a destination. On the client targetpos stays null, and
                // the SetPos further down is skipped.
                if (byPlayer.World.Side == EnumAppSide.Server)
                {
                    BlockFilter pick = (BlockPos bpos, Block block) => block.CollisionBoxes != null;
                    EntityFilter efilter = (Entity entity) => entity != null;

                    // RayMax.dir becomes the point Range blocks ahead of the eyes along the
                    // current pitch and yaw. AheadCopy is pure vector math and ignores terrain, so
                    // the end point can lie inside or beyond walls.
                    RayMax = this.GetPickingRay(pos, (byEntity as EntityPlayer).Pos.Pitch, (byEntity as EntityPlayer).Pos.Yaw, base.Range);
                    // Runs a block and entity pick along the same line into blockSel1 and
                    // entitySel1. The block filter accepts only blocks with collision boxes, and
                    // the entity filter accepts any non-null entity.
                    byPlayer.World.RayTraceForSelection(pos, (byEntity as EntityPlayer).Pos.Pitch, (byEntity as EntityPlayer).Pos.Yaw, base.Range, ref blockSel1, ref entitySel1, pick, efilter);

                    if (RayMax != null)
                    {
                        // The teleport keeps X and Z fractional but truncates Y to the block
                        // coordinate of the end point.
                        byPlayer.TeleportToDouble(RayMax.dir.X, RayMax.dir.AsBlockPos.Y, RayMax.dir.Z);

                        // Target matches the teleport destination. For example, an end point of
                        // (10.2, 64.7, 3.9) becomes (10.2, 64, 3.9).
                        targetpos = new Vec3d(RayMax.dir.X, RayMax.dir.AsBlockPos.Y, RayMax.dir.Z);
                        // The fall reference gets the player's X and Z, with Y taken from the rain
                        // map height of the column at the player's block position.
                        byPlayer.PositionBeforeFalling = new Vec3d(byPlayer.Pos.XYZ.X, byPlayer.World.BlockAccessor.GetRainMapHeightAt(byPlayer.Pos.AsBlockPos), byPlayer.Pos.XYZ.Z);
                        byPlayer.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1f, 16f, 1f);

                        // A landing block with collision boxes means the end point is inside
                        // terrain with collision. That case applies the rust sickness debuff with
                        // value 6, and the teleport still stands.
                        BlockPos blockpos = RayMax.dir.AsBlockPos;
                        Block block = byPlayer.World.BlockAccessor.GetBlock(blockpos);
                        if (block.CollisionBoxes != null)
                        {
                            // Apply spell backlash
                            RMHelpers.SendPacketApplyDebuffRustSickness(6, byPlayer);
                        }
                    }
                }
                // Writes the destination into Pos directly, so after the cast Pos itself holds the
                // same point passed to the teleport.
                if (targetpos != null)
                {
                    byPlayer.Pos.SetPos(targetpos);
                }


                if (byPlayer.World.Side == EnumAppSide.Client)
                {
                    // spell cast particles
                    RMHelpers.SendPacketSpellEffectEntityPos(byPlayer.World, byPlayer.Pos, byPlayer.EntityId, 1, Id, byPlayer.PlayerUID);
                }

                // Mana is consumed on both sides, whether or not the landing block had collision
                // boxes, with the scroll flag passed through.
                ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Cancelling returns true for every cancel reason and consumes no mana.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { return true; }

        /// <summary>
        /// Here dir is the end point pickingRange blocks from pos along pitch and yaw, and origin
        /// is pos itself. Adding dir to origin would therefore double the position.
        /// </summary>
        public Ray GetPickingRay(Vec3d pos, float pitch, float yaw, float pickingRange)
        {
            return new Ray
            {
                origin = pos,
                dir = pos.AheadCopy((double)pickingRange, pitch, yaw)
            };
        }

        /// <summary>
        /// Unlike the other overload, dir is a real offset vector. From (1,2,3) to (4,6,3) it gives
        /// (3,4,0), and origin plus dir lands on toPos.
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
