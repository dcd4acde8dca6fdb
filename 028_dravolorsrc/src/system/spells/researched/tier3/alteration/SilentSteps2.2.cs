/*
 * Applies a dark-essence buff to the caster that lowers animalSeekingRange by the modified stats
 * value for the modified duration. Casting draws no particles. On stop, the buff's single stat
 * entry is built in the inherited dic field, then applied, marked with sound and dark buff
 * particles, and paid for with mana. The mana charge is skipped when a positive
 * durationleftafterlogoutIn supplies the duration instead.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class SilentSteps2 : SpellBase
    {
        public SilentSteps2() : base(ESpellNames.silentsteps2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.SILENTSTEPS2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SILENTSTEPS2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SILENTSTEPS2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.SILENTSTEPS2_BASE_STATS;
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
            // Only a player caster is handled; any other byEntity makes the stop a no-op.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                StatusEffects statuseffects = new StatusEffects();

                float duration = this.GetModifiedDuration(entityplayer, this.Id);
                float stats = this.GetModifiedStats(entityplayer, this.Id);

                // A positive leftover, e.g. 30, replaces the modified duration outright; it is not
                // added to it.
                if (durationleftafterlogoutIn > 0)
                {
                    duration = durationleftafterlogoutIn;
                }

                // dic is an inherited field reused across casts, so it is cleared first.
                // Afterwards it holds only the entry added below.
                dic.Clear();

                // The value is negated, so a stats value of 0.2 is stored as -0.2. Right after
                // Clear, the ContainsKey test always passes.
                if (!dic.ContainsKey(EPlayerStats.animalSeekingRange.ToString())) dic.Add(EPlayerStats.animalSeekingRange.ToString(), -stats);

                this.ApplyChangesTypeBuff(duration, statuseffects, this.dic, entityplayer, isspellscrollIn);

                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, (IPlayer)null, 1.0f, 16.0f, 1f);
                }

                this.RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.darkbuffeffect.ToString(), entityplayer.PlayerUID, this.Id.ToString());

                // Mana is charged only when no leftover duration was supplied.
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
