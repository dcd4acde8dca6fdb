/*
 * Applies a timed dark-essence buff to the casting player when the cast finishes, with duration
 * and Stats taken from config. On stop, it uses the computed duration or the time left after a
 * logout and clears the shared dictionary. It then applies the buff through ApplyChangesTypeBuff,
 * plays the sound on the server and runs the neutral buff particle effect. Mana is charged only
 * for a fresh cast.
 */
namespace dravolor.src.system.spells.researched.tier3.incantation
{
    using dravolor.src.system.effects;
    using dravolor.src.system.enums;
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;

    public class WhisperingVoid1 : SpellBase
    {
        /// <summary>
        /// Config supplies the base duration and Stats, and EffectsOtherClosePlayers is set to
        /// true.
        /// </summary>
        public WhisperingVoid1() : base(ESpellNames.whisperingvoid1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            ManaCost = DravoLor.configSpell.WHISPERINGVOID1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WHISPERINGVOID1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.WHISPERINGVOID1_BASE_DURATION;
            Stats = DravoLor.configSpell.WHISPERINGVOID1_BASE_STATS;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //Misc Overrides
        //Not used

        //Cast Start
        //Not used

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        //Cast Step
        //Not Used

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        //Cast Stop

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer player)
            {
                //Get Statuseffects instance from player

                StatusEffects statuseffects = new();

                // GetModifiedDuration adjusts the configured base for this player. When
                // durationleftafterlogoutIn is positive, for example 30, that value wins and the
                // buff resumes with 30 left.
                float remainingtime = GetModifiedDuration(player, Id);
                if (durationleftafterlogoutIn > 0)
                {
                    remainingtime = (float)durationleftafterlogoutIn;
                }

                // dic belongs to the spell object and is shared between casts, so it is emptied
                // before ApplyChangesTypeBuff fills it.
                dic.Clear();

                ApplyChangesTypeBuff(remainingtime, statuseffects, dic, player, isspellscrollIn);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16.0f, 1.0f);
                }

                // The neutral buff particle effect is keyed by the player's UID and this spell's
                // Id.
                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());

                // Only a new cast, with a leftover time of 0 or less, pays mana; restoring the
                // buff after a logout is free.
                if (durationleftafterlogoutIn <= 0)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        //Cast Cancel

        //Not Used
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
