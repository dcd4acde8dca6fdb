/*
 * Defines a tier 2 dark alteration buff that raises the caster's meleeWeaponsDamage stat for a
 * while. The constructor reads base values from the config. OnCastStop works out the duration and
 * stat amount, writes the one stat into the shared dic field and hands it to ApplyChangesTypeBuff.
 * It then plays the server-side sound, runs the dark buff particles and takes mana. Cast start and
 * step do nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Strengthen1 : SpellBase
    {
        /// <summary>
        /// Every balance value is read from the config, and the sound path uses the lowercased
        /// school name.
        /// </summary>
        public Strengthen1() : base(ESpellNames.strengthen1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.STRENGTHEN1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.STRENGTHEN1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.STRENGTHEN1_BASE_DURATION;
            Stats = DravoLor.configSpell.STRENGTHEN1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Returns false on every step; no per-step work is done.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = byEntity as EntityPlayer;
                StatusEffects statusEffects = new StatusEffects();
                float modifiedDuration = GetModifiedDuration(player, Id);
                float modifiedStats = GetModifiedStats(player, Id);

                // A positive leftover duration overrides the computed one and also skips the mana
                // cost further down.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }

                // The shared dic is emptied first so only this spell's stat reaches
                // ApplyChangesTypeBuff; after the clear, the key check always passes.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.meleeWeaponsDamage.ToString()))
                {
                    // Unlike SilentSteps1, the value is added as is, so modified stats of 0.3 give
                    // +0.3 meleeWeaponsDamage.
                    dic.Add(EPlayerStats.meleeWeaponsDamage.ToString(), modifiedStats);
                }

                ApplyChangesTypeBuff(modifiedDuration, statusEffects, dic, player, isspellscrollIn);

                // The sound is played only on the server.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.darkbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Mana is charged last, and only for a fresh cast.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
