/*
 * Applies a timed, dark-essence buff that raises melee weapon damage by the caster's modified
 * stats value when a cast finishes. The constructor loads cost, timing, duration and strength from
 * this spell's configuration entries. OnCastStop picks the target, computes the duration and
 * stats, fills the shared dic with a single entry and passes it to ApplyChangesTypeBuff. Sound and
 * the mana charge happen only for a fresh cast, not on a restore.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class Strengthen2 : SpellBase
    {
        public Strengthen2() : base(ESpellNames.strengthen2.ToString())
        {
            this.Tier = 3;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.STRENGTHEN2_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.STRENGTHEN2_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.STRENGTHEN2_BASE_DURATION;
            this.Stats = DravoLor.configSpell.STRENGTHEN2_BASE_STATS;
            this.BuffType = EnumBuffType.buff;
            this.BuffDurationType = EnumBuffDurationType.timed;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // With the alteration school the path becomes
            // "dravolor:sounds/effects/castcomplete-alteration.ogg".
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false; //false = Finish spell
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // If the caster is not a player, no buff is applied and no mana is spent.
            if (byEntity is EntityPlayer)
            {
                var byPlayer = (EntityPlayer)byEntity;

                // This flag selects a companion target, suppresses the sound and skips the mana
                // charge; its negation is also passed to ApplyChangesTypeBuff.
                bool isRestoring = IsRestoringExistingBuff(durationleftafterlogoutIn);

                EntityAgent targetEntityOrPlayer = byPlayer;

                //Check for Companion Glyphs
                if (isRestoring && entitySel?.Entity is EntityCompanionRM companionEntity)
                {
                    targetEntityOrPlayer = companionEntity;
                }

                float durationModified = GetEffectiveDuration(byPlayer, durationleftafterlogoutIn);

                // The buff strength comes from GetModifiedStats for this caster and spell Id, not
                // directly from the configured Stats.
                float stats = GetModifiedStats(byPlayer, Id);

                // dic is shared across casts, so it must be emptied first; otherwise the previous
                // cast's entries would be applied again.
                dic.Clear();

                if (!dic.ContainsKey(EPlayerStats.meleeWeaponsDamage.ToString()))
                {
                    // The key is the enum's name. For example, if GetModifiedStats returns 0.2,
                    // dic holds meleeWeaponsDamage mapped to 0.2 for this buff.
                    dic.Add(EPlayerStats.meleeWeaponsDamage.ToString(), stats);
                }

                ApplyChangesTypeBuff(durationModified, StatusEffects, dic, targetEntityOrPlayer, isspellscrollIn, applyAsInfiniteIn, !isRestoring);

                // The sound plays only on the server side and is skipped on a restore.
                if (!isRestoring && byPlayer.World.Side.IsServer())
                {
                    byPlayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byPlayer.Pos.X, byPlayer.Pos.Y, byPlayer.Pos.Z, null, 1.00f, 16.00f, 1.00f);
                }

                if (!isRestoring)
                {
                    // Mana is charged after the buff is applied, and only for a fresh cast, so a
                    // restored buff is free.
                    ConsumeManaForSpell(byPlayer, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true; //true = cancel spell
        }
    }
}
