/*
 * Implements a tier 2 light incantation buff that applies to the casting player with no stat
 * entries. OnCastStop takes the modified duration, or the positive leftover passed in when
 * restoring after logout. It applies the buff, plays the completion sound on the server, runs two
 * particle effects and charges mana only for a fresh cast. Unlike EndlessBreath1 there is no
 * behavior check, so every player caster receives the buff.
 */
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
    public class FeatherFall1 : SpellBase
    {
        /// <summary>
        /// The spell registers under the featherfall1 name, the same name later passed as a
        /// particle effect id, with cost, cast time and duration read from the spell config.
        /// </summary>
        public FeatherFall1() : base(ESpellNames.featherfall1.ToString())
        {
            //defining base spell stats
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.ManaCost = DravoLor.configSpell.FEATHERFALL1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.FEATHERFALL1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.FEATHERFALL1_BASE_DURATION;
            this.EffectsOtherClosePlayers = true;
            // The casting particles use the plain castinglight effect rather than a buff variant.
            this.RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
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

                // Example: a modified duration of 200 with a leftover of 30 applies the buff for
                // 30 and skips the mana charge below; with 0 or less the full 200 is used.
                if (durationleftafterlogoutIn > 0)
                {
                    sleftover = durationleftafterlogoutIn;
                }

                // dic is reused across casts; clearing it keeps entries from an earlier spell out,
                // and none are added, so the buff carries an empty dictionary.
                this.dic.Clear();

                // The buff is applied before any sound, particles or charge, so those run only
                // after ApplyChangesTypeBuff returns.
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
                //particle effect
                this.RunParticlesForSpellTypeBuff(byEntityPlayer,
                    ESpellNames.featherfall1.ToString(), byEntityPlayer.PlayerUID, this.Id);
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
            // Cancelling is accepted on every call; no state was created and no mana was taken
            // before OnCastStop.
            return true;
        }
    }
}
