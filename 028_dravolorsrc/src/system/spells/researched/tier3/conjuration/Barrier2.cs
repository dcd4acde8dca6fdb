/*
 * Applies a timed light-essence barrier buff to the caster through ApplyChangesTypeBuff, then
 * plays the success sound and runs buff particles. A positive barrier value that existed before
 * the cast is written back after the buff is applied. When the cast restores a buff after logout,
 * the leftover duration replaces the modified duration and no mana is charged.
 */
using dravolor.src.common.entitybehavior;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier3.conjuration
{
    public class Barrier2 : SpellBase
    {
        public Barrier2() : base(enums.spells.ESpellNames.barrier2.ToString())
        {
            Tier = 3;
            EssenceType = enums.spells.ESpellEssenceType.light.ToString();
            School = enums.spells.ESpellSchool.conjuration.ToString();
            ManaCost = DravoLor.configSpell.BARRIER2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.BARRIER2_BASE_CASTTIME;
            Duration = DravoLor.configSpell.BARRIER2_BASE_DURATION;
            Stats = DravoLor.configSpell.BARRIER2_BASE_STATS;
            EffectsOtherClosePlayers = true;

            //NOT RECCOMENDING CHANGING ANYTHING BELOW
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //cast start
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        // Called frequently to check cast.
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        // Called when cast is completed.
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer caster)
            {
                StatusEffectsRM statuseffectsystem = new StatusEffectsRM();
                // The buff duration starts from the caster-modified value for this spell.
                float durationexisting = GetModifiedDuration(caster, Id);
                float statsexisting = GetModifiedStats(caster, Id);
                // The current barrier amount is read before the buff is applied so that it can be
                // restored afterwards.
                float currentbarriervalue = caster.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm");

                // A positive leftover duration from logout takes priority; for example, 42 seconds
                // left applies 42 instead of the full modified duration.
                if (durationleftafterlogoutIn > 0)
                {
                    durationexisting = durationleftafterlogoutIn;
                }

                // The inherited dictionary is emptied so that ApplyChangesTypeBuff starts from no
                // entries for this cast.
                dic.Clear();

                ApplyChangesTypeBuff(durationexisting, statuseffectsystem, dic, caster, isspellscrollIn);

                // Only a positive earlier value is written back. A caster with no barrier keeps
                // whatever value the buff application set.
                if (currentbarriervalue > 0)
                {
                    caster.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", currentbarriervalue);
                }

                //play sound for caster

                if (caster.World.Side.IsServer())
                {
                    caster.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, caster.Pos.X, caster.Pos.Y, caster.Pos.Z, null, 1f, 16, 1);
                }

                RunParticlesForSpellTypeBuff(caster, EParticleSpellEffects.lightbuffeffect.ToString(), caster.PlayerUID, Id.ToString());

                // Restored casts (leftover duration above 0) skip the mana charge because they
                // were already paid for.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(caster, Id, isspellscrollIn);
                }
            }
        }

        // Called when casting is cancelled.
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
