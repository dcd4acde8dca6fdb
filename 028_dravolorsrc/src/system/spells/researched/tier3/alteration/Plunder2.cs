/*
 * Defines a tier-three neutral alteration buff that raises forage, wild crop and vessel contents
 * drop rates for a timed duration. OnCastStop chooses the target, computes duration and the
 * caster's modified strength, and fills the shared dic with one entry per drop-rate stat. It then
 * passes everything to ApplyChangesTypeBuff. A restore of a buff persisted over logout reuses this
 * path but skips the sound and the mana charge. OnCastStep draws nothing and returns false.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Plunder2 : SpellBase
    {
        public Plunder2() : base(ESpellNames.plunder2.ToString())
        {
            this.Tier = 3;

            this.EssenceType = ESpellEssenceType.neutral.ToString();

            this.School = ESpellSchool.alteration.ToString();

            // Mana cost, cast time, duration and stat strength come from config once, at
            // construction.
            this.ManaCost = DravoLor.configSpell.PLUNDER2_BASE_MANACOST;

            this.CastTime = DravoLor.configSpell.PLUNDER2_BASE_CASTTIME;

            this.Duration = DravoLor.configSpell.PLUNDER2_BASE_DURATION;

            this.Stats = DravoLor.configSpell.PLUNDER2_BASE_STATS;

            this.BuffType = EnumBuffType.buff;

            this.BuffDurationType = EnumBuffDurationType.timed;

            this.EffectsOtherClosePlayers = true;

            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor", "sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");

            return;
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
                EntityPlayer player = (EntityPlayer)byEntity;

                // Distinguishes a fresh cast from restoring a saved buff through the leftover
                // duration; the target choice, sound and mana charge all depend on it.
                bool isPersistedBuffLoad = this.IsRestoringExistingBuff(durationleftafterlogoutIn);

                // The caster is the target unless a restore runs with a companion selected.
                EntityAgent targetEntity = (EntityAgent)player;

                if (isPersistedBuffLoad)
                {
                    // Logout persistence / reload restore usually has no sensible entitySel target.
                    EntityCompanionRM? selectedCompanion = entitySel?.Entity as EntityCompanionRM;

                    if (selectedCompanion != null)
                    {
                        targetEntity = (EntityAgent)selectedCompanion;
                    }
                }

                float duration = this.GetEffectiveDuration(player, durationleftafterlogoutIn);
                // value is the caster's modified stat, and all three drop-rate entries share it
                // unchanged.
                float value = this.GetModifiedStats(player, this.Id);

                // Clear dic before using it for this spell
                this.dic.Clear();

                // ---------------------------------------------------------------------
                string ID_string4 = EPlayerStats.forageDropRate.ToString();

                if (!this.dic.ContainsKey(ID_string4))
                {
                    // Entries are positive here, unlike the hunger buff. With value 0.25,
                    // forageDropRate, wildCropDropRate and vesselContentsDropRate each get a 0.25
                    // entry.
                    this.dic.Add(ID_string4, value);
                }

                string ID_string5 = EPlayerStats.wildCropDropRate.ToString();

                if (!this.dic.ContainsKey(ID_string5))
                {
                    this.dic.Add(ID_string5, value);
                }

                string ID_string6 = EPlayerStats.vesselContentsDropRate.ToString();

                if (!this.dic.ContainsKey(ID_string6))
                {
                    this.dic.Add(ID_string6, value);
                }
                // ---------------------------------------------------------------------

                this.ApplyChangesTypeBuff(duration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isPersistedBuffLoad);

                // The cast sound plays on the server for fresh casts only.
                if (!isPersistedBuffLoad && player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, (IPlayer)null, 1f, 16f, 1f);
                }

                if (!isPersistedBuffLoad)
                {
                    // Only fresh casts cost mana; restores apply the buff for free.
                    this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always accepted, and nothing has been applied or charged at that
            // point.
            return true;
        }
    }
}
