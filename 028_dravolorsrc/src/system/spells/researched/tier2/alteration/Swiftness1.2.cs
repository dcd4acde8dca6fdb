/*
 * Defines a tier 2 dark alteration buff that raises the caster's walkspeed stat for a while.
 * OnCastStop computes the modified duration and stats, writes walkspeed into the shared dic field
 * and passes it to ApplyChangesTypeBuff. It then plays the sound on the server, shows the dark
 * buff particles and takes mana unless a leftover duration is being reapplied. Cast start and step
 * are empty.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Swiftness1 : SpellBase
    {
        /// <summary>
        /// The base values come from the config; the success sound is built from the lowercased
        /// school name.
        /// </summary>
        public Swiftness1() : base(ESpellNames.swiftness1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.SWIFTNESS1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SWIFTNESS1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.SWIFTNESS1_BASE_DURATION;
            Stats = DravoLor.configSpell.SWIFTNESS1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Returns false on every step without drawing anything.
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

                // When a positive leftover duration is passed, it replaces the computed duration
                // and the mana cost below is skipped.
                if (durationleftafterlogoutIn > 0)
                {
                    modifiedDuration = durationleftafterlogoutIn;
                }

                // dic is shared base-class state, so it is cleared before each use; the key check
                // after the clear always passes.
                dic.Clear();
                if (!dic.ContainsKey(EPlayerStats.walkspeed.ToString()))
                {
                    // The stat is applied as a positive amount, so modified stats of 0.2 add 0.2
                    // to walkspeed.
                    dic.Add(EPlayerStats.walkspeed.ToString(), modifiedStats);
                }

                ApplyChangesTypeBuff(modifiedDuration, statusEffects, dic, player, isspellscrollIn);

                // The sound plays only on the server side.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                }

                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.darkbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Mana is consumed after the buff is applied, and only on a fresh cast.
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
