/*
 * Defines a tier 2 light-essence alteration buff that lowers the hunger rate for a limited time.
 * All the work happens in OnCastStop. It computes the modified duration and strength, writes one
 * negative hungerrate entry into the shared dic field and hands that to ApplyChangesTypeBuff. It
 * then plays the completion sound on the server and starts the buff particles. A positive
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
    public class NourishingAura1 : SpellBase
    {
        public NourishingAura1() : base(ESpellNames.nourishingaura1.ToString())
        {
            this.Tier = 2;
            this.EssenceType = ESpellEssenceType.light.ToString();
            this.School = ESpellSchool.alteration.ToString();
            this.ManaCost = DravoLor.configSpell.NOURISHINGAURA1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.NOURISHINGAURA1_BASE_CASTTIME;
            this.Duration = DravoLor.configSpell.NOURISHINGAURA1_BASE_DURATION;
            this.Stats = DravoLor.configSpell.NOURISHINGAURA1_BASE_STATS;
            this.EffectsOtherClosePlayers = true;
            this.RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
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
                // Both values come from inherited helpers that apply the player's modifiers to
                // this spell Id. A positive durationleftafterlogoutIn below replaces only the
                // duration, while the strength is still recomputed.
                float modifiedDuration = GetModifiedDuration(playerOwner, Id);
                float modifiedstats = GetModifiedStats(playerOwner, Id);
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }
                // dic is inherited state reused by every cast, so it is cleared first. After
                // clearing, the ContainsKey check is always false and the entry is always added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.hungerrate.ToString()))
                {
                    // Negated so that the buff reduces the rate: a modified stat of 0.2 is stored
                    // as -0.2.
                    dic.Add(EPlayerStats.hungerrate.ToString(), -modifiedstats);
                }
                ApplyChangesTypeBuff(modifiedDuration, statusEffectsinstance, dic, playerOwner, isspellscrollIn);
                if (playerOwner.World.Side == EnumAppSide.Server)
                {
                    playerOwner.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerOwner.Pos.X, playerOwner.Pos.Y, playerOwner.Pos.Z, null, 1, 16, 1);//assetlocation, x, y, z, player, volume, range, pitch
                }
                RunParticlesForSpellTypeBuff(playerOwner, EParticleSpellEffects.neutralbuffeffect.ToString(), playerOwner.PlayerUID, Id.ToString());
                // Mana is charged only when no leftover duration was passed in, so a reapplied
                // buff costs nothing.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(playerOwner, Id, isspellscrollIn);
                }
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
