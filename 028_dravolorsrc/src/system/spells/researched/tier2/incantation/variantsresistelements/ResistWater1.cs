/*
 * Grants a timed water resistance buff, with its cost, cast time, duration and stats taken from
 * the spell config. The start and step callbacks are empty. OnCastStop does all the work: it picks
 * the target, derives the duration, applies the buff through the shared dic field and, on a fresh
 * cast, plays the completion sound and charges mana.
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
    public class ResistWater1 : SpellBase
    {
        /// <summary>
        /// The config values are read once at construction. This is the only neutral-essence spell
        /// of the six, matching its castingneutralbuffwater particle effect.
        /// </summary>
        public ResistWater1() : base(ESpellNames.resistwater1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.neutral.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.water.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTWATER1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTWATER1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTWATER1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTWATER1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingneutralbuffwater.ToString();
            // School is incantation, so the path is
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
            // Anything other than a player is ignored, with no buff, sound or mana change.
            if (byEntity is EntityPlayer player)
            {
                // Restoration after login: reapplies the buff without playing sounds or consuming mana
                bool isRestore = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = player;
                // A companion becomes the target only during a restore. Normal casts always buff
                // the caster.
                if (isRestore && entitySel?.Entity is EntityCompanionRM comp) targetEntity = comp;
                // The duration is computed from the player, even when a restore targets the
                // companion.
                float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // The dictionary is reused by every cast of this instance, so it is cleared before
                // each apply.
                this.dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestore);

                if (!isRestore)
                {
                    // The server plays the sound alone, with an audible range of 16.
                    if (player.World.Side.IsServer()) player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (!isRestore)
                {
                    // The mana charge comes after the buff and, unlike the sound, is not limited
                    // to the server.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for any cancel reason.
            return true;
        }
    }
}
