/*
 * Defines a tier 2 neutral alteration buff that changes two caster stats at once:
 * mechanicalsDamage and temporalGearTLRepairCost. OnCastStop fills the shared dic field with both
 * entries and passes them, with the duration, to ApplyChangesTypeBuff. It then plays the
 * server-side sound, runs the neutral buff particles and takes mana unless a leftover duration is
 * being reapplied. Cast start and step do nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Tinkerer1 : SpellBase
    {
        /// <summary>
        /// Base values come from the config. Tier is fixed at 2 here, and OnCastStop also uses it
        /// to work out the repair cost change.
        /// </summary>
        public Tinkerer1() : base(ESpellNames.tinkerer1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.TINKERER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TINKERER1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.TINKERER1_BASE_DURATION;
            Stats = DravoLor.configSpell.TINKERER1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Returns false on every step; no preview is drawn.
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

                // A positive leftover duration replaces the computed one and also skips the mana
                // cost below.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }

                // Clearing the shared dic keeps entries from other spells out; after the clear,
                // both key checks always pass, so both stats are added.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.mechanicalsDamage.ToString()))
                {
                    // The mechanicalsDamage change uses the modified stats as is, so 0.3 gives
                    // +0.3.
                    dic.Add(EPlayerStats.mechanicalsDamage.ToString(), modifiedStats);
                }
                if (!dic.ContainsKey(EPlayerStats.temporalGearTLRepairCost.ToString()))
                {
                    // The repair cost change comes from the tier, not from the stats: with Tier 2
                    // it is -(2-1) = -1.
                    dic.Add(EPlayerStats.temporalGearTLRepairCost.ToString(), -(Tier-1));
                }

                ApplyChangesTypeBuff(modifiedDuration, statusEffects, dic, player, isspellscrollIn);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());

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
