/*
 * Implements a tier 2 neutral incantation buff that takes effect only on a player carrying the
 * game's EntityBehaviorBreathe. Nothing happens while casting. OnCastStop works out the buff
 * length and passes an empty stat dictionary with it to ApplyChangesTypeBuff. It then plays the
 * completion sound on the server, shows buff particles and charges mana. When
 * durationleftafterlogoutIn is positive, the call restores an existing buff: the leftover replaces
 * the computed length and no mana is charged.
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

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class EndlessBreath1 : SpellBase
    {
        public EndlessBreath1() : base(ESpellNames.endlessbreath1.ToString())
        {
            //defining base spell stats
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.ENDLESSBREATH1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.ENDLESSBREATH1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.ENDLESSBREATH1_BASE_DURATION;
            // Unlike Dispel1, this spell sets EffectsOtherClosePlayers and a Duration and has no
            // Range.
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

                // The modified duration is computed even on a restore and is then replaced below.
                float sleftover = this.GetModifiedDuration(byEntityPlayer, this.Id);//get total modified duration of spell

                // Example: a modified duration of 300 with durationleftafterlogoutIn 45 applies
                // the buff for 45; with 0 or less the full 300 is used.
                if (durationleftafterlogoutIn > 0)
                {
                    sleftover = durationleftafterlogoutIn;
                }

                // Without the breathe behavior the cast does nothing at all: no buff, no message,
                // no particles and no mana spent.
                if (byEntityPlayer.HasBehavior<EntityBehaviorBreathe>())
                {
                    // dic is a member reused across casts, so clearing it keeps an earlier cast's
                    // entries out; this spell adds none, so the buff is applied with an empty
                    // dictionary.
                    this.dic.Clear();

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
                        EParticleSpellEffects.darkbuffeffect.ToString(), byEntityPlayer.PlayerUID, this.Id.ToString());

                    // A restore after logout skips the charge, so each buff is paid for only once.
                    if(durationleftafterlogoutIn <= 0)
                    {
                        this.ConsumeManaForSpell(byEntityPlayer, this.Id, isspellscrollIn);
                    }
                }
            }
        }
        //called when spell is cancelled
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is accepted on every call; nothing was set up in OnCastStart and no mana
            // was taken.
            return true;
        }
    }
}
