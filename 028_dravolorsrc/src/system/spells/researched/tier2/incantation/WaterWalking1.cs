/*
 * Grants a timed water-walking buff to the caster, or restores it after the player logs back in.
 * While the cast is held, OnCastStep draws particles at the ray-traced point. OnCastStop then
 * picks who holds the buff, builds its duration and hands the spell's status effects to the shared
 * buff routine. On a fresh cast only, it also plays the completion sound and spends mana, so a
 * restore after login is free and silent.
 */
using System;
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class WaterWalking1 : SpellBase
    {
        /// <summary>
        /// Timed buff setup: Duration and Stats come from the spell config, and
        /// EffectsOtherClosePlayers is set to true. Range is not set here, so OnCastStep's ray
        /// trace uses whatever Range the base spell gives it.
        /// </summary>
        public WaterWalking1() : base(ESpellNames.waterwalking1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.WATERWALKING1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.WATERWALKING1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.WATERWALKING1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.WATERWALKING1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //-------------------- is blank for this spell
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer owner = (EntityPlayer)byEntity;

                // Nothing is drawn when the ray trace finds no point within Range.
                if (this.RayTraceDestination(owner, this.Range) != null)
                {
                    Vec3d destination = this.RayTraceDestination(owner, this.Range);

                    // The base colour channels. Each particle adds a random extra of up to 20 red,
                    // 20 green, 10 blue and 35 alpha.
                    var r = 85;
                    var g = 50;
                    var b = 22;
                    var a = 220;
                    // Two layers are drawn each tick. This call draws one finished particle on a
                    // wide sphere of radius 25, and the next draws three unfinished ones at radius
                    // 0, all with the same colours and motion settings.
                    this.TrySpawnParticlesEntitySelectionSphere(owner, 1, true, 25, destination, r, g, b, a, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    this.TrySpawnParticlesEntitySelectionSphere(owner, 3, false, 0, destination, r, g, b, a, 20, 20, 10, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }
            return false;
        }

        /// <summary>
        /// Handles both a fresh cast and a buff restored from durationleftafterlogoutIn after
        /// login. Only the fresh cast has side effects beyond the buff itself.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //sets it using the bool to see how to treat it
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                //tells us its from logging in
                bool isrestoring = this.IsRestoringExistingBuff(durationleftafterlogoutIn);

                //sets the entity to the player who cast it
                EntityAgent victim = player;

                //sets the victim to the buff holder, who may be not who cast it
                if (isrestoring == true && entitySel?.Entity is EntityCompanionRM target)
                {
                    // Used only on a restore, when the selection holds an EntityCompanionRM. On a
                    // fresh cast the buff always goes on the caster, whatever is selected.
                    victim = target;
                }

                // Duration is taken from the caster even when the buff lands on a companion.
                float durationleon = this.GetEffectiveDuration(player, durationleftafterlogoutIn);
                float statsleon = this.GetModifiedStats(player, this.Id);

                //clear this out first

                this.dic.Clear();

                // dic is a field shared between casts, which is why it is cleared just before this
                // call. Server upkeep particles are requested only for a fresh cast, not for a
                // restore.
                this.ApplyChangesTypeBuff(durationleon, this.StatusEffects, dic, victim, isspellscrollIn, applyAsInfiniteIn, !isrestoring);

                if (isrestoring == false)
                {
                    if (byEntity.World.Side.IsServer() == true)
                    {
                        // Played on the server at the caster's position with pitch 1, an audible
                        // range of 16 blocks and volume 1.
                        byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1, 16, 1);
                    }
                }

                if (isrestoring == false)
                {
                    // Runs after the buff is applied and only for a fresh cast. isspellscrollIn is
                    // forwarded so the mana routine can tell a scroll cast from a normal one.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always allowed. Nothing is applied before OnCastStop, so there is
            // nothing to undo.
            return true;
        }
    }
}
