/*
 * Defines a tier-3 neutral incantation buff whose whole effect happens when the cast ends.
 * OnCastStart does nothing and OnCastStep returns false for every step. OnCastStop acts only for a
 * player caster: it computes duration and stat values, clears the shared dic and applies a buff
 * with it. It then plays the completion sound on the server, runs buff particles and charges mana.
 * OnCastCancel always returns true.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.system.spells.researched.wipdisabled
{
    public class BeastSense1 : SpellBase
    {
        /// <summary>
        /// The id passed here is the name of the enum value.
        /// </summary>
        public BeastSense1() : base(ESpellNames.beastsense1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();
            // The sound path is built from the lowercased School, so "incantation" gives
            // "dravolor:sounds/effects/castcomplete-incantation.ogg"; School must be set before
            // this line.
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
            // A caster that is not an EntityPlayer gets no buff, sound, particles or mana charge.
            if (byEntity is EntityPlayer && byEntity is EntityPlayer playerr)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                StatusEffects statusEffects = new StatusEffects();
                float calcdur = GetModifiedDuration(player, Id);
                float calcstat = GetModifiedStats(player, Id);
                // dic is not declared in this class, so it is shared state from the base; clearing
                // it drops entries left by an earlier cast. Nothing is added afterwards, so the
                // buff below is applied with an empty dictionary and calcdur as its duration.
                dic.Clear();

                ApplyChangesTypeBuff(calcdur, statusEffects, dic, player, isspellscrollIn);
                // The completion sound is played only by the server, so it is heard once rather
                // than once per side.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());
                // Mana is charged last, after the buff, sound and particles, and the scroll flag
                // is passed through to the charge.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
            }

        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
