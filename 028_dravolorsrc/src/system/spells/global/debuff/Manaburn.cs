/*
 * Builds a hostile spell whose mana cost, cast time, duration, damage, stats and range are read
 * from the spell configuration. Start, step and cancel do no work. The effect lands only when the
 * cast stops: if the caster is a player, the inherited single-target routine applies the status
 * effects to that player for a timed span.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.global.debuff
{
    public class Manaburn : SpellBase
    {
        /// <summary>
        /// The base constructor receives the manaburn enum value as text. Configuration is read
        /// only here; no other method in this class reads it again.
        /// </summary>
        public Manaburn() : base(ESpellNames.manaburn.ToString())
        {
            Tier = 0;
            School = ESpellSchool.none.ToString();
            ManaCost = DravoLor.configSpell.MANABURN_BASE_MANACOST;
            CastTime = DravoLor.configSpell.MANABURN_BASE_CASTTIME;
            Duration = DravoLor.configSpell.MANABURN_BASE_DURATION;
            Damage = DravoLor.configSpell.MANABURN_BASE_DAMAGE;
            Stats = DravoLor.configSpell.MANABURN_BASE_STATS;
            Range = DravoLor.configSpell.MANABURN_BASE_RANGE;
            // Debuff with a timed duration type, so the last argument passed in OnCastStop is
            // false.
            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        /// <summary>
        /// Starting a cast has no effect and leaves handling as it was.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return;
        }

        /// <summary>
        /// Returns false on every step, whatever secondsUsed is.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Entity agents that are not players are ignored. The dic field belongs to this
            // instance, so it is cleared first to keep entries from an earlier cast out of this
            // one. The duration is durationleftafterlogoutIn when it is above zero, otherwise
            // Duration: passing 0 with a Duration of 30 gives 30, passing 12.5 gives 12.5, and a
            // negative value also falls back to Duration.
            if (byEntity is EntityPlayer player)
            {
                //clear dic
                dic.Clear();

                //prepare duration
                float d = durationleftafterlogoutIn > 0 ? durationleftafterlogoutIn : Duration;

                //apply changes
                ApplyChangesTypeBuffSingleTarget(d, StatusEffects, dic, player, isspellscrollIn, false);
            }
        }

        /// <summary>
        /// Cancelling always returns true and changes no state, for any cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
