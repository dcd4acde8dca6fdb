/*
 * Applies a timed buff to the casting player when the cast finishes, and can re-apply it after a
 * logout using the time that was left. The duration, a cleared shared dictionary and a new
 * StatusEffects object are passed to ApplyChangesTypeBuff. The server plays the completion sound,
 * two particle effects run, and mana is charged only for a fresh cast.
 */
namespace dravolor.src.system.spells.researched.tier3.incantation
{
    using dravolor.src.system.effects;
    using dravolor.src.system.enums;
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;

    public class Tiderunner1 : SpellBase
    {
        /// <summary>
        /// Duration from config is the base buff length before GetModifiedDuration adjusts it for
        /// the player.
        /// </summary>
        public Tiderunner1() : base(ESpellNames.tiderunner1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            ManaCost = DravoLor.configSpell.TIDERUNNER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TIDERUNNER1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.TIDERUNNER1_BASE_DURATION;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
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

                // A positive durationleftafterlogoutIn means the buff is being restored, and that
                // leftover time replaces the computed duration. For example, 42.5 left resumes the
                // buff with 42.5 rather than a full duration.
                float remainingtime = GetModifiedDuration(player, Id);
                if (durationleftafterlogoutIn > 0)
                {
                    remainingtime = (float)durationleftafterlogoutIn;
                }

                // dic is a member of the spell object rather than a local, so it is emptied before
                // this cast fills it.
                dic.Clear();

                ApplyChangesTypeBuff(remainingtime, statuseffects, dic, player, isspellscrollIn);

                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1.0f, 16.0f, 1.0f);
                }

                RunParticlesForSpellTypeBuff(player, EParticleSpellEffects.neutralbuffeffect.ToString(), player.PlayerUID, Id.ToString());
                // A second particle effect is keyed to this spell's name, layered on top
                // of the neutral buff effect.
                RunParticlesForSpellTypeBuff(player, ESpellNames.tiderunner1.ToString(), player.PlayerUID, Id);

                // Restoring after a logout passes a positive leftover time and so costs no mana; a
                // value of 0 or less marks a new cast.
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
