/*
 * Applies a timed debuff to the player who finishes the cast. The constructor reads the fatigue
 * cost, cast time, duration, damage, stats and range from the spell config. OnCastStop resolves
 * the duration and hands the status effects, the emptied dic and the player to the shared
 * single-target buff routine. The start, step and cancel hooks are empty apart from fixed return
 * values.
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
    public class Fatigue : SpellBase
    {
        public Fatigue() : base(ESpellNames.fatigue.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.FATIGUE_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FATIGUE_BASE_CASTTIME;
            Duration = DravoLor.configSpell.FATIGUE_BASE_DURATION;
            Damage = DravoLor.configSpell.FATIGUE_BASE_DAMAGE;
            // All base numbers are loaded from the FATIGUE entries of the spell config.
            Stats = DravoLor.configSpell.FATIGUE_BASE_STATS;
            Range = DravoLor.configSpell.FATIGUE_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // This hook never does work while the cast is held and always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The effect is applied only when the caster is a player, and it is applied to that
            // caster.
            if (byEntity is EntityPlayer eplayer)
            {
                // Emptying dic before the call keeps values from a previous cast on this instance
                // from being reapplied.
                dic.Clear();
                // A carried-over duration greater than 0, say 15 seconds, overrides Duration;
                // anything at or below 0 uses the configured Duration.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;

                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Always accepts the cancel; nothing has been applied yet that would need undoing.
            return true;
        }
    }
}
