/*
 * Handles placement and removal of a frame block for a gate multiblock. When one is placed on the
 * server, the code looks for a 3-wide, 4-tall frame of blocks whose code path contains
 * "blockoesoterica2", in each of two vertical planes around the placed block. On a match it puts a
 * grailgate block in the upper cell of the opening and passes it the frame's corner and axis,
 * retrying once after 50 ms if the block entity is not yet present. When a block is removed, it
 * scans the surrounding box for grailgate blocks and clears any whose entity reports a broken
 * frame, or which has no entity.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;

namespace Esoterica
{
    public class BlockoEsotericaGrail : Block
    {
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);
            
            if (world.Side == EnumAppSide.Server)
            {
                // Check for Grail Gate pattern around the placed block
                CheckAndActivateGrailGate(world, blockPos);
            }
        }

        private void CheckAndActivateGrailGate(IWorldAccessor world, BlockPos placedPos)
        {
            // The Z-labelled pass varies candidate corners along X, and the X-labelled pass varies
            // them along Z. Each pass stops at its own first match, so both orientations can
            // activate from one placement.
            CheckGrailGateOrientation(world, placedPos, EnumAxis.Z);
            CheckGrailGateOrientation(world, placedPos, EnumAxis.X);
        }

        private void CheckGrailGateOrientation(IWorldAccessor world, BlockPos placedPos, EnumAxis axis)
        {
            // Check multiple positions where this block could be part of a gate pattern
            for (int offset = -2; offset <= 2; offset++)
            {
                // Tries 5 horizontal offsets by 4 vertical offsets, which is 20 candidate lower
                // corners per axis. A dy of -3 to 0 places the new block anywhere from the top row
                // to the bottom row of the frame.
                for (int dy = -3; dy <= 0; dy++)
                {
                    BlockPos checkPos = axis == EnumAxis.Z ? placedPos.AddCopy(offset, dy, 0) : placedPos.AddCopy(0, dy, offset);
                    
                    // Check if this position has a valid Grail Gate pattern
                    if (IsValidGrailGateFrame(world, checkPos, axis))
                    {
                        ActivateGrailGate(world, checkPos, axis);
                        // Only the first valid corner found in this orientation is activated.
                        return;
                    }
                }
            }
        }

        private bool IsValidGrailGateFrame(IWorldAccessor world, BlockPos corner, EnumAxis axis)
        {
            // Check for the Grail Gate pattern: 3 wide, 4 tall frame with a 1x2 opening
            // Pattern details:
            // Layers 0 and 3 (bottom and top): all blockoesoterica2
            // Layers 1,2 (middle): only first and last blocks (x=0, x=2) are blockoesoterica2, middle empty
            
            for (int layer = 0; layer < 4; layer++) // 4 layers (y=0 to y=3)
            {
                for (int x = 0; x < 3; x++) // 3 blocks wide
                {
                    BlockPos checkPos = axis == EnumAxis.Z ? corner.AddCopy(x, layer, 0) : corner.AddCopy(0, layer, x);
                    
                    Block block = world.BlockAccessor.GetBlock(checkPos);
                    
                    // Frame cells are the bottom and top rows and the two side columns. For
                    // example, layer 1, x=1 and layer 2, x=1 form the 1 by 2 opening, while layer
                    // 3, x=1 must be frame.
                    bool shouldBeFrame = layer == 0 || layer == 3 || x == 0 || x == 2;
                    
                    if (shouldBeFrame)
                    {
                        // Should be blockoesoterica2
                        if (block?.Code?.Path?.Contains("blockoesoterica2") != true)
                        {
                            return false;
                        }
                    }
                    else if (block != null && block.BlockId != 0 && block.Code?.Path != "air")
                    {
                        return false; // Opening must be empty
                    }
                }
            }
            
            return true;
        }

        private void ActivateGrailGate(IWorldAccessor world, BlockPos corner, EnumAxis axis)
        {
            world.Logger.Debug($"Attempting to activate Grail Gate at {corner}, axis: {axis}");
            
            // Resolving the block by code fails if that asset is not registered, in which case
            // nothing is placed.
            Block grailGateBlock = world.GetBlock(new AssetLocation("esoterica:grailgate"));
            
            if (grailGateBlock == null)
            {
                world.Logger.Error("Could not find grailgate block (esoterica:grailgate)! Aborting activation.");
                return;
            }
            
            // Place the grail gate block in the upper opening position
            BlockPos gateBlockPos = axis == EnumAxis.Z ? corner.AddCopy(1, 2, 0) : corner.AddCopy(0, 2, 1);
            world.BlockAccessor.SetBlock(grailGateBlock.BlockId, gateBlockPos);
            // Marks the position dirty so clients re-render the newly placed gate.
            world.BlockAccessor.MarkBlockDirty(gateBlockPos, null);
                
            // Activate the block entity
            if (world.BlockAccessor.GetBlockEntity(gateBlockPos) is BlockEntityGrailGate grailGateEntity)
            {
                grailGateEntity.SetGateData(corner.Copy(), axis);
                world.Logger.Debug($"Set grail gate data immediately for BE at {gateBlockPos}");
            }
            else
            {
                world.Logger.Warning($"BlockEntityGrailGate was null at {gateBlockPos}, scheduling delayed setter.");
                // A copy of the position is captured so the callback keeps its own position. The
                // corner is copied again inside the callback when handed to the entity.
                BlockPos capturedPos = gateBlockPos.Copy();
                // Retries once after 50 milliseconds. Exceptions are caught and logged so a
                // failure does not propagate out of the callback.
                world.Api.Event.RegisterCallback((float dt) =>
                {
                    try
                    {
                        if (world.BlockAccessor.GetBlockEntity(capturedPos) is BlockEntityGrailGate delayedEntity)
                        {
                            delayedEntity.SetGateData(corner.Copy(), axis);
                            world.Logger.Debug($"Delayed: Set grail gate data for BE at {capturedPos}");
                        }
                        else
                        {
                            world.Logger.Warning($"Delayed: still no BlockEntityGrailGate at {capturedPos}");
                        }
                    }
                    catch (Exception ex)
                    {
                        world.Logger.Error("Exception in delayed grail gate BE setter: " + ex);
                    }
                }, 50);
            }
            
            world.Logger.Debug($"Activated Grail Gate at {corner} (axis {axis})");
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            base.OnBlockRemoved(world, pos);
            
            if (world.Side == EnumAppSide.Server)
            {
                // Check if any nearby grail gates need to be deactivated
                DeactivateNearbyGrailGates(world, pos);
            }
        }

        /// <summary>
        /// Scans a 7 by 9 by 7 box, which is 441 positions. The box covers any gate whose 3-wide,
        /// 4-tall frame could include the removed block.
        /// </summary>
        private void DeactivateNearbyGrailGates(IWorldAccessor world, BlockPos removedPos)
        {
            // Check a wider area for grail gates that might be affected
            for (int dx = -3; dx <= 3; dx++)
            {
                for (int dy = -4; dy <= 4; dy++)
                {
                    for (int dz = -3; dz <= 3; dz++)
                    {
                        BlockPos checkPos = removedPos.AddCopy(dx, dy, dz);
                        Block block = world.BlockAccessor.GetBlock(checkPos);
                        
                        // This is an exact match on the full domain-qualified code, unlike the
                        // substring test used for frame blocks.
                        if (block?.Code?.ToString() == "esoterica:grailgate")
                        {
                            BlockEntity blockEntity = world.BlockAccessor.GetBlockEntity(checkPos);
                            // Whether the frame is still intact is decided by the gate's own
                            // entity from the data it was given at activation.
                            if (blockEntity is BlockEntityGrailGate grailGateEntity)
                            {
                                // Check if the gate frame is still intact
                                if (!grailGateEntity.IsGateFrameIntact(world))
                                {
                                    // Remove the grail gate block since its frame was destroyed
                                    world.Logger.Debug($"Frame broken! Removing grail gate block at {checkPos}");
                                    // Block id 0 replaces the gate with air.
                                    world.BlockAccessor.SetBlock(0, checkPos); // Set to air
                                    world.BlockAccessor.MarkBlockDirty(checkPos, null);
                                    
                                    // Create destruction particles
                                    world.SpawnCubeParticles(checkPos, checkPos.ToVec3d().Add(0.5, 0.5, 0.5), 
                                        1f, 16, 1f, null, null);
                                }
                            }
                            else
                            {
                                // If there's a grail gate block but no block entity, remove it (it's orphaned)
                                world.Logger.Debug($"Grail gate block without entity at {checkPos}, removing");
                                // A grailgate block with no matching entity is cleared without the
                                // particle burst used for broken frames.
                                world.BlockAccessor.SetBlock(0, checkPos);
                                world.BlockAccessor.MarkBlockDirty(checkPos, null);
                            }
                        }
                    }
                }
            }
        }
    }
}
