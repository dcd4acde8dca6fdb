/*
 * Umbral agony is a timed debuff whose cost, cast time, duration, damage, stats and range are read
 * from the spell config when the object is built. Only the stop event does any work, and it
 * applies the effect to a player. Start and step do nothing, and cancel always accepts.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff
{
    public class UmbralAgony : SpellBase
    {
        /// <summary>
        /// The name passed to the base is the text of the enum member, so the two must stay in
        /// step.
        /// </summary>
        public UmbralAgony() : base(ESpellNames.umbralagony.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.UMBRALAGONY_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.UMBRALAGONY_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.UMBRALAGONY_BASE_DURATION;
            this.Damage = DravoLor.configSpell.UMBRALAGONY_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.UMBRALAGONY_BASE_STATS;
            this.Range = DravoLor.configSpell.UMBRALAGONY_BASE_RANGE;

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
            // Other entity types fall through with nothing applied.
            if (byEntity is EntityPlayer player)
            {
                // dic belongs to the instance, so it is emptied before each apply call; otherwise
                // entries from an earlier call on this object would be passed along too.
                this.dic.Clear();

                // Time left over from logout takes priority when it is positive: 4000 stays 4000,
                // while 0 or a negative value falls back to the configured Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Nothing needs undoing on cancel, since start and step set nothing up.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
