/*
 * Sends the base-class dig pulse through the block area from -2 to +2 on each axis around the
 * block the casting player looks at. During casting, OnCastStep shows a small particle sphere on
 * the targeted block. On completion, OnCastStop plays a bounce sound and consumes mana. It then
 * shows a larger particle sphere and finally calls TriggerDigPulse with the traced block, the
 * offset range and the spell Id.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.particles;
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general;
public class Dig2 : SpellBase {

    public Dig2()
        : base(ESpellNames.dig2.ToString()) {
        //Necessary to set these in the base class.
        //Use the config to set these values instead of hard coding them when possible.

        Tier = 2;
        // The essence here is dark, unlike the neutral spells. The success sound is named from the
        // spell Id rather than from School.
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.general.ToString();

        //Set Base Values which can be modified by other features
        ManaCost = DravoLor.configSpell.DIG2_BASE_MANACOST;
        CastTime = DravoLor.configSpell.DIG2_BASE_CASTTIME;
        Stats = DravoLor.configSpell.DIG2_BASE_STATS;
        Range = DravoLor.configSpell.DIG2_BASE_RANGE;
        MoveWhileCasting = true;

        //Utility For Client
        RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();

        //Utility
        //STANDARD: Has to be like this because several spells have the same school
        //AssetLocation need to be .ogg Files - Sound Format
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + Id.ToLower() + ".ogg");
    }

    #region CAST - METHOD(S) TO OVERRIDE
    //Necessary for FirstEvent which can prevent double casting.
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,
        bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) { }
    //May be unnecessary to check for interrupts on the server side. Since the client does it.
    //Can be used to spawn particles or play sounds to ALL Players around
    //Example: byEntity.World.PlaySoundAt(SoundStartPath, byEntity, byplayer);
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {

        if (byEntity is EntityPlayer) {
            EntityPlayer entplayer = (EntityPlayer)byEntity;

            //Spawn particles or sounds client and server side.
            //The Client spawns sounds and particles, the Server will play the sounds.
            if (RayTraceDestinationSelectedBlockPosition(entplayer, Range) != null) {
                // The traced BlockPos becomes a Vec3d here only to be turned back with AsBlockPos
                // for the cast-step helper; the completion helper later takes the Vec3d directly.
                Vec3d blockpos = RayTraceDestinationSelectedBlockPosition(entplayer, Range).ToVec3d();

                int r = 120;
                int g = 70;
                int b = 50;
                int a = 220;

                TrySpawnParticlesBlockPosSelectionSphere(entplayer, 10, false, blockpos.AsBlockPos, r, g, b, a, 15, 15, 15, 35, 0.75f);
            }
        }
        return false;
    }
    //When the cast has finished -> called on server side then clientoptions.
    //Spell logic executed only once server side as client has been validated
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity,
        BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {
        if (byEntity is EntityPlayer) {
            EntityPlayer entplayer = (EntityPlayer)byEntity;

            //Serverside only executed once!
            BlockPos blockpos = RayTraceDestinationSelectedBlockPosition(entplayer, Range);

            //Simulates Hitting a Hard Block Sound Client - for ALL Players!
            IPlayer byPlayer = entplayer.World.PlayerByUid(entplayer.PlayerUID);
            // The bounce sound reaches players within 8 blocks and plays even when no block is
            // targeted.
            byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayer, false, 8);

            // Offsets from -2 to 2 give 5 positions per axis, 125 blocks in all, around the traced
            // block.
            Vec3i relativePos = new(-2, -2, -2);
            Vec3i relativeEndPos = new(2, 2, 2);

            //as the ManaCost is reduced when entering this spell logic, the reduction is lost if not passed on.
            ConsumeManaForSpell(entplayer, Id, isspellscrollIn);

            if (RayTraceDestinationSelectedBlockPosition(entplayer, Range) != null) {
                Vec3d blockpos2 = RayTraceDestinationSelectedBlockPosition(entplayer, Range).ToVec3d();

                int r = 120;
                int g = 70;
                int b = 50;
                int a = 220;

                // This uses the same colour values as the cast-step effect, with 300 and 2.75 in
                // place of 10 and 0.75.
                TrySpawnParticlesBlockPosCompletionSphere(entplayer, 300, false, blockpos2, r, g, b, a, 15, 15, 15, 35, 2.75f);
            }

            // The pulse runs last, after the sound, mana and particles, and receives the spell Id
            // along with the offset range.
            TriggerDigPulse(
                entplayer.World,
                blockpos,
                entplayer,
                relativePos,
                relativeEndPos,
                Id
            );
        }
    }
    //Interrupted spell
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
        // Cancelling is always allowed, since no blocks or mana are touched before OnCastStop.
        return true;
    }
    #endregion
}
