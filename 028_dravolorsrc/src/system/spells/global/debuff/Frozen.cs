/*
 * Gives the player who completes the cast a timed debuff. The constructor loads the frozen cost,
 * cast time, duration, damage, stats and range from the spell config. OnCastStop works out the
 * duration and forwards the status effects, the emptied dic and the player to the shared
 * single-target buff routine. The remaining hooks hold no logic.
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
    public class Frozen : SpellBase
    {
        public Frozen() : base(ESpellNames.frozen.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.FROZEN_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FROZEN_BASE_CASTTIME;
            Duration = DravoLor.configSpell.FROZEN_BASE_DURATION;
            Damage = DravoLor.configSpell.FROZEN_BASE_DAMAGE;
            // These base numbers all come from the FROZEN entries of the spell config.
            Stats = DravoLor.configSpell.FROZEN_BASE_STATS;
            Range = DravoLor.configSpell.FROZEN_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Per-step work is absent; the hook always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only a player caster is handled, and the debuff is applied to that same player.
            if (byEntity is EntityPlayer eplayer)
            {
                // Clearing the shared dic field first keeps entries from a previous cast of this
                // instance out of this one.
                dic.Clear();
                // A leftover duration above 0, such as 10 seconds kept over a logout, wins; 0 or
                // less falls back to Duration.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;
                
                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Always returns true, with no cleanup, because nothing is applied before OnCastStop.
            return true;
        }
    }
}
