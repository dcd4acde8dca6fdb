/*
 * Gives the caster a dark-essence buff that adds the modified stats value to walkspeed for the
 * modified duration. Nothing happens while casting. On stop, dic is cleared and filled with the
 * single walkspeed entry, the buff is applied through ApplyChangesTypeBuff, the client plays the
 * completion sound and dark buff particles are run. A positive durationleftafterlogoutIn overrides
 * the duration and suppresses the mana cost.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Swiftness2 : SpellBase
    {
        public Swiftness2() : base(ESpellNames.swiftness2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.SWIFTNESS2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.SWIFTNESS2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.SWIFTNESS2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.SWIFTNESS2_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Returns false on each step and does nothing else.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Only a player caster gets the buff; other agents are ignored.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                StatusEffects statuseffects = new StatusEffects();

                float duration = this.GetModifiedDuration(entityplayer, this.Id);
                float stats = this.GetModifiedStats(entityplayer, this.Id);

                // For example, a leftover of 18 makes the buff run for 18 instead of the modified
                // duration.
                if (durationleftafterlogoutIn > 0)
                {
                    duration = durationleftafterlogoutIn;
                }

                // The shared dic field is emptied so that only this cast's walkspeed entry reaches
                // ApplyChangesTypeBuff.
                dic.Clear();

                // The value is added unsigned, so a stats value of 0.1 is stored as +0.1. After
                // Clear, the ContainsKey guard always passes.
                if (!dic.ContainsKey(EPlayerStats.walkspeed.ToString())) dic.Add(EPlayerStats.walkspeed.ToString(), stats);

                this.ApplyChangesTypeBuff(duration, statuseffects, this.dic, entityplayer, isspellscrollIn);

                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, (IPlayer)null, 1.0f, 16.0f, 1f);
                }

                this.RunParticlesForSpellTypeBuff(entityplayer, EParticleSpellEffects.darkbuffeffect.ToString(), entityplayer.PlayerUID, this.Id.ToString());

                // Mana is charged only when the cast is fresh, not when a leftover duration is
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
