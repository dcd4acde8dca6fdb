/*
 * Lifts a player who is buried under blocks straight up to the open surface of their column when
 * the cast finishes. The server compares the player's block Y with the rain-map height there, then
 * messages the player, teleports them and plays sounds. Afterwards both sides repeat the same test
 * on values captured before any teleport. Only when it passes do they send the spell-effect packet
 * and consume mana, while start, step and cancel do no work.
 */
namespace dravolor.src.system.spells.researched.tier3.incantation
{
    using dravolor.src.system.enums;
    using dravolor.src.system.enums.spells;
    using dravolor.src.system.interfaces;
    using Vintagestory.API.Common;
    using Vintagestory.API.Common.Entities;
    using Vintagestory.API.MathTools;

    public class SurfaceAscent2 : SpellBase
    {
        /// <summary>
        /// Mana cost, cast time and Stats come from the spell config. Stats is the largest climb,
        /// in blocks, that the cast allows.
        /// </summary>
        public SurfaceAscent2() : base(ESpellNames.surfaceascent2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            ManaCost = DravoLor.configSpell.SURFACEASCENT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SURFACEASCENT2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.SURFACEASCENT2_BASE_STATS;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // The completion sound path is built from the lower-cased school, so incantation gives
            // dravolor:sounds/effects/castcomplete-incantation.ogg.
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
                // GetRainMapHeightAt gives the height of the highest rain-blocking block in this
                // column, which is the reference for what counts as the surface.
                int rainmapheightatcast = player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos);
                int playeryatcast = player.Pos.AsBlockPos.Y;
                if (player.World.Side == EnumAppSide.Server)
                {
                    float intialplayeryaw = player.Pos.Yaw;
                    float intialplayerpitch = player.Pos.Pitch;
                    BlockPos intialplayerposition = player.Pos.AsBlockPos;
                    // The surface must be more than one block above the player's block. At Y 62
                    // with rain-map height 63 the test is 63 > 63, which is false, so the cast
                    // fails as not underground.
                    if (player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos) > player.Pos.AsBlockPos.Y + 1)
                    {
                        int heightbetweenplayeryandmap = player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos) - player.Pos.AsBlockPos.Y;
                        // Example: rain-map height 70 and player Y 62 give a gap of 8, so the
                        // teleport happens only when Stats is at least 8.
                        if (heightbetweenplayeryandmap <= Stats)
                        {
                            PlayerMessageGeneric(player, "msg-world-startspelleffect-surfaceascent1");
                            // The arguments are read before the move, so the player lands centred
                            // in the same column, one block above the rain-map height; in the
                            // example above that is Y 71.
                            player.TeleportToDouble(player.Pos.AsBlockPos.X + 0.5, player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos) + 1, player.Pos.AsBlockPos.Z + 0.5);
                            if (player.World.Side == EnumAppSide.Server)
                            {
                                // Played after the teleport, so it sounds at the new position and
                                // is audible to 8 blocks.
                                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 8, 1);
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
                    // Plays on every server-side stop whatever the outcome above, audible to 16
                    // blocks.
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16, 1);
                }
                // This check runs on both sides, after any teleport. It uses the position taken
                // before any teleport, so it matches the result of the first check.
                if (rainmapheightatcast > playeryatcast + 1)
                {
                    int heightbetweenplayeryandmap = rainmapheightatcast - playeryatcast;
                    // Same limit as the server test, so the packet and the mana charge happen only
                    // when the climb was allowed.
                    if (heightbetweenplayeryandmap <= Stats)
                    {
                        if (player is not null)
                        {
                            RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 3, Id, player.PlayerUID);
                        }
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }
                }
            }
        }

        //Cast Cancel

        //Not Used
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        //Spell Specific

        public Block SearchBlocksAbovePlayer(Entity parEntity, int pointonhitboxY)
        {
            // Reads the block pointonhitboxY blocks above the entity's integer position, with 0
            // passed as the dimension to the BlockPos constructor.
            Block blockselected = parEntity.World.BlockAccessor.GetBlock(new BlockPos(parEntity.Pos.XYZInt.X, parEntity.Pos.XYZInt.Y + pointonhitboxY, parEntity.Pos.XYZInt.Z, 0));
            return blockselected;
        }
    }
}
