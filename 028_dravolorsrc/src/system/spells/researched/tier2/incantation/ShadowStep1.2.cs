/*
 * Tier-2 dark incantation that teleports the caster to a random column within Range blocks on X
 * and Z. OnCastStop does all the work. It picks random X and Z in a square around the caster and
 * requires the caster to be at or above the rain-map height of their own column. On success it
 * teleports the caster to one block above the rain-map height at the target. It then messages the
 * player, sends a spell-effect packet and charges mana. Otherwise the player gets a failure
 * message and nothing is charged. SearchBlocksAbovePlayer returns the block at a vertical offset
 * above the entity.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class ShadowStep1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time and Range come from the SHADOWSTEP1 config entries; Range is the
        /// half-width of the square searched for a destination.
        /// </summary>
        public ShadowStep1() : base(ESpellNames.shadowstep1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();

            // Config //
            ManaCost = DravoLor.configSpell.SHADOWSTEP1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SHADOWSTEP1_BASE_CASTTIME;
            Range = DravoLor.configSpell.SHADOWSTEP1_BASE_RANGE;
            // Config //

            RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        // StartStep //
        // ========================================================================================================================================= //
        public override void OnCastStart(
            ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, 
            ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        // ========================================================================================================================================= //

        // RunStep //
        // ========================================================================================================================================= //
        public override bool OnCastStep(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // No per-step work; every step returns false.
            return false;
        }
        // ========================================================================================================================================= //

        // StopStep - Actual Spell Cast //
        // ========================================================================================================================================= //
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // Spell Cast Code //
            if (byEntity is EntityPlayer)
            {
                // Only players can shadow-step; any other caster is ignored.
                EntityPlayer entityPlayerCasting = (EntityPlayer)byEntity;
                ICachingBlockAccessor blockAccessor = entityPlayerCasting.World.GetCachingBlockAccessor(false, false);

                // The square's corners are offset by Range on X and Z while Y is unchanged. A
                // caster at block (100, 70, 200) with Range 10 gives min (90, 70, 190) and max
                // (110, 70, 210).
                BlockPos minBlockPos = entityPlayerCasting.Pos.AsBlockPos.AddCopy(-Range, 0f, -Range);
                BlockPos maxBlockPos = entityPlayerCasting.Pos.AsBlockPos.AddCopy(Range, 0f, Range);

                // Get Random Spot within given range //
                int randomCoordX = entityPlayerCasting.World.Rand.Next(minBlockPos.X, maxBlockPos.X);
                // Random.Next excludes its upper bound. In the example above, X is drawn from 90
                // to 109 and Z from 190 to 209, so the max edge itself is never chosen.
                int randomCoordZ = entityPlayerCasting.World.Rand.Next(minBlockPos.Z, maxBlockPos.Z);
                // Y is 0 because only the column matters for the rain-map lookup. The teleport
                // adds 0.5 to X and Z to land in the block's centre and goes one block above the
                // rain-map height there. A rain-map height of 72 lands the caster at Y 73.
                BlockPos randomBlockPos = new BlockPos(randomCoordX, 0, randomCoordZ, 0);

                // The caster passes when their block Y is at least the rain-map height of their
                // own column. At height 64, a caster at Y 65 passes, while a caster at Y 60 under
                // a roof or in a cave fails.
                if (entityPlayerCasting.World.BlockAccessor.GetRainMapHeightAt(entityPlayerCasting.Pos.AsBlockPos) <= entityPlayerCasting.Pos.AsBlockPos.Y)
                {
                    // Do Teleport //
                    entityPlayerCasting.TeleportToDouble(randomCoordX + 0.5, entityPlayerCasting.World.BlockAccessor.GetRainMapHeightAt(randomBlockPos) + 1, randomCoordZ + 0.5);

                    // Text Message - If Player //
                    PlayerMessageGeneric(
                        (EntityPlayer)byEntity,
                        "msg-world-startspelleffect-shadowstep1");

                    // Packet - Tell Client to Show Particles, The Other Side, also clear localpoints so fake objecy doesnt stay around //
                    RMHelpers.SendPacketSpellEffectEntityPos(
                        entityPlayerCasting.World, entityPlayerCasting.Pos, entityPlayerCasting.EntityId,
                        4f, Id, entityPlayerCasting.PlayerUID);

                    // Mana is charged only on this successful branch, after the teleport, the
                    // message and the effect packet.
                    ConsumeManaForSpell(entityPlayerCasting, Id, isspellscrollIn);
                }
                else
                {
                    // On failure the caster is told they must be above ground; no teleport happens
                    // and no mana is charged.
                    PlayerMessageGeneric(
                        (EntityPlayer)byEntity,
                        "msg-world-failedmustbeaboveground");
                }

                // Spell Specific - Sound Feedback //
                if (entityPlayerCasting.World.Side.IsServer())
                {
                    // This sound runs after either branch, so a failed attempt also plays the
                    // success sound. It is server-side only, at volume 0.5.
                    entityPlayerCasting.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityPlayerCasting.Pos.X, entityPlayerCasting.Pos.Y, entityPlayerCasting.Pos.Z, null, 1f, 16, 0.5f);
                }
            }
            // Spell Cast Code //
        }
        // ========================================================================================================================================= //

        // CancelStep //
        // ========================================================================================================================================= //
        public override bool OnCastCancel(
            float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, 
            EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Returns true for every cancel reason.
            return true;
        }
        // ========================================================================================================================================= //

        // Misc //
        // ========================================================================================================================================= //
        public Block SearchBlocksAbovePlayer(Entity parEntity, int pointonhitboxY)
        {
            // Reads the block at the entity's integer X and Z, with Y raised by pointonhitboxY. An
            // entity at (10.7, 64.2, 3.4) with offset 2 reads block (10, 66, 3).
            Block blockAT0 = parEntity.World.BlockAccessor.GetBlock(
                new BlockPos(parEntity.Pos.XYZInt.X,
                parEntity.Pos.XYZInt.Y + pointonhitboxY,
                parEntity.Pos.XYZInt.Z, 0));

            return blockAT0;
        }
        // ========================================================================================================================================= //
    }
}
