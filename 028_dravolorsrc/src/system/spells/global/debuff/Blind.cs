/*
 * Puts a timed debuff on the casting player when a cast completes. The constructor copies the
 * blind cost, cast time, duration, damage, stats and range from the spell config. OnCastStop then
 * chooses a duration and passes the status effects, the emptied dic and the player to the shared
 * single-target buff routine. Nothing happens at cast start, on each step or on cancel.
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
    public class Blind : SpellBase
    {
        public Blind() : base(ESpellNames.blind.ToString())
        {
            Tier = (int)EnumTierNames.none;
            School = ESpellSchool.none.ToString();
            
            ManaCost = DravoLor.configSpell.BLIND_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BLIND_BASE_CASTTIME;
            Duration = DravoLor.configSpell.BLIND_BASE_DURATION;
            Damage = DravoLor.configSpell.BLIND_BASE_DAMAGE;
            // Every base number comes from the BLIND entries of the spell config rather than being
            // fixed here.
            Stats = DravoLor.configSpell.BLIND_BASE_STATS;
            Range = DravoLor.configSpell.BLIND_BASE_RANGE;

            BuffType = EnumBuffType.debuff;
            BuffDurationType = EnumBuffDurationType.timed;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-buff.ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always returns false and does no per-step work.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // The debuff lands on byEntity, the player who cast it; a non-player caster gets
            // nothing.
            if (byEntity is EntityPlayer eplayer)
            {
                // dic is a field reused by every cast of this instance, so it is emptied first to
                // keep an earlier cast's entries out of this one.
                dic.Clear();
                // A positive remaining time, such as 12.5 seconds carried over a logout, replaces
                // Duration; 0 or a negative value falls back to the configured Duration.
                var durationcalc = durationleftafterlogoutIn>0f? durationleftafterlogoutIn : Duration;

                ApplyChangesTypeBuffSingleTarget(durationcalc, StatusEffects,dic,eplayer, isspellscrollIn, false);
            }

        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            // Always allows the cancel; there is nothing to undo because effects are applied only
            // in OnCastStop.
            return true;
        }
    }
}
