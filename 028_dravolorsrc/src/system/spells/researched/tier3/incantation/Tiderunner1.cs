/*
 * Applies a timed buff from StatusEffects when the cast is released, and can also reapply it later
 * from a leftover duration. OnCastStop works out whether this call restores an existing buff,
 * chooses who receives it, gets the duration and passes everything to the shared buff routine.
 * Only fresh casts play the completion sound and cost mana. The other cast hooks are empty or
 * return fixed values.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    ///////////////////////////////////////////////////////////////////////////////////
    //Tiderunner 1
    ///////////////////////////////////////////////////////////////////////////////////
    
    public class Tiderunner1 : SpellBase
    {
        #region "Constructors"
        public Tiderunner1() : base(ESpellNames.tiderunner1.ToString())
        {           
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            ManaCost = DravoLor.configSpell.TIDERUNNER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TIDERUNNER1_BASE_CASTTIME;
            // Duration is read from the spell config, and the buff is fixed as a timed buff
            // through the two enum settings below.
            Duration = DravoLor.configSpell.TIDERUNNER1_BASE_DURATION;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        #endregion

        #region "Overrides"
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // The restore flag comes from durationleftafterlogoutIn and drives every later
                // branch: the choice of target, the last argument to ApplyChangesTypeBuff, the
                // sound and the mana charge.
                bool isrestoringbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent entityagentToApplyEffect = player;

                // When restoring with an EntityCompanionRM selected, the buff goes to that
                // companion. On a fresh cast, or with no selection or any other kind of selection,
                // it goes to the caster.
                if (isrestoringbuff && (entitySel?.Entity is EntityCompanionRM companionEntity))
                {
                    entityagentToApplyEffect = companionEntity;
                }

                // The duration is worked out from the caster and the leftover duration rather than
                // read straight from Duration.
                float duration = GetEffectiveDuration(player, durationleftafterlogoutIn);

                // dic is inherited instance state shared by every call on this spell object.
                // Clearing it first means ApplyChangesTypeBuff starts with an empty collection
                // rather than entries left over from an earlier cast.
                dic.Clear();
                ApplyChangesTypeBuff(duration, StatusEffects, dic, entityagentToApplyEffect, isspellscrollIn, applyAsInfiniteIn, !isrestoringbuff);

                // The sound plays only on the server, at normal pitch and within a 16-block range,
                // and never on a restore.
                if (isrestoringbuff == false && player.World.Side.IsServer() == true)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16f);
                }

                // Mana is charged on every fresh cast by a player and never on a restore; the
                // scroll flag is passed through.
                if (isrestoringbuff == false)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }       

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
        #endregion
    }        
}
