/*
 * Implements a tier 3 neutral alteration buff that raises the caster's maxhealthExtraPoints by the
 * spell's modified stat value for the modified duration. OnCastStop computes both values, lets a
 * positive durationleftafterlogoutIn override the duration, and fills dic with a single entry. It
 * then hands dic to ApplyChangesTypeBuff, plays the completion sound on the server, runs two
 * particle effects and charges mana only when the cast is not a restore.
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
    public class Temperance1 : SpellBase
    {
        public Temperance1() : base(ESpellNames.temperance1.ToString())
        {
            //defining base spell stats
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.TEMPERANCE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TEMPERANCE1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.TEMPERANCE1_BASE_DURATION;
            // This is the base Stats value from config; OnCastStop reads GetModifiedStats rather
            // than this field directly.
            this.Stats = DravoLor.configSpell.TEMPERANCE1_BASE_STATS;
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
                // current modifiers, not those from the original cast.
                float stwo = this.GetModifiedStats(byEntityPlayer, this.Id);//get total modified percentage stats of spell

                if (durationleftafterlogoutIn > 0)
                {
                    // Example: a modified duration of 600 with a leftover of 120 reapplies the
                    // buff for 120 at no mana cost.
                    sleftover = durationleftafterlogoutIn;
                }

                //insert stats into dictionary
                this.dic.Clear();
                // dic was just cleared, so this check passes and maxhealthExtraPoints is set to
                // the modified stat value.
                if (!dic.ContainsKey(EPlayerStats.maxhealthExtraPoints.ToString()))
                {
                    dic.Add(EPlayerStats.maxhealthExtraPoints.ToString(), stwo);
                }

                // dic must be filled before this call because it is passed in with the duration;
                // filling it afterwards would apply the buff without the health entry.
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
                this.RunParticlesForSpellTypeBuff(byEntityPlayer, this.Id, byEntityPlayer.PlayerUID, this.Id);
                //particle effect
                this.RunParticlesForSpellTypeBuff(byEntityPlayer,
                    EParticleSpellEffects.lightbuffeffect.ToString(), byEntityPlayer.PlayerUID, this.Id.ToString());

                // A restore after logout skips the charge, so the buff is paid for once.
                if (durationleftafterlogoutIn <= 0)
                {
                    this.ConsumeManaForSpell(byEntityPlayer, this.Id, isspellscrollIn);
                }
            }
        }
        //called when spell is cancelled
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is accepted on every call; no state was created before OnCastStop.
            return true;
        }

    }
}
