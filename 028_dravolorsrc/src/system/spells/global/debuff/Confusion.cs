/*
 * Applies a timed debuff to the player who completes the cast. The constructor loads the confusion
 * cost, timing, duration, damage, stats and range from the spell config. OnCastStop resolves the
 * duration and hands the status effects, the cleared dic and the player to the shared
 * single-target buff routine. The start, step and cancel hooks do nothing beyond fixed return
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
using Vintagestory.GameContent;
#endregion

namespace dravolor.src.system.spells.@global.debuff
{
    public class Confusion : SpellBase
    {
        public Confusion() : base(ESpellNames.confusion.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.CONFUSION_BASE_MANACOST;
            CastTime = DravoLor.configSpell.CONFUSION_BASE_CASTTIME;
            Duration = DravoLor.configSpell.CONFUSION_BASE_DURATION;
            Damage = DravoLor.configSpell.CONFUSION_BASE_DAMAGE;
            // All base numbers are taken from the CONFUSION entries of the spell config.
            Stats = DravoLor.configSpell.CONFUSION_BASE_STATS;
            Range = DravoLor.configSpell.CONFUSION_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // The step hook never does work and always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only a player caster is affected, and the effect targets that same caster.
            if (byEntity is EntityPlayer eplayer)
            {
                // Clearing dic first stops values left by a previous cast on this instance from
                // being applied again.
                dic.Clear();
                // A leftover duration above 0, e.g. 8 seconds kept through a logout, takes
                // priority; 0 or less uses Duration from the config.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;
                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Returns true unconditionally, with no cleanup needed since nothing is applied before
            // OnCastStop.
            return true;
        }
    }
}
