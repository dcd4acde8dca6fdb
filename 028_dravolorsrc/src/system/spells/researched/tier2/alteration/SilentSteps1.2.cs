/*
 * Defines a tier 2 dark alteration buff that lowers the caster's animalSeekingRange stat for a
 * while. OnCastStop builds the stat change in the shared dic field and passes it, with the
 * duration, to ApplyChangesTypeBuff. It then plays the sound on the server, runs the buff
 * particles and takes mana unless a leftover duration is being reapplied. Cast start and step do
 * nothing.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class SilentSteps1 : SpellBase
    {
        /// <summary>
        /// The base values come from the config, and the sound asset is built from the lowercased
        /// school name, as in the other alteration spells.
        /// </summary>
        public SilentSteps1() : base(ESpellNames.silentsteps1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.SILENTSTEPS1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SILENTSTEPS1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SILENTSTEPS1_BASE_DURATION;
            Stats = DravoLor.configSpell.SILENTSTEPS1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Returns false on every step; no preview effect is drawn.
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

                // A positive leftover duration replaces the computed one and, below, also skips
                // the mana cost.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }

                // dic is a base-class field reused by each cast, so clearing it first keeps stat
                // entries from an earlier call out. After the clear, the ContainsKey check always
                // passes.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.animalSeekingRange.ToString()))
                {
                    // The stat is stored negated, so modified stats of 0.3 become -0.3 on
                    // animalSeekingRange.
                    dic.Add(EPlayerStats.animalSeekingRange.ToString(), -modifiedStats);
                }

                ApplyChangesTypeBuff(modifiedDuration, statusEffects, dic, player, isspellscrollIn);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.darkbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Mana is taken after the buff is applied, and only for a fresh cast.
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
