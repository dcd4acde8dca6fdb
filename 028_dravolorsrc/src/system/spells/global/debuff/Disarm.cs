/*
 * Places a timed debuff on the casting player at the end of a cast. The constructor draws the
 * disarm cost, cast time, duration, damage, stats and range from the spell config. OnCastStop
 * picks the duration and passes the status effects, the emptied dic and the player to the shared
 * single-target buff routine. The other cast hooks hold no logic.
 */
#region

using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;

#endregion

namespace dravolor.src.system.spells.@global.debuff
{
    public class Disarm : SpellBase
    {
        public Disarm() : base(ESpellNames.disarm.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.DISARM_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DISARM_BASE_CASTTIME;
            Duration = DravoLor.configSpell.DISARM_BASE_DURATION;
            Damage = DravoLor.configSpell.DISARM_BASE_DAMAGE;
            // These base values all come from the DISARM entries of the spell config.
            Stats = DravoLor.configSpell.DISARM_BASE_STATS;
            Range = DravoLor.configSpell.DISARM_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // There is no per-step work; the hook always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The debuff is applied to byEntity itself, and only when it is a player.
            if (byEntity is EntityPlayer eplayer)
            {
                // dic is shared by every cast of this instance, so it is emptied before use to
                // avoid carrying old entries forward.
                dic.Clear();
                // A positive duration left over from a logout, such as 20 seconds, wins; otherwise
                // the configured Duration is used.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;

                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Cancelling always succeeds and needs no rollback, because the effect is only applied
            // in OnCastStop.
            return true;
        }
    }
}
