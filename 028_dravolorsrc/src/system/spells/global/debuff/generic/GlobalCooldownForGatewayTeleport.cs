/*
 * Defines the gateway teleport cooldown as a timed debuff spell, taking mana cost, cast time,
 * duration, damage, stats and range from the GLOBALCOOLDOWNFORGATEWAYTELEPORT config values. All
 * of its effect happens in the stop handler, which clears the instance dictionary and applies the
 * debuff to the casting player. Unlike the pet spawning cooldown, no immunity stat is checked.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

using Vintagestory.API.Common;

namespace dravolor.src.system.spells.global.debuff.generic
{
    public class GlobalCooldownForGatewayTeleport : SpellBase
    {
        /// <summary>
        /// The spell's name string is the text of the matching ESpellNames member.
        /// </summary>
        public GlobalCooldownForGatewayTeleport() : base(ESpellNames.globalcooldownforgatewayteleport.ToString())
        {
            this.Tier = 0;
            this.School = ESpellSchool.none.ToString();

            this.ManaCost = DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DURATION;
            this.Damage = DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_DAMAGE;
            this.Stats = DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_STATS;
            this.Range = DravoLor.configSpell.GLOBALCOOLDOWNFORGATEWAYTELEPORT_BASE_RANGE;

            this.BuffType = enums.EnumBuffType.debuff;
            this.BuffDurationType = enums.EnumBuffDurationType.timed;
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// No per-tick work happens; the step handler returns false for any secondsUsed.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The cooldown is applied only when a player is the caster.
            if (byEntity is EntityPlayer player)
            {
                // Reset before use because dic persists on the instance between calls.
                this.dic.Clear();

                // With 1500 left over from logout the cooldown resumes at 1500; with no positive
                // leftover it restarts at the configured Duration.
                float durationMs = (durationleftafterlogoutIn > 0) ? durationleftafterlogoutIn : this.Duration;

                this.ApplyChangesTypeBuffSingleTarget(durationMs, this.StatusEffects, this.dic, player, isspellscrollIn, false);

            }
        }

        /// <summary>
        /// Cancel returns true unconditionally; there is no state to unwind.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
