/*
 * Defines a tier-three light-essence alteration buff that lowers the hunger rate of its target for
 * a timed duration. OnCastStop does all the work: it picks the target, works out duration and
 * modified strength, fills the shared dic with a single negative hungerrate entry and hands it to
 * ApplyChangesTypeBuff. The same method also restores a buff persisted over logout; in that case
 * no sound is played and no mana is charged. OnCastStep draws nothing and returns false.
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
    public class NourishingAura2 : SpellBase
    {
        public NourishingAura2() : base(ESpellNames.nourishingaura2.ToString())
        {
            this.Tier = 3;

            this.EssenceType = ESpellEssenceType.light.ToString();

            this.School = ESpellSchool.alteration.ToString();

            // Mana cost, cast time, duration and stat strength are read from config once, at
            // construction.
            this.ManaCost = DravoLor.configSpell.NOURISHINGAURA2_BASE_MANACOST;

            this.CastTime = DravoLor.configSpell.NOURISHINGAURA2_BASE_CASTTIME;

            this.Duration = DravoLor.configSpell.NOURISHINGAURA2_BASE_DURATION;

            this.Stats = DravoLor.configSpell.NOURISHINGAURA2_BASE_STATS;

            this.BuffType = EnumBuffType.buff;

            this.BuffDurationType = EnumBuffDurationType.timed;

            this.EffectsOtherClosePlayers = true;

            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();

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

                // durationleftafterlogoutIn tells a fresh cast apart from restoring a saved buff.
                // That flag decides the target, the sound and the mana charge below.
                bool isPersistedBuffLoad = this.IsRestoringExistingBuff(durationleftafterlogoutIn);

                // The caster is the default target; only during a restore can a selected companion
                // take its place.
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

                // Duration and strength are computed from the caster even when a companion
                // receives the buff.
                float duration = this.GetEffectiveDuration(player, durationleftafterlogoutIn);
                float value = this.GetModifiedStats(player, this.Id);

                // Clear dic before using it for this spell
                this.dic.Clear();

                // ---------------------------------------------------------------------
                string ID_string = EPlayerStats.hungerrate.ToString();

                if (!this.dic.ContainsKey(ID_string))
                {
                    // The value is stored negated, so a modified value of 0.2 becomes a -0.2
                    // hungerrate entry, lowering the target's hunger rate.
                    this.dic.Add(ID_string, -value);
                }
                // ---------------------------------------------------------------------

                this.ApplyChangesTypeBuff(duration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isPersistedBuffLoad);

                // The sound plays only on the server and only for a fresh cast, at the caster's
                // position.
                if (!isPersistedBuffLoad && player.World.Side.IsServer())
                {
                    player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, (IPlayer)null, 1f, 16f, 1f);
                }

                if (!isPersistedBuffLoad)
                {
                    // Restoring costs no mana; only a fresh cast is charged, after the buff has
                    // been applied.
                    this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Cancelling is always accepted; nothing is applied or charged before OnCastStop.
            return true;
        }
    }
}
