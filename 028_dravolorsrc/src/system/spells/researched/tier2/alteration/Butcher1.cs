/*
 * Gives the caster a timed buff that raises the animal loot drop rate and shortens animal
 * harvesting time by the same amount. OnCastStop does everything. It chooses the target, turns the
 * caster's modified stat into two opposite-signed entries in the inherited dic, and applies them
 * with ApplyChangesTypeBuff. It then plays the completion sound and charges mana. When
 * durationleftafterlogoutIn marks a restore, a selected companion can receive the buff, and the
 * sound and mana charge are skipped.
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
    public class Butcher1 : SpellBase
    {
        /// <summary>
        /// All tuning values are read from configSpell. Only the essence type and the casting
        /// particles differ from the other timed alteration buffs.
        /// </summary>
        public Butcher1() : base(ESpellNames.butcher1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
			ManaCost = DravoLor.configSpell.BUTCHER1_BASE_MANACOST;
			CastTime = DravoLor.configSpell.BUTCHER1_BASE_CASTTIME;
			Duration = DravoLor.configSpell.BUTCHER1_BASE_DURATION;
            Stats = DravoLor.configSpell.BUTCHER1_BASE_STATS;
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
                // This restore flag controls the companion target, the completion sound, the mana
                // charge and the last argument of ApplyChangesTypeBuff.
                bool isrestoringexistingbuffFromLoggedOutWhileCasting = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent entityagentTarget = entityplayer;

                // Case if targeted enemy is a companion:

                EntityCompanionRM? targetedcompanionall;
                // On a fresh cast the caster is always the target, even with a companion selected.
                // Only a restore redirects the buff, and only when the selection is an
                // EntityCompanionRM.
                if (isrestoringexistingbuffFromLoggedOutWhileCasting && (targetedcompanionall = entitySel?.Entity as EntityCompanionRM) != null)
                {
                    entityagentTarget = targetedcompanionall;
                }

                float effectiveduration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);
                // Unlike Agility1, this spell scales its strength per caster through
                // GetModifiedStats instead of using Stats as it stands.
                float effectivestat = GetModifiedStats(entityplayer, Id);

                // The map is cleared so that entries from a previous cast of this spell instance
                // cannot leak into this buff.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.animalLootDropRate.ToString()))
                {
                    dic.Add(EPlayerStats.animalLootDropRate.ToString(), effectivestat);
                }
                if (!dic.ContainsKey(EPlayerStats.animalHarvestingTime.ToString()))
                {
                    // The two signs are opposite: an effectivestat of 0.3 adds 0.3 to the loot
                    // drop rate and -0.3 to harvesting time.
                    dic.Add(EPlayerStats.animalHarvestingTime.ToString(), -effectivestat);
                }

                // The negated restore flag is passed last, so it is true only on a fresh cast.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagentTarget, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuffFromLoggedOutWhileCasting);

                //Play sound after cast complete
                if (!isrestoringexistingbuffFromLoggedOutWhileCasting && entityplayer.World.Side.IsServer()) { entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 1f); }

                // No mana cost if spell is ment to be continued (Restored). Mana is already consumed at initial cast;
                if(!isrestoringexistingbuffFromLoggedOutWhileCasting)
				{
                    // Mana is charged only after the buff is in place, so a cast that never
                    // completes is free.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
				}
            }
        }

        /// <summary>
        /// Cancelling needs no cleanup, since neither the buff nor the mana cost is applied before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
