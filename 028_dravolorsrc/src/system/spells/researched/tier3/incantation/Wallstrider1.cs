/*
 * Gives the caster a timed buff from StatusEffects; when the buff is restored, it may go to a
 * selected companion instead. OnCastStop takes a restore flag from the leftover duration, picks
 * who receives the buff, works out the duration, clears the shared collection and calls the common
 * buff routine. For fresh casts only, it then plays the completion sound on the server and charges
 * mana. The start, step and cancel hooks do no work.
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
    //Wallstrider 1
    ///////////////////////////////////////////////////////////////////////////////////
    
    public class Wallstrider1 : SpellBase
    {
        #region "Constructors"
        public Wallstrider1() : base(ESpellNames.wallstrider1.ToString())
        {            
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.incantation.ToString();
            ManaCost = DravoLor.configSpell.WALLSTRIDER1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.WALLSTRIDER1_BASE_CASTTIME;
            Duration = DravoLor.configSpell.WALLSTRIDER1_BASE_DURATION;
            // Stats is loaded from config along with cost, cast time and duration. The casting
            // particles are the neutral rust-attack set rather than the plain neutral set.
            Stats = DravoLor.configSpell.WALLSTRIDER1_BASE_STATS;
            BuffType = EnumBuffType.buff;
            BuffDurationType = EnumBuffDurationType.timed;
            EffectsOtherClosePlayers = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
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
                // Everything that follows branches on this flag, which is derived from
                // durationleftafterlogoutIn alone.
                bool isrestoringbuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
                EntityAgent entityagentToApplyEffect = player;

                // Only a restore can redirect the buff, and only to an EntityCompanionRM under the
                // entity selection. When entitySel is null, the null-conditional makes the type
                // test fail, so the caster stays the recipient.
                if (isrestoringbuff && (entitySel?.Entity is EntityCompanionRM companionEntity))
                {
                    entityagentToApplyEffect = companionEntity;
                }

                float duration = GetEffectiveDuration(player, durationleftafterlogoutIn);
                float spellStats = GetModifiedStats(player, Id);

                // Emptying the inherited dic keeps entries from an earlier cast on this same spell
                // object out of this application.
                dic.Clear();
                // The last argument is the inverse of the restore flag, so ApplyChangesTypeBuff
                // receives true on a fresh cast and false on a restore.
                ApplyChangesTypeBuff(duration, StatusEffects, dic, entityagentToApplyEffect, isspellscrollIn, applyAsInfiniteIn, !isrestoringbuff);

                // The sound plays on the server side only, at normal pitch and within a 16-block
                // range; restores are silent.
                if (isrestoringbuff == false && player.World.Side.IsServer() == true)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16f);
                }

                // Restores cost nothing; fresh casts charge mana, passing the scroll flag along.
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
