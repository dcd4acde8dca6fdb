/*
 * Implements a tier 3 neutral alteration buff that gives the caster two stat entries:
 * mechanicalsDamage set to the modified stat value, and temporalGearTLRepairCost set to a value
 * derived from Tier. OnCastStop computes the duration and stat, lets a positive
 * durationleftafterlogoutIn override the duration, and fills dic. It then passes dic to
 * ApplyChangesTypeBuff, plays the completion sound on the server, runs particles and charges mana
 * only for a fresh cast.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Tinkerer2 : SpellBase
    {
        public Tinkerer2() : base(ESpellNames.tinkerer2.ToString())
        {
            //defining base spell stats
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.TINKERER2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TINKERER2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.TINKERER2_BASE_DURATION;
            // This is the base Stats value from config; only the mechanicalsDamage entry uses the
            // modified form of it.
            this.Stats = DravoLor.configSpell.TINKERER2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation(DravoLor.ModId
                + ":sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }
        //called when spell cast is initialized
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel,
            EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //nothing
        }
        //called every frame while casting
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
            BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No per-frame work happens while casting; the method returns false on every call.
            return false;
        }
        //called when spell successfully casted
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
            BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer byEntityPlayer)
            {
                StatusEffects statusEffects = new StatusEffects();//status effects class instance

                float sleftover = this.GetModifiedDuration(byEntityPlayer, this.Id);//get total modified duration of spell

                // The stat is recomputed even on a restore, so a restored buff uses the caster's
                // current modifiers.
                float stwo = this.GetModifiedStats(byEntityPlayer, this.Id);//get total modified percentage stats of spell

                if (durationleftafterlogoutIn > 0)
                {
                    // Example: a modified duration of 400 with a leftover of 50 reapplies the buff
                    // for 50 at no mana cost.
                    sleftover = durationleftafterlogoutIn;
                }
                //insert stats into dictionary
                this.dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.mechanicalsDamage.ToString()))
                {
                    // After the clear this key is absent, so the modified stat value is stored
                    // here.
                    dic.Add(EPlayerStats.mechanicalsDamage.ToString(), stwo);
                }
                if (!dic.ContainsKey(EPlayerStats.temporalGearTLRepairCost.ToString()))
                {
                    // This value comes from Tier, not from config: with Tier 3 it is -(3 - 1) =
                    // -2f, so changing Tier changes this entry too.
                    dic.Add(EPlayerStats.temporalGearTLRepairCost.ToString(), (float)-(this.Tier - 1));
                }

                // Both entries must be in dic before this call, which applies them together with
                // the duration.
                this.ApplyChangesTypeBuff(sleftover, statusEffects, dic, byEntityPlayer, isspellscrollIn);//casting spell applies changes

                // The sound is played only on the server side, at the caster, with a range
                // argument of 16f.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful,
                        byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z,
                        null, 1, 16f, 1.0f);
                }
                //particle effect
                this.RunParticlesForSpellTypeBuff(byEntityPlayer,
                    EParticleSpellEffects.neutralbuffeffect.ToString(), byEntityPlayer.PlayerUID, this.Id.ToString());

                // A restore after logout skips the charge, so the buff is paid for only by the
                // original cast.
                if (durationleftafterlogoutIn <= 0)
                {
                    this.ConsumeManaForSpell(byEntityPlayer, this.Id, isspellscrollIn);
                }
            }
        }
        //called when spell is cancelled
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is accepted on every call; nothing was set up and no mana was taken
            // before OnCastStop.
            return true;
        }
    }
}
