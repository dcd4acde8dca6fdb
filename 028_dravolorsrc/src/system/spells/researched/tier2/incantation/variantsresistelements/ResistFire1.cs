/*
 * Grants a timed fire resistance buff, with cost, cast time, duration and stats taken from the
 * spell config. Starting a cast and each cast step do no work. OnCastStop does all of it: it picks
 * the target, gets the duration, applies the buff through the shared dic field and, on a fresh
 * cast only, plays the completion sound and spends mana.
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
    public class ResistFire1 : SpellBase
    {
        /// <summary>
        /// The config values are read once here, so this instance keeps the numbers that were set
        /// when it was built. The light essence and the particle name both go with fire.
        /// </summary>
        public ResistFire1() : base(ESpellNames.resistfire1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.incantation.ToString();
            this.Element = EnumMagicElement.fire.ToString();
            this.ManaCost = DravoLor.configSpell.RESISTFIRE1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RESISTFIRE1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RESISTFIRE1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RESISTFIRE1_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbufffire.ToString();
            // School holds the string incantation, so this resolves to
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
            // A caster that is not a player gets nothing: no buff, no sound and no mana cost.
            if (byEntity is EntityPlayer player)
            {
                // Restoration after login: reapplies the buff without playing sounds or consuming mana
                bool isRestore = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent targetEntity = player;
                // Only a restore can change the target. A fresh cast always buffs the caster, even
                // when a companion is selected.
                if (isRestore && entitySel?.Entity is EntityCompanionRM comp) targetEntity = comp;
                // The duration comes from the player and the saved remaining time, even when the
                // companion is the target.
                float effectiveDuration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                // The dictionary belongs to the instance, so it is emptied first and entries from
                // an earlier cast are not passed on.
                this.dic.Clear();
                ApplyChangesTypeBuff(effectiveDuration, this.StatusEffects, this.dic, targetEntity, isspellscrollIn, applyAsInfiniteIn, !isRestore);

                if (!isRestore)
                {
                    // Only the server plays the sound, with an audible range of 16.
                    if (player.World.Side.IsServer()) player.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                if (!isRestore)
                {
                    // Unlike the sound, this call is not limited to the server, and it runs after
                    // the buff is already applied.
                    ConsumeManaForSpell(player, this.Id, isspellscrollIn);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason and does nothing else.
            return true;
        }
    }
}
