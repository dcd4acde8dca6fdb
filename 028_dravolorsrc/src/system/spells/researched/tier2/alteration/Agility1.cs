/*
 * Gives the caster a timed buff that lowers two armor-related player stats by the configured Stats
 * value. All the work happens in OnCastStop. It picks the target, fills the inherited dic with
 * stat changes, and passes that map and the duration to ApplyChangesTypeBuff. It then plays the
 * completion sound and charges mana. The same path also handles a restore, which
 * durationleftafterlogoutIn signals: the target may then be a companion, and the sound and mana
 * charge are skipped.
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
    public class Agility1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, duration and strength all come from configSpell, so balance changes
        /// belong in the config. With School lowercased, the sound path becomes
        /// dravolor:sounds/effects/castcomplete-alteration.ogg.
        /// </summary>
        public Agility1() : base(ESpellNames.agility1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
			ManaCost = DravoLor.configSpell.AGILITY1_BASE_MANACOST;
			CastTime = DravoLor.configSpell.AGILITY1_BASE_CASTTIME;
			Duration = DravoLor.configSpell.AGILITY1_BASE_DURATION;
            Stats = DravoLor.configSpell.AGILITY1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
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
                // This one flag, taken from durationleftafterlogoutIn, decides the target, whether
                // the sound plays, whether mana is charged, and the last argument to
                // ApplyChangesTypeBuff.
                bool isrestoringexistingbuffFromLoggedOutWhileCasting = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent entityagentTarget = entityplayer;

                // Case if targeted enemy is a companion:

                EntityCompanionRM? targetedcompanionall;
                // Only a restore can move the buff onto a companion, so a fresh cast always buffs
                // the caster. If nothing is selected, the null-conditional leaves the caster as
                // the target.
                if (isrestoringexistingbuffFromLoggedOutWhileCasting && (targetedcompanionall = entitySel?.Entity as EntityCompanionRM) != null)
                {
                    entityagentTarget = targetedcompanionall;
                }

                float effectiveduration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);

                // dic is an inherited field reused on every cast, so it is emptied first to keep
                // stats from an earlier cast out of this buff.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.armorDurabilityLoss.ToString()))
                {
                    // Both entries take the raw config Stats, negated, with no modifier applied: a
                    // Stats of 0.2 gives -0.2 to each.
                    dic.Add(EPlayerStats.armorDurabilityLoss.ToString(), -Stats);
                }
                if (!dic.ContainsKey(EPlayerStats.armorWalkSpeedAffectedness.ToString()))
                {
                    dic.Add(EPlayerStats.armorWalkSpeedAffectedness.ToString(), -Stats);
                }

                // The last argument is true only for a fresh cast, which lets the base treat a
                // restore differently.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagentTarget, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuffFromLoggedOutWhileCasting);

                //Play sound after cast complete
                if (!isrestoringexistingbuffFromLoggedOutWhileCasting && entityplayer.World.Side.IsServer()) { entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 1f); }

                // No mana cost if spell is ment to be continued (Restored). Mana is already consumed at initial cast;
                if(!isrestoringexistingbuffFromLoggedOutWhileCasting)
				{
                    // Mana is taken here, after the buff is applied, so a cast that never reaches
                    // OnCastStop costs nothing.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
				}
            }
        }

        /// <summary>
        /// There is nothing to undo on cancel, because no buff or mana change happens before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
