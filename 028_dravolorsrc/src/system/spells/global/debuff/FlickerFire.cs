/*
 * Puts a timed debuff on the casting player at the end of the cast. The constructor copies the
 * flickerfire cost, cast time, duration, damage, stats and range from the spell config. OnCastStop
 * chooses the duration and passes the status effects, the cleared dic and the player to the shared
 * single-target buff routine. No work happens at start, on each step or on cancel.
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
    public class FlickerFire : SpellBase
    {
        public FlickerFire() : base(ESpellNames.flickerfire.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.FLICKERFIRE_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FLICKERFIRE_BASE_CASTTIME;
            Duration = DravoLor.configSpell.FLICKERFIRE_BASE_DURATION;
            Damage = DravoLor.configSpell.FLICKERFIRE_BASE_DAMAGE;
            // Every base value is taken from the FLICKERFIRE entries of the spell config.
            Stats = DravoLor.configSpell.FLICKERFIRE_BASE_STATS;
            Range = DravoLor.configSpell.FLICKERFIRE_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always returns false and does nothing while the cast is held.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The target is byEntity itself, and only when it is a player; any other entity is
            // left untouched.
            if (byEntity is EntityPlayer eplayer)
            {
                // dic is reused on every cast of this instance, so it is emptied first; otherwise
                // entries from an earlier cast would ride along into this one.
                dic.Clear();
                // A positive remaining time, e.g. 3 seconds left at logout, replaces Duration; 0
                // or a negative value uses the configured Duration.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;
                
                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // The cancel always returns true; there is nothing to reverse, since the debuff is
            // only applied in OnCastStop.
            return true;
        }
    }
}
