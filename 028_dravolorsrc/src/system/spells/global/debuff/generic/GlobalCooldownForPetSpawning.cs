/*
 * Defines the pet spawning cooldown as a timed debuff spell configured from the
 * GLOBALCOOLDOWNFORPETSPAWNING settings. When its stop handler runs for a player, it checks the
 * blended stat immunitytopetspawningexhaustion first. A value above 1 skips the cooldown entirely.
 * Otherwise the instance dictionary is cleared and the debuff is applied for the leftover logout
 * time or the configured duration.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff.generic
{
    public class GlobalCooldownForPetSpawning : SpellBase
    {
        public GlobalCooldownForPetSpawning() : base(ESpellNames.globalcooldownforpetspawning.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_DURATION;
            this.Damage = DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_STATS;
            this.Range = DravoLor.configSpell.GLOBALCOOLDOWNFORPETSPAWNING_BASE_RANGE;

            this.BuffType = enums.EnumBuffType.debuff;
            this.BuffDurationType = enums.EnumBuffDurationType.timed;
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters get nothing.
            if (byEntity is EntityPlayer player)
            {
                // Read before dic is touched, so an immune player's cast changes no state on this
                // object.
                float immunity = player.Stats.GetBlended("immunitytopetspawningexhaustion");

                // The test is strictly above 1: at 1.0 the cooldown still applies, and at 2.0 it
                // is skipped.
                if (immunity > 1)
                {
                    return;
                }

                // Emptied so the apply call does not also receive entries left by an earlier cast.
                this.dic.Clear();

                // A positive leftover wins, so 9000 stays 9000; otherwise Duration is used.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                // The player is both caster and target of the cooldown.
                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Always accepts a cancel; nothing earlier needs releasing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
