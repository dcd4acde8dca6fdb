/*
 * Ritual handlers on the world-magic mod system, each run on the server for a player at a ritual
 * position. Most follow one path: play a regeneration effect at the centre, stop if
 * IsMagicRitualFindGroundItem returns true for the reagent, then walk a cube of blocks around the
 * centre and pass every non-air block to AttemptBlockConsumption. Variants add a one-time
 * RunBlockConsumptionEraseBasedOnPos call, drain liquids over a wide cube, erase particular
 * crystal or station blocks, or pull listed ores out of the ground as dropped items. Reads and
 * writes are split between the world's block accessor and caching accessors, and which one writes
 * differs by ritual.
 */
using System;
using System.Linq;
using dravolor.src.common.block.crystal;
using dravolor.src.system.enums;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system;

public partial class ModSystemWorldMagic : ModSystem
{
    public EntityItem ri_item;
    public BlockEntityGroundStorage ri_bege;
    public bool ReagentSearchSecondaryLockout;
    public bool ReagentSearchLockout;
    
    /// <summary>
    /// Shows the effect, makes a caching accessor and stops on a true reagent check before visiting
    /// the 3-block cube. The runthisonce flag, captured by the delegate, makes
    /// RunBlockConsumptionEraseBasedOnPos run at most once, on the first non-air block the walk
    /// reaches.
    /// </summary>
    public void ConfigureMagicRitualOfTheForest1(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        bool runthisonce = true;

        // Never reassigned, so the one erase call receives this fixed position built by new
        // BlockPos(0), not the position of the block being visited.
        BlockPos blocktoconsumepos = new BlockPos(0);

        // pos.Add(0, 0, 0) leaves the coordinates unchanged. The effect plays before the reagent
        // check, so it shows even when the ritual stops on the next lines.
        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        // A true result ends the ritual here, before any block is visited or changed.
        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;

        // AddCopy leaves pos itself untouched, so the walk runs from pos minus 3 to pos plus 3 on
        // each axis.
        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-3, -3, -3), pos.AddCopy(3, 3, 3),
            delegate (Block block, int x, int y, int z)
            {
                // Id 0 is air; skipping it keeps air out of AttemptBlockConsumption and out of the
                // one-time erase.
                if (block.Id == 0)
                {
                    return;
                }

                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                // Because runthisonce is captured by the delegate, clearing it here carries over
                // to every later callback in this walk.
                if (runthisonce == true)
                {
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, block, blocktoconsumepos);
                    runthisonce = false;
                }
            });
    }
    
    
    /// <summary>
    /// Same steps and the same 3-block cube as ConfigureMagicRitualOfTheForest1.
    /// </summary>
    public void ConfigureMagicRitualOfTheForest2(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        bool runthisonce = true;

        BlockPos blocktoconsumepos = new BlockPos(0);

        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;

        
        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-3, -3, -3), pos.AddCopy(3, 3, 3),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0) return;
                
                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                if (runthisonce == true)
                {
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, block, blocktoconsumepos);
                    runthisonce = false;
                }
            });
    }
    
    
    /// <summary>
    /// Drains liquid in a 15-block cube around pos when pos itself holds a fluid. Then, if the
    /// reagent check allows, it consumes blocks within 3 and erases elemental crystal blocks at
    /// their own positions.
    /// </summary>
    public void ConfigureMagicRitualOfTheStone1(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);
        
            
        // Both tests must pass: the block at pos needs a non-null LiquidCode and must implement
        // IBlockFluid. Otherwise nothing further happens, not even the reagent check.
        if(playerIn.World.GetCachingBlockAccessor(false, true).GetBlock(pos).LiquidCode == null || playerIn.World.GetCachingBlockAccessor(false,true).GetBlock(pos) is not IBlockFluid) return;

        // Blocks are read through a caching accessor during this walk but removed through
        // World.BlockAccessor inside the callback.
        playerIn.World.GetCachingBlockAccessor(false,true).WalkBlocks(pos.AddCopy(-15, -15, -15), pos.AddCopy(15, 15, 15),
            delegate (Block block, int x, int y, int z)
            {
                
                if(block.LiquidCode == null) return;
                // The second test re-reads the position through World.BlockAccessor, so a block
                // must both carry a LiquidCode and be an IBlockFluid there.
                if(playerIn.World.BlockAccessor.GetBlock(x,y,z) is  IBlockFluid == false) return;

                
                
                
                // Replaces the fluid with air, then clears the light the fluid emitted using its
                // LightHsv, notifies neighbours and marks the position modified.
                playerIn.World.BlockAccessor.SetBlock(0, new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.MarkBlockDirty(new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.RemoveBlockLight(block.LightHsv,new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.TriggerNeighbourBlockUpdate(new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.MarkBlockModified(new BlockPos(x,y,z));
                
                RunSpellEffectBlockPos(playerIn.World, new BlockPos(x,y,z).Add(0, 0, 0), 1f,
                    EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
            });
        
        // The reagent check comes after draining, so the liquid removal above happens whether or
        // not this check passes.
        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;
        
        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-3, -3, -3), pos.AddCopy(3, 3, 3),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0) return;
            
                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                // Unlike the forest rituals, the erase call gets each crystal's own position, and
                // it can run for every BlockElementalCrystalRM in the cube.
                if(block is BlockElementalCrystalRM)
                {
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));
                }
            });
    }
    
	/// <summary>
	/// Drain-only variant with no centre effect and no reagent check. If pos holds a fluid, each
	/// fluid block within 20 of pos is turned to air with the same steps as
	/// ConfigureMagicRitualOfTheStone1.
	/// </summary>
	public void ConfigureMagicRitualOfTheStone2(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
	{
        if(playerIn.World.GetCachingBlockAccessor(false, true).GetBlock(pos).LiquidCode == null || playerIn.World.GetCachingBlockAccessor(false,true).GetBlock(pos) is not IBlockFluid) return;

        playerIn.World.GetCachingBlockAccessor(false,true).WalkBlocks(pos.AddCopy(-20, -20, -20), pos.AddCopy(20, 20, 20),
            delegate (Block block, int x, int y, int z)
            {
                
                if(block.LiquidCode == null) return;
                if(playerIn.World.BlockAccessor.GetBlock(x,y,z) is  IBlockFluid == false) return;
                
                
                playerIn.World.BlockAccessor.SetBlock(0, new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.MarkBlockDirty(new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.RemoveBlockLight(block.LightHsv,new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.TriggerNeighbourBlockUpdate(new BlockPos(x,y,z));
                playerIn.World.BlockAccessor.MarkBlockModified(new BlockPos(x,y,z));
                
                RunSpellEffectBlockPos(playerIn.World, new BlockPos(x,y,z).Add(0, 0, 0), 1f,
                    EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
            });
	}
	
    /// <summary>
    /// Same flow as ConfigureMagicRitualOfTheForest1, over a wider cube reaching 6 blocks from pos.
    /// </summary>
    public void ConfigureMagicRitualPitOfUnearthing1(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        bool runthisonce = true;

        BlockPos blocktoconsumepos = new BlockPos(0);

        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;

        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-6, -6, -6), pos.AddCopy(6, 6, 6),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0)
                {
                    return;
                }

                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                if (runthisonce == true)
                {
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, block, blocktoconsumepos);
                    runthisonce = false;
                }
            });
    }



    /// <summary>
    /// Consume-only pass: every non-air block within 10 of pos goes to AttemptBlockConsumption, and
    /// there is no one-time erase.
    /// </summary>
    public void ConfigureMagicRitualPitOfUnearthing2(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;

        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-10, -10, -10), pos.AddCopy(10, 10, 10),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0)
                {
                    return;
                }

                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));
            });
    }

    /// <summary>
    /// Same flow and the same 3-block cube as ConfigureMagicRitualOfTheForest1.
    /// </summary>
    public void ConfigureMagicRitualPitOfUnearthing3(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        bool runthisonce = true;

        BlockPos blocktoconsumepos = new BlockPos(0);

        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;

        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-3, -3, -3), pos.AddCopy(3, 3, 3),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0)
                {
                    return;
                }

                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                if (runthisonce == true)
                {
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, block, blocktoconsumepos);
                    runthisonce = false;
                }
            });
    }
    
    
    /// <summary>
    /// Pulls listed ores within 8 blocks of posIn out of the ground as single dropped items at
    /// posIn, capped by the configured ore amount. maxamount is captured by the walk delegate and
    /// counts the ores taken across the whole walk.
    /// </summary>
    public void ConfigureMagicRitualOfOreBringer1(IServerPlayer playerIn, BlockPos posIn, string reagentIn, string runeblock, IWorldAccessor worldIn)
    {
        int maxamount = 0;

        RunSpellEffectBlockPos(playerIn.World, posIn.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        // Writes for extracted ores go through this caching accessor, while the walk itself reads
        // through worldIn.BlockAccessor.
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, posIn, reagentIn) == true) return;
        
        worldIn.BlockAccessor.WalkBlocks(posIn.AddCopy(-8, -8, -8), posIn.AddCopy(8, 8, 8),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0) return;
                
                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                // The cap only guards ore extraction; AttemptBlockConsumption above still runs for
                // every non-air block after the cap is reached. With an amount of 5, the sixth and
                // later matching ores stay in place.
                if (maxamount < DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT)
                {
                    // Non-ore blocks leave the callback here.
                    if ((block as BlockOre) == null) return;

                    // Only ores whose code path contains one of these names qualify; any other
                    // BlockOre is left alone.
                    if (!(block.Code.Path.Contains("quartz") || block.Code.Path.Contains("nativecopper") ||
                          block.Code.Path.Contains("magnetite") || block.Code.Path.Contains("limonite") ||
                          block.Code.Path.Contains("hematite") || block.Code.Path.Contains("nativesilver") ||
                          block.Code.Path.Contains("nativegold") || block.Code.Path.Contains("malachite") ||
                          block.Code.Path.Contains("lapislazuli") || block.Code.Path.Contains("galena") ||
                          block.Code.Path.Contains("cassiterite") || block.Code.Path.Contains("sphalerite") ||
                          block.Code.Path.Contains("bismuthinite") || block.Code.Path.Contains("ilmenite"))) return;
                    
                    // num is one above the rain-map height of the ore's column, the starting
                    // height for the search for open space above ground.
                    int num = worldIn.BlockAccessor
                        .GetRainMapHeightAt(new BlockPos(x, y, z)) + 1;
                    
                    // Each pass calls SearchAirBlocksAbove with a growing sa, up to the configured
                    // depth. The first result that is air or tall grass takes the ore, and the
                    // break stops further passes, so one ore position yields at most one item.
                    for (int sa = 0; sa < DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH; sa++)
                    {
                        if (SearchAirBlocksAbove(worldIn, new BlockPos(x, num, z), sa).Id == 0 || SearchAirBlocksAbove(worldIn, new BlockPos(x, num, z), sa).Code.Path.Contains("tallgrass-"))
                        {
                            // Consume Block
                            blockaccessorIn.SetBlock(0, new BlockPos(x, y, z));
                            // Unlike the liquid removal in the stone rituals, no block light is
                            // removed here. The position is marked dirty and modified, and its
                            // neighbours are updated.
                            blockaccessorIn.MarkBlockDirty(new BlockPos(x, y, z));
                            blockaccessorIn.MarkBlockModified(new BlockPos(x, y, z));
                            blockaccessorIn.TriggerNeighbourBlockUpdate(new BlockPos(x, y, z));
                            // spawn block
                            Block oretoBlock = worldIn.GetBlock(block.Id);
                            // block still holds the ore's type even though its position is now
                            // air, so the stack of one is built from that type looked up by id.
                            ItemStack itemStack = new ItemStack(oretoBlock, 1);
                            // The item appears at the ritual centre posIn, not at the ore's own
                            // position, with zero velocity.
                            worldIn.SpawnItemEntity(itemStack,
                                posIn.AddCopy(0.5f, 0.75f, 0.5f).ToVec3d(), new Vec3d(0, 0, 0));
                            maxamount++;
                            break;
                        }
                    }
                }
            });
    }


    /// <summary>
    /// Same flow and the same 3-block cube as ConfigureMagicRitualOfTheForest1.
    /// </summary>
    public void ConfigureMagicRitualEverlichting1(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        bool runthisonce = true;

        BlockPos blocktoconsumepos = new BlockPos(0);

        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;

        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-3, -3, -3), pos.AddCopy(3, 3, 3),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0)
                {
                    return;
                }

                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                if (runthisonce == true)
                {
                    RunBlockConsumptionEraseBasedOnPos(playerIn, blockaccessorIn, block, blocktoconsumepos);
                    runthisonce = false;
                }
            });
    }


    /// <summary>
    /// Consumes blocks within 10 of pos and also removes large rust elemental crystals and inert
    /// ancient magic stations, each with a rune effect at its position.
    /// </summary>
    public void ConfigureMagicRitualEverlichting2(IServerPlayer playerIn, BlockPos pos, string reagentIn, string runeblock)
    {
        RunSpellEffectBlockPos(playerIn.World, pos.Add(0, 0, 0), 1f,
            EParticleSpellEffects.worldmagicplayerregeneration.ToString());
        ICachingBlockAccessor blockaccessorIn = playerIn.World.GetCachingBlockAccessor(false, true);

        if(IsMagicRitualFindGroundItem(playerIn, pos, reagentIn) == true) return;
        playerIn.World.BlockAccessor.WalkBlocks(pos.AddCopy(-10, -10, -10), pos.AddCopy(10, 10, 10),
            delegate (Block block, int x, int y, int z)
            {
                if (block.Id == 0)
                {
                    return;
                }

                AttemptBlockConsumption(playerIn, blockaccessorIn, block, new BlockPos(x, y, z));

                // Matching is by code-path substring, so any variant whose path contains this
                // fragment is removed after AttemptBlockConsumption has been called for it.
                if (block.Code.Path.Contains("elementalcrystals-rust-large-") == true)
                {
                    blockaccessorIn.SetBlock(0, new BlockPos(x, y, z));
                    blockaccessorIn.MarkBlockDirty(new BlockPos(x, y, z));
                    blockaccessorIn.RemoveBlockLight(block.LightHsv,new BlockPos(x, y, z));
                    blockaccessorIn.TriggerNeighbourBlockUpdate(new BlockPos(x, y, z));
                    blockaccessorIn.MarkBlockModified(new BlockPos(x, y, z));
                    
                    RunSpellEffectBlockPos(playerIn.World, new BlockPos(x, y, z).Add(0, 0, 0), 1f,
                        EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
                }
                
                
                
                // Both fragments must appear in the path. Besides turning the position to air,
                // this branch also removes the block entity at that position and marks it dirty.
                if (block.Code.Path.Contains("magicstationancient") && block.Code.Path.Contains("-inert-") == true)
                {
                    blockaccessorIn.SetBlock(0, new BlockPos(x, y, z));
                    blockaccessorIn.MarkBlockDirty(new BlockPos(x, y, z));
                    blockaccessorIn.RemoveBlockLight(block.LightHsv,new BlockPos(x, y, z));
                    blockaccessorIn.TriggerNeighbourBlockUpdate(new BlockPos(x, y, z));
                    blockaccessorIn.MarkBlockModified(new BlockPos(x, y, z));
                    blockaccessorIn.RemoveBlockEntity(new BlockPos(x, y, z));
                    blockaccessorIn.MarkBlockEntityDirty(new BlockPos(x, y, z));
                    
                    RunSpellEffectBlockPos(playerIn.World, new BlockPos(x, y, z).Add(0, 0, 0), 1f,
                        EParticleSpellEffects.worldmagicblockeffectmagicrune.ToString());
                }
            });
    }


    
}
