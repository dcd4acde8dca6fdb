/*
 * Defines a tier-3 conjuration spell that places the block dravolor:spellsummonportal-unstable at
 * the block the caster targets. OnCastStep previews the target by ray-tracing to a block position
 * within Range and drawing a selection sphere there. OnCastStop traces again and, on the server,
 * places the block only when the target holds air, messaging the player and charging mana, or
 * sends a failure message when it does not. HorizontalAheadCopy is a helper that builds a position
 * a set distance ahead of an entity, one block higher.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class SummonPortal1 : SpellBase
    {
        /// <summary>
        /// Unlike damage spells this one reads Duration and Stats from the config, and sets Element
        /// to none.
        /// </summary>
        public SummonPortal1() : base(ESpellNames.summonportal1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.conjuration.ToString();
            Element = EnumMagicElement.none.ToString();
            ManaCost = DravoLor.configSpell.SUMMONPORTAL1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SUMMONPORTAL1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SUMMONPORTAL1_BASE_DURATION;
            Stats = DravoLor.configSpell.SUMMONPORTAL1_BASE_STATS;
            Range = DravoLor.configSpell.SUMMONPORTAL1_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling,
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// The block position is turned into a Vec3d and back with AsBlockPos for the sphere; the
        /// result is false in every case, so this only keeps the preview shown.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
            bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Custom casting logic.
            if (byEntity is EntityPlayer)
            {
                var player = byEntity as EntityPlayer;
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    // 2nd selection overlay equation.
                    var destination = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

                    // 2nd cast selection particle color.
                    var colorR = 120;
                    var colorG = 120;
                    var colorB = 120;
                    var colorA = 220;
                    var trailColorR = 155;
                    var trailColorG = 155;
                    var trailColorB = 155;
                    var trailColorA = 35;
                    var overlayAlpha = 0.75f; // From 0.0f to 1.0f

                    // 2nd particles to show where the spell will hit.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destination.AsBlockPos, colorR, colorG, colorB,
                        colorA, trailColorR, trailColorG, trailColorB, trailColorA, overlayAlpha);
                }
            }

            return false; // True if the spell has completed casting
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn,
            bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Custom casting logic.
            if (byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                // This is a block position, so the portal snaps to the targeted block cell.
                var destination = RayTraceDestinationSelectedBlockPosition(player, Range);

                if (byEntity.World.Side.IsServer())
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16, 0.5f);

                // Place portal at destination.
                var pos = destination;
                // The block is read on both sides, but only the server acts on it below.
                var block = byEntity.World.BlockAccessor.GetBlock(destination);
                if (byEntity.World.Side.IsServer())
                {
                    // Block id 0 is air, so the portal only goes into an empty cell; a null block
                    // also takes the failure branch.
                    if (block != null && block.Id == 0)
                    {
                        PlayerMessageGeneric(player, "msg-world-startspelleffect-summonportal1");
                        var portalBlock = byEntity.World.GetBlock(new AssetLocation("dravolor:spellsummonportal-unstable"));
                        if (portalBlock != null)
                        {
                            // After setting the block, both the block and its block entity are
                            // marked dirty at the same position so the change is sent out.
                            byEntity.World.BlockAccessor.SetBlock(portalBlock.Id, new BlockPos(pos.X, pos.Y, pos.Z));
                            byEntity.World.BlockAccessor.MarkBlockDirty(new BlockPos(pos.X, pos.Y, pos.Z));
                            byEntity.World.BlockAccessor.MarkBlockEntityDirty(new BlockPos(pos.X, pos.Y, pos.Z));
                        }

                        // Mana is charged only on this success path; a blocked target costs
                        // nothing.
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }
                    else
                    {
                        // The failure key is a suffix that PlayerMessageSpellFailed receives as
                        // is.
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, String.Concat("-targetlocationisntempty"));
                    }
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; // True to let the cast be cancelled
        }

        /// <summary>
        /// Returns a new position offset ahead along the entity's yaw, 1.0 higher, keeping yaw,
        /// pitch and roll.
        /// </summary>
        public EntityPos HorizontalAheadCopy(Entity entity, double offset)
        {
            // Always calculate yaw.
            float x = GameMath.Cos(entity.Pos.Yaw + GameMath.PIHALF);
            float z = GameMath.Sin(entity.Pos.Yaw + GameMath.PIHALF);
            // The sine term moves X and the cosine term moves Z: at yaw 0, x = cos(π/2) = 0 and z
            // = sin(π/2) = 1, so offset 2 adds 2 to X and nothing to Z; at yaw π/2 it adds −2 to
            // Z.
            return new(entity.Pos.X + (double)z * offset, entity.Pos.Y + 1.0, entity.Pos.Z + (double)x * offset, entity.Pos.Yaw, entity.Pos.Pitch, entity.Pos.Roll);
        }
    }
}
