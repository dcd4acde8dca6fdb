/*
 * Turns a 3-wide by 4-tall frame of blocks whose code path contains "blockoesoterica" into a
 * portal, and clears portal blocks when the frame breaks. On the server, placing this block
 * searches nearby candidate corners along the Z axis and then the X axis. The first corner whose
 * frame validates gets its two interior cells filled with esoterica:mansusportal, and each of
 * those gets the corner and axis through its block entity. Removing this block scans the
 * surrounding area and clears portal blocks whose block entity reports a broken frame, or that
 * have no block entity.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Esoterica
{
    public class BlockoEsotericaKnock : Block
    {
        public override void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack? byItemStack = null)
        {
            base.OnBlockPlaced(world, blockPos, byItemStack);

            if (world.Side == EnumAppSide.Server)
            {
                CheckAndActivatePortal(world, blockPos);
            }
        }

        private void CheckAndActivatePortal(IWorldAccessor world, BlockPos placedPos)
        {
            // Both axes are tried independently, so matching frames in each orientation can both
            // activate from one placement.
            CheckPortalOrientation(world, placedPos, EnumAxis.Z);
            CheckPortalOrientation(world, placedPos, EnumAxis.X);
        }

        private void CheckPortalOrientation(IWorldAccessor world, BlockPos pos, EnumAxis axis)
        {
            // Each (wOffset, hOffset) pair is a candidate bottom corner; placing the frame's
            // top-left block on the Z axis is found at wOffset 0, hOffset -3, giving corner = pos
            // + (0, -3, 0).
            for (int wOffset = -2; wOffset <= 2; wOffset++)
            {
                for (int hOffset = -3; hOffset <= 0; hOffset++)
                {
                    BlockPos corner = axis == EnumAxis.Z
                        ? pos.AddCopy(wOffset, hOffset, 0)
                        : pos.AddCopy(0, hOffset, wOffset);

                    if (IsValidPortalFrame(world, corner, axis))
                    {
                        ActivatePortal(world, corner, axis);
                        // Stops at the first valid corner, so a frame is activated only once for
                        // this axis.
                        return;
                    }
                }
            }
        }

        private bool IsValidPortalFrame(IWorldAccessor world, BlockPos corner, EnumAxis axis)
        {
            for (int h = 0; h < 4; h++)
            {
                for (int w = 0; w < 3; w++)
                {
                    BlockPos checkPos = axis == EnumAxis.Z
                        ? corner.AddCopy(w, h, 0)
                        : corner.AddCopy(0, h, w);

                    Block block = world.BlockAccessor.GetBlock(checkPos);
                    // Cells on the outer rows (h 0 and 3) or outer columns (w 0 and 2) form the
                    // frame; the only remaining cells are (w 1, h 1) and (w 1, h 2), the interior.
                    bool isFrame = h == 0 || h == 3 || w == 0 || w == 2;

                    if (isFrame)
                    {
                        // MUST be knock block
                        if (block?.Code?.Path?.Contains("blockoesoterica") != true)
                        {
                            return false;
                        }
                    }
                    else if (h == 1 && w == 1) // BOTTOM MIDDLE
                    {
                        // Must be air
                        if (block != null && block.BlockId != 0 && block.Code?.Path != "air")
                        {
                            // An interior cell counts as empty when the block is null, has id 0,
                            // or has code path "air"; any other block there rejects this corner.
                            return false;
                        }
                    }
                    else if (h == 2 && w == 1) // TOP MIDDLE
                    {
                        // Must be air
                        if (block != null && block.BlockId != 0 && block.Code?.Path != "air")
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }


        private void ActivatePortal(IWorldAccessor world, BlockPos corner, EnumAxis axis)
        {
            world.Logger.Debug($"Attempting to activate portal at {corner}, axis: {axis}");

            // When the portal block code does not resolve, activation stops before any cell is
            // changed.
            Block portalBlock = world.GetBlock(new AssetLocation("esoterica:mansusportal"));
            if (portalBlock == null)
            {
                world.Logger.Error("Could not find mansusportal block (esoterica:mansusportal)! Aborting activation.");
                return;
            }

            // Fill the interior only: the middle column, h ∈ {1,2}
            for (int h = 1; h < 3; h++)
            {
                // The interior cells sit one step in from the corner along the frame axis, at
                // heights 1 and 2.
                BlockPos fillPos = axis == EnumAxis.Z
                    ? corner.AddCopy(1, h, 0)
                    : corner.AddCopy(0, h, 1);

                // Place the portal block immediately
                world.BlockAccessor.SetBlock(portalBlock.BlockId, fillPos);
                world.BlockAccessor.MarkBlockDirty(fillPos, null);

                // Try to set the block entity data now, but if it doesn't exist yet,
                // schedule a delayed attempt (server main thread will process callbacks).
                BlockEntityMansusPortal? be = world.BlockAccessor.GetBlockEntity(fillPos) as BlockEntityMansusPortal;
                if (be != null)
                {
                    // A fresh copy of the corner is stored, so the block entity gets its own
                    // BlockPos instance rather than the one used by the search.
                    be.SetPortalData(corner.Copy(), axis);
                    world.Logger.Debug($"Set portal data immediately for BE at {fillPos}");
                }
                else
                {
                    // When the block entity is not there yet, one retry is registered for 50 ms
                    // later; if it is still missing then, only a warning is logged, and any
                    // exception is logged rather than escaping the callback.
                    world.Logger.Warning($"BlockEntityMansusPortal was null at {fillPos}, scheduling delayed setter.");
                    // Capture values for the delayed callback
                    BlockPos capturedPos = fillPos.Copy();

                    // Delay of 50ms gives the server a chance to create the block entity.
                    world.Api.Event.RegisterCallback(_ =>
                    {
                        try
                        {
                            BlockEntityMansusPortal? beRetry = world.BlockAccessor.GetBlockEntity(capturedPos) as BlockEntityMansusPortal;
                            if (beRetry != null)
                            {
                                beRetry.SetPortalData(corner.Copy(), axis);
                                world.Logger.Debug($"Delayed: Set portal data for BE at {capturedPos}");
                            }
                            else
                            {
                                world.Logger.Warning($"Delayed: still no BlockEntityMansusPortal at {capturedPos}");
                            }
                        }
                        catch (System.Exception ex)
                        {
                            world.Logger.Error("Exception in delayed portal BE setter: " + ex);
                        }
                    }, 50);
                }
            }

            world.Logger.Debug($"Activated Mansus portal at {corner} (axis {axis})");
        }

        public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            base.OnBlockRemoved(world, pos);

            if (world.Side == EnumAppSide.Server)
            {
                DeactivateNearbyPortals(world, pos);
            }
        }

        private void DeactivateNearbyPortals(IWorldAccessor world, BlockPos pos)
        {
            // Check wider radius for potential portal blocks.
            const int searchRadius = 3;
            // The scan covers x and z from -3 to 3 and y from -4 to 4 around the removed block, 7
            // × 9 × 7 = 441 cells.
            for (int x = -searchRadius; x <= searchRadius; x++)
            {
                for (int y = -searchRadius - 1; y <= searchRadius + 1; y++)
                {
                    for (int z = -searchRadius; z <= searchRadius; z++)
                    {
                        BlockPos checkPos = pos.AddCopy(x, y, z);
                        Block block = world.BlockAccessor.GetBlock(checkPos);

                        // Portal blocks are matched by their full code string, with the domain
                        // included.
                        if (block?.Code?.ToString() == "esoterica:mansusportal")
                        {
                            BlockEntityMansusPortal? be = world.BlockAccessor.GetBlockEntity(checkPos) as BlockEntityMansusPortal;
                            if (be != null)
                            {
                                // The block entity decides whether its frame still stands; a
                                // portal cell is removed only when it reports the frame broken.
                                if (!be.IsPortalFrameIntact(world))
                                {
                                    world.Logger.Debug($"Frame broken! Removing portal block at {checkPos}");
                                    world.BlockAccessor.SetBlock(0, checkPos); // air
                                    world.BlockAccessor.MarkBlockDirty(checkPos, null);

                                    // Cube particles at the cell centre mark where the portal
                                    // block was removed.
                                    world.SpawnCubeParticles(
                                        checkPos,
                                        checkPos.ToVec3d().Add(0.5, 0.5, 0.5),
                                        1f, 16, 1f
                                    );
                                }
                            }
                            else
                            {
                                // If there's no block entity, remove the block anyway.
                                world.Logger.Debug($"Portal block without entity at {checkPos}, removing");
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
