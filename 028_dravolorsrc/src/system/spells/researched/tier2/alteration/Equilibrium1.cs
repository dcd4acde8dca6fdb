/*
 * Gives the caster a timed buff that carries no stat changes. The inherited dic is cleared and
 * passed empty to ApplyChangesTypeBuff, so any effect comes from the duration and StatusEffects
 * alone. OnCastStop also picks the target, plays the completion sound and charges mana. A restore,
 * signalled through durationleftafterlogoutIn, may target a companion and skips both the sound and
 * the mana charge.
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
    public class Equilibrium1 : SpellBase
    {
        /// <summary>
        /// The essence type is neutral, with matching casting particles. The remaining values are
        /// read from configSpell like the other alteration buffs.
        /// </summary>
        public Equilibrium1() : base(ESpellNames.equilibrium1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();

			ManaCost = DravoLor.configSpell.EQUILIBRIUM1_BASE_MANACOST;
			CastTime = DravoLor.configSpell.EQUILIBRIUM1_BASE_CASTTIME;
			Duration = DravoLor.configSpell.EQUILIBRIUM1_BASE_DURATION;
            Stats = DravoLor.configSpell.EQUILIBRIUM1_BASE_STATS;

            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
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
                // This flag decides who gets the buff, whether the sound plays, whether mana is
                // charged, and what ApplyChangesTypeBuff receives as its last argument.
                bool isrestoringexistingbuffFromLoggedOutWhileCasting = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent entityagentTarget = entityplayer;

                // Case if targeted enemy is a companion:

                EntityCompanionRM? targetedcompanionall;
                // The companion check runs only on a restore. A fresh cast keeps the caster as the
                // target, and a missing selection also falls back to the caster.
                if (isrestoringexistingbuffFromLoggedOutWhileCasting && (targetedcompanionall = entitySel?.Entity as EntityCompanionRM) != null)
                {
                    entityagentTarget = targetedcompanionall;
                }

                // The duration comes from the caster and durationleftafterlogoutIn, even when a
                // companion is the target.
                float effectiveduration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);

                // dic is cleared and nothing is added, so the buff changes no player stats, and
                // nothing from an earlier cast carries over.
                dic.Clear();

                // The last argument is true only on a fresh cast.
                ApplyChangesTypeBuff(effectiveduration, StatusEffects, dic, entityagentTarget, isspellscrollIn, applyAsInfiniteIn, !isrestoringexistingbuffFromLoggedOutWhileCasting);

                //Play sound after cast complete
                if (!isrestoringexistingbuffFromLoggedOutWhileCasting && entityplayer.World.Side.IsServer()) { entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f, 1f); }

                // No mana cost if spell is ment to be continued (Restored). Mana is already consumed at initial cast;
                if(!isrestoringexistingbuffFromLoggedOutWhileCasting)
				{
                    // Mana is taken after the buff is applied. A cast that stops before OnCastStop
                    // costs nothing.
                    ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
				}
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling needs no cleanup, because nothing is applied until OnCastStop.
            return true;
        }
    }
}
