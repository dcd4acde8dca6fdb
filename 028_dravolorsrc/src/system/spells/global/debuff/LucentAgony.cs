/*
 * Applies a timed debuff to the casting player when the cast finishes. The constructor takes the
 * lucentagony cost, cast time, duration, damage, stats and range from the spell config. OnCastStop
 * picks the duration and hands the status effects, the cleared dic and the player to the shared
 * single-target buff routine. Start, step and cancel do nothing beyond fixed return values.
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
    public class LucentAgony : SpellBase
    {
        public LucentAgony() : base(ESpellNames.lucentagony.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.LUCENTAGONY_BASE_MANACOST;
            CastTime = DravoLor.configSpell.LUCENTAGONY_BASE_CASTTIME;
            Duration = DravoLor.configSpell.LUCENTAGONY_BASE_DURATION;
            Damage = DravoLor.configSpell.LUCENTAGONY_BASE_DAMAGE;
            // All base values are read from the LUCENTAGONY entries of the spell config.
            Stats = DravoLor.configSpell.LUCENTAGONY_BASE_STATS;
            Range = DravoLor.configSpell.LUCENTAGONY_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // The step hook does no work and always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // A non-player caster gets nothing, and a player caster is the one who receives the
            // debuff.
            if (byEntity is EntityPlayer eplayer)
            {
                // dic persists across casts of this instance, so it is emptied before each use to
                // avoid reapplying stale entries.
                dic.Clear();
                // For example, 30 seconds left over from a logout is used directly, while 0 or a
                // negative value falls back to the configured Duration.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;
                
                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Cancelling always succeeds; nothing exists to roll back before OnCastStop applies
            // the effect.
            return true;
        }
    }
}
