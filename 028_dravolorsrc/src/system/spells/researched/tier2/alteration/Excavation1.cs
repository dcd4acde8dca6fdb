/*
 * Gives the caster a timed buff that raises a single stat, miningSpeedMul, by the caster's
 * modified stat value. OnCastStop does all the work. It picks the target, builds a one-entry map
 * in the inherited dic, and applies it with ApplyChangesTypeBuff. It then plays the completion
 * sound and charges mana. When durationleftafterlogoutIn marks a restore, a selected companion can
 * receive the buff, and the sound and mana charge are skipped.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System.Reflection.Metadata;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Excavation1 : SpellBase
    {
        /// <summary>
        /// All tuning values come from configSpell. The sound path is built from the lowercased
        /// school name, the same as the other alteration spells.
        /// </summary>
        public Excavation1() : base(ESpellNames.excavation1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
			ManaCost = DravoLor.configSpell.EXCAVATION1_BASE_MANACOST;
			CastTime = DravoLor.configSpell.EXCAVATION1_BASE_CASTTIME;
			Duration = DravoLor.configSpell.EXCAVATION1_BASE_DURATION;
            Stats = DravoLor.configSpell.EXCAVATION1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:" + "sounds/" + "effects/" + "castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                // This restore flag decides the target, the sound, the mana charge and the last
                // argument of ApplyChangesTypeBuff.
                bool isrestoringexistingbuffFromLoggedOutWhileCasting = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent entityagentTarget = entityplayer;

                // Case if targeted enemy is a companion:

                EntityCompanionRM? targetedcompanionall;
                // Redirecting the buff to a companion happens only on a restore. A fresh cast
                // buffs the caster whatever is selected.
                if (isrestoringexistingbuffFromLoggedOutWhileCasting && (targetedcompanionall = entitySel?.Entity as EntityCompanionRM) != null)
                {
                    entityagentTarget = targetedcompanionall;
                }

                float effectiveduration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);
                // The strength is scaled per caster through GetModifiedStats, not taken straight
                // from Stats.
                float effectivestat = GetModifiedStats(entityplayer, Id);

                // The reused dic is emptied so that only the mining entry reaches
                // ApplyChangesTypeBuff.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.miningSpeedMul.ToString()))
                {
                    // The value is added as positive: an effectivestat of 0.25 adds 0.25 to
                    // miningSpeedMul.
                    dic.Add(EPlayerStats.miningSpeedMul.ToString(), effectivestat);
                }

                // The negated flag makes the last argument true only for a fresh cast.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagentTarget, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuffFromLoggedOutWhileCasting);

                //Play sound after cast complete
                if (!isrestoringexistingbuffFromLoggedOutWhileCasting && entityplayer.World.Side.IsServer()) { entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 1f); }

				// No mana cost if spell is ment to be continued (Restored). Mana is already consumed at initial cast;
				if(!isrestoringexistingbuffFromLoggedOutWhileCasting)
				{
                    // Mana is charged only once the buff has been applied, so an unfinished cast
                    // is free.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
				}
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // There is nothing to undo on cancel, since this class applies no buff or mana cost
            // before OnCastStop.
            return true;
        }
    }
}
