/*
 * Defines a tier 2 incantation that lifts an underground caster to the surface when the cast is
 * released. OnCastStep does nothing but keep the cast going. All the work happens in OnCastStop,
 * which compares the player's block Y with the rain map height of that column, the topmost block
 * that stops rain. The client branch teleports the player, shows a message and plays sounds. A
 * second check on both sides repeats the distance rule, sends the spell effect packet and calls
 * ConsumeManaForSpell.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.abstracts;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation
{
    public class SurfaceAscent1 : SpellBase
    {
        public SurfaceAscent1() : base(ESpellNames.surfaceascent1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();

            ManaCost = DravoLor.configSpell.SURFACEASCENT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SURFACEASCENT1_BASE_CASTTIME;
            // Stats is the greatest vertical distance, in blocks, between the player and the rain
            // map height that still allows the ascent.
            Stats = DravoLor.configSpell.SURFACEASCENT1_BASE_STATS;

            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();

            //spell casting success/complete sound
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        //---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---
        //---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---SERVER---

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //noopt.
        }

        //keeps running over and over
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Nothing is checked during the hold; only the release does anything.
            return false; //continue casting cycle
        }

        //When you stop using your item
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            //check for and spawn spell particles on all player clients except player casting the spell.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer modPlayer = byEntity as EntityPlayer;
                // Teleport, messages and sounds run only in the client branch; the server never
                // runs this block.
                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    float playerstorehorizontalangle = modPlayer.Pos.Yaw;
                    float playerstoreverticalangle = modPlayer.Pos.Pitch;
                    var playerblockpos = modPlayer.Pos.AsBlockPos;

                    // The surface must be more than one block above the player's block Y. Example:
                    // at Y 40, a rain map height of 41 fails, so the spell reports
                    // "-youarenotunderground".
                    if (byEntity.World.BlockAccessor.GetRainMapHeightAt(modPlayer.Pos.AsBlockPos) > (modPlayer.Pos.AsBlockPos.Y + 1))
                    {
                        // Example: rain map height 70 and player Y 50 give 20; with Stats 20 the
                        // ascent passes because the test is <=.
                        int playertoplaceblockdistance = byEntity.World.BlockAccessor.GetRainMapHeightAt(modPlayer.Pos.AsBlockPos) - modPlayer.Pos.AsBlockPos.Y;
                        if (playertoplaceblockdistance <= Stats)
                        {
                            PlayerMessageGeneric(modPlayer, "msg-world-startspelleffect-surfaceascent1");
                            // The player lands on the centre of the block column (X and Z plus
                            // 0.5), one block above the rain map height, that is, standing on top
                            // of the surface block.
                            modPlayer.TeleportToDouble(modPlayer.Pos.AsBlockPos.X + 0.5, byEntity.World.BlockAccessor.GetRainMapHeightAt(modPlayer.Pos.AsBlockPos) + 1, (modPlayer.Pos.AsBlockPos.Z + 0.5));
                            if (byEntity.World.Side == EnumAppSide.Client)
                            {
                                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), modPlayer.Pos.X, modPlayer.Pos.Y, modPlayer.Pos.Z, null, 1f, 8, 1f);
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-youaretoofaraway");
                        }
                    }
                    else
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-youarenotunderground");
                    }
                    //sound
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, modPlayer.Pos.X, modPlayer.Pos.Y, modPlayer.Pos.Z, null, 1f, 16, 1f);
                }

                //server to client spell particle 
                if (byEntity.World.BlockAccessor.GetRainMapHeightAt(modPlayer.Pos.AsBlockPos) > (modPlayer.Pos.AsBlockPos.Y + 1))
                {
                    int playertoplaceblockdistance = byEntity.World.BlockAccessor.GetRainMapHeightAt(modPlayer.Pos.AsBlockPos) - modPlayer.Pos.AsBlockPos.Y;
                    if (playertoplaceblockdistance <= Stats)
                    {
                        //particle call
                        if (modPlayer != null)
                        {
                            // Sends a spell effect packet carrying the player's position, entity
                            // id, this spell's Id and the player UID, so other clients can show
                            // the effect.
                            RMHelpers.SendPacketSpellEffectEntityPos(byEntity.World, modPlayer.Pos, modPlayer.EntityId, 3, Id, (byEntity as EntityPlayer).PlayerUID);
                        }

                        // Mana is charged only when both distance checks pass; a failed ascent
                        // costs nothing.
                        ConsumeManaForSpell(modPlayer, Id, isspellscrollIn);
                    }
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            //no cancel reason really needed for player.
            return true;
        }

        //---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---CLIENT---

        public Block SearchBlocksAbovePlayer(Entity parEntity, int pointonhitboxY)
        {
            // Looks up the block at the entity's integer position shifted vertically by
            // pointonhitboxY; the final 0 is the dimension argument of BlockPos.
            Block pblock = parEntity.World.BlockAccessor.GetBlock(new BlockPos(parEntity.Pos.XYZInt.X, parEntity.Pos.XYZInt.Y + pointonhitboxY, parEntity.Pos.XYZInt.Z, 0)); //get the block near the position
            return pblock;
        }
    }
}
