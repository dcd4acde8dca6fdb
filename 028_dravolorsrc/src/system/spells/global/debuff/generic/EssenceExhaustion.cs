/*
 * Essence exhaustion is a timed debuff configured from the ESSENCEEXHAUSTION settings, and its
 * stop handler puts it on the casting player unless that player is immune. Immunity comes from the
 * blended player stat immunitytoessenceexhaustion. Above 1 the cast ends with nothing changed.
 * Otherwise the working dictionary is cleared and the effect is applied for the leftover logout
 * time or the configured duration.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff.generic
{
    public class EssenceExhaustion : SpellBase
    {
        public EssenceExhaustion() : base(ESpellNames.essenceexhaustion.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DURATION;
            this.Damage = DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_STATS;
            this.Range = DravoLor.configSpell.ESSENCEEXHAUSTION_BASE_RANGE;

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
            if (byEntity is EntityPlayer player)
            {
                // The stat is read before any state changes, so an immune player leaves dic
                // untouched.
                float immunity = player.Stats.GetBlended("immunitytoessenceexhaustion");

                // The test is strictly greater than 1: a blended value of exactly 1.0 still lets
                // the debuff apply, while 1.2 blocks it.
                if (immunity > 1)
                {
                    return;
                }

                // Cleared so the apply call sees only this cast's entries.
                this.dic.Clear();

                // A positive leftover such as 3000 is used as is; 0 or less means this.Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Always accepts cancellation, since nothing was set up that needs releasing.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
