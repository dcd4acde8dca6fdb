/*
 * Lifts an underground player straight up onto the top rain-blocking block of their column, as
 * long as that top is no more than Stats blocks above them. All the work happens in OnCastStop. On
 * the server it checks depth against the rain map, teleports the caster and plays sounds. Then it
 * runs the depth test again on whichever side is running to decide whether to charge mana. The
 * start, step and cancel hooks only return fixed values.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.incantation
{
    ///////////////////////////////////////////////////////////////////////////////////
    //Surface Ascent 2
    ///////////////////////////////////////////////////////////////////////////////////    
    
    public class SurfaceAscent2 : SpellBase
    {        
        public SurfaceAscent2() : base(ESpellNames.surfaceascent2.ToString())
        {           
            Tier = 3;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.incantation.ToString();
            // Cost, cast time and the maximum lift height (Stats) are copied from the spell config
            // when the object is built.
            ManaCost = DravoLor.configSpell.SURFACEASCENT2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SURFACEASCENT2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.SURFACEASCENT2_BASE_STATS;
            RunParticlesCasting = EParticleSpellEffects.castingdarkbuff.ToString();
            // School is the incantation string, so this resolves to castcomplete-incantation.ogg
            // under the dravolor sounds folder.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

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
                BlockPos castpos = player.Pos.AsBlockPos;

                if (player.World.Side == EnumAppSide.Server)
                {
                    float initialyaw = player.Pos.Yaw;
                    float initialpitch = player.Pos.Pitch;
                    BlockPos initialpos = player.Pos.AsBlockPos;

                    // GetRainMapHeightAt gives the Y of the top rain-blocking block in the column.
                    // The caster counts as underground only when that block is more than one block
                    // above their own block Y. Example: a rain height of 70 with the caster at Y
                    // 60 passes because 70 > 61, while a caster at Y 69 fails.
                    if (player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos) > (player.Pos.AsBlockPos.Y + 1))
                    {
                        int distancetotop = player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos) - player.Pos.AsBlockPos.Y;

                        // In that example the lift is 10 blocks, so the cast goes ahead only if
                        // Stats is at least 10.
                        if (distancetotop <= Stats)
                        {
                            PlayerMessageGeneric(player, "msg-world-startspelleffect-surfaceascent1");
                            // The destination is centred in the block column (X and Z plus 0.5)
                            // and one block above the rain-map top, so a caster at Y 60 under a
                            // top at 70 lands at Y 71.
                            player.TeleportToDouble(player.Pos.AsBlockPos.X + 0.5, player.World.BlockAccessor.GetRainMapHeightAt(player.Pos.AsBlockPos) + 1, player.Pos.AsBlockPos.Z + 0.5);

                            if (player.World.Side == EnumAppSide.Server)
                                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 8f);
                        }
                        else                    
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-youaretoofaraway");
                    }
                    else
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-youarenotunderground");

                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1, 16f);
                }

                // This test reads the rain map again at the caster's position from before any
                // teleport. Mana is charged only when both the underground condition and the
                // distance condition hold for that position.
                if (player.World.BlockAccessor.GetRainMapHeightAt(castpos) > (castpos.Y + 1))
                {
                    int distancetotop = player.World.BlockAccessor.GetRainMapHeightAt(castpos) - castpos.Y;

                    if (distancetotop <= Stats)                    
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Returns the block in the entity's own dimension at its whole-number position raised by
        /// pointonhitboxY blocks; for example, given 1 it returns the block one above the feet.
        /// </summary>
        public Block SearchBlocksAbovePlayer(Entity parEntity, int pointonhitboxY)
        {            
            Block blockabovepoint = parEntity.World.BlockAccessor.GetBlock(new BlockPos(parEntity.Pos.XYZInt.X, parEntity.Pos.XYZInt.Y + pointonhitboxY, parEntity.Pos.XYZInt.Z, parEntity.Pos.Dimension));

            return blockabovepoint;
        }
    }    
}
