/*
 * Defines a tier-3 light incantation that removes debuffs from a targeted player or, failing that,
 * from the caster. While the cast is held, OnCastStep ray-traces for an entity within Range and
 * draws a particle sphere on it each step when it is a player. On release, OnCastStop traces
 * again, and a living target player that has the buff-system behavior gets
 * ClearRandomActiveDebuff(3), a message, an effect packet, a server-side sound and the mana
 * charge. A player hit that is dead or lacks the behavior fails without a fallback. No hit, or a
 * non-player hit, runs the same steps on the caster.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.staticlists;
using dravolor.src.system.utils;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    /// <summary>Valnetix Magic — Spell Class (systemmagictradition/spells/researched/tier3/incantation).</summary>
    public class Dispel2 : SpellBase
    {
        /// <summary>
        /// Cost, cast time and range are read from the spell configuration once, when the instance
        /// is built. Tier, essence and school are fixed.
        /// </summary>
        public Dispel2() : base(ESpellNames.dispel2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.DISPEL2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.DISPEL2_BASE_CASTTIME;
            this.Range = DravoLor.configSpell.DISPEL2_BASE_RANGE;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The school string is lowercased into the asset path, so the incantation school gives
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start, because targeting is done again in OnCastStep and
        /// OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;

                // Traced on every step, so the particle marker follows whichever entity the caster
                // is looking at within Range.
                Entity? entityhit = RayTraceDestinationSelectedEntityAgent(plr, Range);

                if (entityhit != null)
                {
                    if (entityhit is EntityPlayer)
                    {
                        Vec3d ParticleOrigin2 = entityhit.Pos.XYZ;

                        int red = 120;
                        int blue = 120;
                        int green = 120;
                        int size = 220;

                        int minvelocity = 55;
                        int addvelocity = 55;
                        int minquantity = 155;
                        int maxquantity = 35;

                        // Only player targets are marked. The sphere is centred on the target's
                        // position and uses the fixed colour, size, velocity and quantity values
                        // above.
                        TrySpawnParticlesEntitySelectionSphere(plr, 10, false, 250, ParticleOrigin2, red, blue, green, size, minvelocity, addvelocity, minquantity, maxquantity, 0.75f);
                    }
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer plr = (EntityPlayer)byEntity;

                // The target is traced again at release instead of being reused from the last
                // step, so the outcome depends on what the caster aims at in that moment.
                Entity? entityhit = RayTraceDestinationSelectedEntityAgent(plr, Range);

                if (entityhit != null)
                {
                    if (entityhit is EntityPlayer)
                    {
                        // A dead player, or one without the buff-system behavior, skips this block
                        // and reaches the failure message below, with no fallback to the caster.
                        if (entityhit.Alive == true)
                        {
                            EntityPlayer targetourplr = (EntityPlayer)entityhit;

                            if (targetourplr.HasBehavior<EntityBehaviorBuffSystemRM>())
                            {
                                EntityBehaviorBuffSystemRM? entitybehaviorbuffsystemrm = targetourplr.GetBehavior<EntityBehaviorBuffSystemRM>();

                                // Passes 3 to ClearRandomActiveDebuff. The self-cast path below
                                // uses the same value.
                                entitybehaviorbuffsystemrm.ClearRandomActiveDebuff(3);

                                PlayerMessageGeneric(plr, "msg-world-startspelleffect-dispel2target");
                                
                                if (entityhit is EntityAgent)
                                {
                                    // The packet carries the hit entity's position and id, a 3f
                                    // value, an effect name and the caster's UID.
                                    RMHelpers.SendPacketSpellEffectEntityPos(entityhit.World, entityhit.Pos, entityhit.EntityId, 3f, ESpellNames.dispel1.ToString(), plr.PlayerUID);
                                }

                                // The sound is played only from the server side, at the target's
                                // position with a range of 16.
                                if (targetourplr.World.Side == EnumAppSide.Server)
                                {
                                    targetourplr.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, targetourplr.Pos.X, targetourplr.Pos.Y, targetourplr.Pos.Z, null, 1f, 16f, 1f);
                                }

                                // Mana is charged only on the two success paths. Every failure
                                // message returns without consuming any.
                                ConsumeManaForSpell(plr, this.Id, isspellscrollIn);

                                return;
                            }
                        }

                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
                        return;
                    }
                }

                // Reached when nothing was hit or the hit entity is not a player. The dispel is
                // then applied to the caster with the same steps and values.
                if (plr.Alive == true)
                {
                    if (plr.HasBehavior<EntityBehaviorBuffSystemRM>())
                    {
                        EntityBehaviorBuffSystemRM? entitybehaviorbuffsystemrm = plr.GetBehavior<EntityBehaviorBuffSystemRM>();

                        entitybehaviorbuffsystemrm.ClearRandomActiveDebuff(3);

                        PlayerMessageGeneric(plr, "msg-world-startspelleffect-dispel2");

                        if (plr != null)
                        {
                            RMHelpers.SendPacketSpellEffectEntityPos(plr.World, plr.Pos, plr.EntityId, 3f, ESpellNames.dispel1.ToString(), plr.PlayerUID);
                        }

                        if (plr.World.Side == EnumAppSide.Server)
                        {
                            plr.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, plr.Pos.X, plr.Pos.Y, plr.Pos.Z, null, 1f, 16f, 1f);
                        }

                        ConsumeManaForSpell(plr, this.Id, isspellscrollIn);

                        return;
                    }
                }

                // The caster is dead or lacks the buff-system behavior, so the self-cast fails and
                // no mana is spent.
                this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-targetisinvalid");
            }
        }

        /// <summary>
        /// Returns true for every cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
