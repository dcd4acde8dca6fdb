/*
 * Gives the casting player a timed debuff once the cast completes. The constructor fills cost,
 * cast time, duration, damage, stats and range from the drift entries of the spell config.
 * OnCastStop works out the duration and forwards the status effects, the cleared dic and the
 * player to the shared single-target buff routine. Start, step and cancel hold no logic.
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
    public class Drift : SpellBase
    {
        public Drift() : base(ESpellNames.drift.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.DRIFT_BASE_MANACOST;
            CastTime = DravoLor.configSpell.DRIFT_BASE_CASTTIME;
            Duration = DravoLor.configSpell.DRIFT_BASE_DURATION;
            Damage = DravoLor.configSpell.DRIFT_BASE_DAMAGE;
            // Every base number comes from the DRIFT entries of the spell config.
            Stats = DravoLor.configSpell.DRIFT_BASE_STATS;
            Range = DravoLor.configSpell.DRIFT_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always returns false and performs nothing on each step.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Non-player casters are ignored; a player caster is also the target.
            if (byEntity is EntityPlayer eplayer)
            {
                // The dic field lives across casts, so it is cleared before each use to keep stale
                // entries from an earlier cast out of this one.
                dic.Clear();
                // For example, 5.5 seconds remaining after a logout is used as is, while 0 or a
                // negative value falls back to Duration.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;
                
                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Returns true every time; no state exists to roll back before OnCastStop runs.
            return true;
        }
    }
}
