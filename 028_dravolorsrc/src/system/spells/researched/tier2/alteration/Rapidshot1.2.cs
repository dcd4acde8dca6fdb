/*
 * Defines a tier 2 light-essence alteration buff that raises four ranged-combat player stats by
 * one modified value for a limited time: bow drawing strength, ranged damage, ranged speed and
 * ranged accuracy. OnCastStop does all the work. It resolves duration and strength through the
 * inherited modifier helpers, fills the shared dic field and applies it with ApplyChangesTypeBuff.
 * It then plays the completion sound on the server and runs the light buff particles. A positive
 * durationleftafterlogoutIn reapplies the buff for that remaining time without charging mana.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Rapidshot1 : SpellBase
    {
        public Rapidshot1() : base(ESpellNames.rapidshot1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.RAPIDSHOT1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.RAPIDSHOT1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.RAPIDSHOT1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.RAPIDSHOT1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        /// <summary>
        /// Returns false without doing anything, so there is no effect while the cast is being
        /// held.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerOwner = (EntityPlayer)byEntity;
                StatusEffects statusEffectsinstance = new StatusEffects();
                float modifiedDuration = GetModifiedDuration(playerOwner, Id);
                float modifiedstats = GetModifiedStats(playerOwner, Id);
                // A positive leftover duration wins over the computed one, while the stat strength
                // is still recomputed from the current modifiers.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }
                // dic is shared inherited state, so it is emptied before reuse. After clearing,
                // each ContainsKey check is false and all four entries are added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.bowDrawingStrength.ToString()))
                {
                    // The value is stored as is: a modified stat of 0.15 raises each of the four
                    // stats by 0.15.
                    dic.Add(EPlayerStats.bowDrawingStrength.ToString(), modifiedstats);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsDamage.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsDamage.ToString(), modifiedstats);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsSpeed.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsSpeed.ToString(), modifiedstats);
                }
                if (!dic.ContainsKey(EPlayerStats.rangedWeaponsAcc.ToString()))
                {
                    dic.Add(EPlayerStats.rangedWeaponsAcc.ToString(), modifiedstats);
                }
                ApplyChangesTypeBuff(modifiedDuration, statusEffectsinstance, dic, playerOwner, isspellscrollIn);
                if (playerOwner.World.Side == EnumAppSide.Server)
                {
                    playerOwner.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerOwner.Pos.X, playerOwner.Pos.Y, playerOwner.Pos.Z, null, 1, 16, 1);//assetlocation, x, y, z, player, volume, range, pitch
                }
                // Uses the light buff particles, matching the light casting particles set in the
                // constructor.
                RunParticlesForSpellTypeBuff(playerOwner, EParticleSpellEffects.lightbuffeffect.ToString(), playerOwner.PlayerUID, Id.ToString());
                if (durationleftafterlogoutIn <= 0)
                {
                    // Skipped when durationleftafterlogoutIn is positive, so restoring a buff
                    // costs no mana.
                    ConsumeManaForSpell(playerOwner, Id, isspellscrollIn);
                }
            }
        }
        /// <summary>
        /// Returns true for every cancel reason, since nothing is applied or spent before
        /// OnCastStop.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
