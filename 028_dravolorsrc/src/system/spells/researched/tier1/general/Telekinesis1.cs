/*
 * Pulls up to a configured number of non-player entities near the aimed point onto the caster's
 * position when the cast completes. OnCastStep only draws particles on the aimed entity and at the
 * aimed point. OnCastStop does the teleport on the server, plays the sound at the caster, draws
 * completion particles and charges mana. AOEGetAllEntityItems gathers the entities around the
 * point and ApplyItemTeleport moves them.
 */
using System;
using System.Runtime.CompilerServices;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier1.general
{
    public class Telekinesis1 : SpellBase
    {
        /// <summary>
        /// Sets this up as a tier 1 neutral-essence general-school spell, with cost, cast time and
        /// range read from the spell config.
        /// </summary>
        public Telekinesis1() : base(ESpellNames.telekinesis1.ToString())
        {
            this.Tier = 1;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.general.ToString();
            this.ManaCost = DravoLor.configSpell.TELEKINESIS1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TELEKINESIS1_BASE_CASTTIME;
            this.Range = DravoLor.configSpell.TELEKINESIS1_BASE_RANGE;
            this.MoveWhileCasting = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Draws up to two particle spheres on each tick of the cast: one around the entity agent
        /// in the line of sight, if any, and a smaller one at the ray's end point. Nothing in the
        /// world changes, and it always returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if( byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                if(this.RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    var finalpos = this.RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    var alpha = 150;
                    var beta = 150;
                    var gamma = 150;
                    var delta = 120;
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250f, finalpos, alpha, beta, gamma, delta, 55, 55, 55, 135, 0.75f);
                }
                // A default Vec3d means the ray hit nothing within Range, so the end-point sphere
                // is skipped.
                if(this.RayTraceDestination(player, Range) != default(Vec3d))
                {
                    var finalpos = this.RayTraceDestination(player, Range);
                    var alpha = 150;
                    var beta = 150;
                    var gamma = 150;
                    var delta = 120;
                    var omega = 55;
                    var psi = 55;
                    var sigma = 55;
                    var tau = 35;
                    TrySpawnParticlesEntitySelectionSphere(player, 2, true, 100f, finalpos, alpha, beta, gamma, delta, omega, psi, sigma, tau, 0.15f);
                }
            }
            return false;
        }

        /// <summary>
        /// The ray end point found here is the centre of the search for entities to pull.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if( byEntity is EntityPlayer)
            {
                var player = (EntityPlayer)byEntity;
                var finalpos = this.RayTraceDestination(player, Range);
                // Entity positions are changed only on the server.
                if(byEntity.World.Side == EnumAppSide.Server)
                {
                    this.ApplyItemTeleport(player, finalpos);
                }
                if(byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0f, 16, 1.0f);
                }
                // Completion particles are drawn on the aimed entity and on the aimed block
                // independently, so one cast can draw both.
                if(this.RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    var finalpos2 = this.RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    var alpha = 150;
                    var beta = 150;
                    var gamma = 150;
                    var delta = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, finalpos2, alpha, beta, gamma, delta, 55, 55, 55, 35, 2.75f);
                }
                if(this.RayTraceDestinationSelectedBlockPosition(player, Range) != default(BlockPos))
                {
                    var finalpos2 = this.RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();
                    var alpha = 150;
                    var beta = 150;
                    var gamma = 150;
                    var delta = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(player, 200, false, finalpos2, alpha, beta, gamma, delta, 55, 55, 55, 35, 2.75f);
                }
                // Mana is charged on every completed cast, even when no entity was moved.
                this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        protected void ApplyItemTeleport( EntityPlayer playerIn, Vec3d blockSel)
        {
            var count = 0;
            // Caps how many entities one cast moves. With a cap of 5 and 8 entities in reach, the
            // first 5 returned by the search are moved and the loop then breaks.
            var numentities = DravoLor.configSpell.TELEKINESIS1_BASE_MAXENTITIES;
            // A null end point, which the ray trace gives when nothing was hit, moves nothing.
            if (blockSel != null)
            {
                foreach (var entity in this.AOEGetAllEntityItems(playerIn, blockSel)) 
                {
                    if ( count < numentities )
                    {
                        // Each entity is placed at the caster's exact position, so several pulled
                        // entities end up in the same spot.
                        entity.Pos.SetPos(playerIn.Pos);
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every entity within maxreach of posIn, using maxreach for both the horizontal
        /// and the vertical range.
        /// </summary>
        protected Entity[] AOEGetAllEntityItems( EntityAgent entityIn, Vec3d posIn)
        {
            var maxreach = DravoLor.configSpell.TELEKINESIS1_BASE_MAXREACH;
            // The filter accepts any non-null entity that is not a player, so creatures are
            // gathered as well as dropped items. Players, including the caster, are never moved.
            var entity = entityIn.World.GetEntitiesAround(posIn, maxreach, maxreach, (e) => (e is EntityItem || e != null) && !(e is EntityPlayer));
            return entity;
        }
    }
}
