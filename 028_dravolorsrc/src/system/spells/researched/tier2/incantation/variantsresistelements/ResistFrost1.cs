/*
 * Grants a timed frost resistance buff, with cost, cast time, duration and stats all read from the
 * spell config. The start and step callbacks are empty, so OnCastStop does everything: it chooses
 * a target, derives the duration, applies the buff through the shared dic field and, unless
 * restoring, plays a sound and charges mana.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;


namespace dravolor.src.system.spells.researched.tier2.incantation.variantsresistelements
{
    public class ResistFrost1 : SpellBase
    {
        /// <summary>
        /// The config fields are read once at construction, so this instance keeps the values from
        /// that moment. The dark essence matches the castingdarkbufffrost particle effect.
        /// </summary>
        public ResistFrost1() : base(ESpellNames.resistfrost1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.frost.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTFROST1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTFROST1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTFROST1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTFROST1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbufffrost.ToString();
            // With School equal to incantation, the asset becomes
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{this.School.ToLower()}.ogg");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Callers that are not players fall through silently, with nothing applied and no mana
            // spent.
            if (byEntity is EntityPlayer player)
            {
                // Restoration after login: reapplies the buff without playing sounds or consuming mana
                bool isRestore = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = player;
                // A companion is chosen only on a restore. A normal cast targets the caster
                // whatever entity is selected.
                if (isRestore && entitySel?.Entity is EntityCompanionRM comp) targetEntity = comp;
                // The duration is always worked out from the player, even when the buff goes to
                // the companion.
                float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // The dictionary is shared by every cast of this instance, so it is cleared before
                // it is passed in.
                this.dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestore);

                if (!isRestore)
                {
                    // The sound plays on the server side only, heard within a range of 16.
                    if (player.World.Side.IsServer()) player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (!isRestore)
                {
                    // The mana charge is not gated by side and follows the buff application.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Every cancel is accepted, whatever the reason.
            return true;
        }
    }
}
