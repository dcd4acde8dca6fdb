/*
 * Applies a dark-essence buff to the caster for the modified duration. The inherited dic field is
 * cleared and left empty, so ApplyChangesTypeBuff gets no stat entries from this class. OnCastStop
 * computes only the duration, not modified stats. As with the sibling buffs, a positive
 * durationleftafterlogoutIn replaces the duration and skips the mana charge, and sound plus dark
 * buff particles mark completion.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class SoaringLeap1 : SpellBase
    {
        public SoaringLeap1() : base(ESpellNames.soaringleap1.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.SOARINGLEAP1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SOARINGLEAP1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SOARINGLEAP1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.SOARINGLEAP1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Returns false on each step and draws nothing.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Casters that are not players receive nothing.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                StatusEffects statuseffects = new StatusEffects();

                float duration = this.GetModifiedDuration(entityplayer, this.Id);

                // For example, a leftover of 12 makes the buff last 12, regardless of modifiers.
                if (durationleftafterlogoutIn > 0)
                {
                    duration = durationleftafterlogoutIn;
                }

                // dic is state shared through SpellBase. Without this clear, entries left from an
                // earlier cast on this instance would be passed again.
                dic.Clear();

                this.ApplyChangesTypeBuff(duration, statuseffects, this.dic, entityplayer, isspellscrollIn);

                // The sound is played on the client only, at the caster's position.
                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, (IPlayer)null, 1.0f, 16.0f, 1f);
                }

                this.RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.darkbuffeffect.ToString(), entityplayer.PlayerUID, this.Id.ToString());

                // Mana is charged only for a fresh cast, not when a leftover duration is
                // reapplied.
                if (durationleftafterlogoutIn <= 0)
                {
                    this.ConsumeManaForSpell(entityplayer, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
