/*
 * Declares a tier-3 dark alteration buff that sets a walk speed value on a player for a computed
 * duration. OnCastStart does nothing, OnCastStep returns false and OnCastCancel returns true.
 * OnCastStop acts only for a player caster. It computes the duration and stat value, refills the
 * shared dic with one walkspeed entry and applies the buff. Then it plays the completion sound on
 * the server, runs dark buff particles and charges mana.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class Velocity1 : SpellBase
    {
        public Velocity1() : base(ESpellNames.velocity1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // School "alteration" yields "dravolor:sounds/effects/castcomplete-alteration.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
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
            if (byEntity is EntityPlayer && byEntity is EntityPlayer playerr)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                // Both values are scaled for this caster and this spell Id; the duration feeds the
                // buff and the stat becomes the walkspeed entry.
                float calcdur = GetModifiedDuration(player, Id);
                float calcstat = GetModifiedStats(player, Id);
                // dic is shared state not declared in this class; clearing it keeps entries from a
                // previous cast out of this buff.
                dic.Clear();
                
                // Right after Clear the key cannot be present, so this check always passes and
                // exactly one entry is added.
                if (!dic.ContainsKey(EPlayerStats.walkspeed.ToString()))
                {
                    // The stored value is calcstat, the Stats value scaled per caster.
                    dic.Add(EPlayerStats.walkspeed.ToString(), calcstat);
                }

                // The buff is applied with the one-entry dictionary for calcdur seconds' worth of
                // the computed duration value.
                ApplyChangesTypeBuff(calcdur, statusEffects, dic, player, isspellscrollIn);
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                // The dark buff particles are keyed by the player's UID and this spell's Id.
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.darkbuffeffect.ToString(), player.PlayerUID, Id.ToString());
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }

        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
