/*
 * Turns a frame block into one of two finished blocks, depending on what the player right-clicks
 * it with. A fired bowl makes the server consume one bowl at once and replace the frame with a
 * heating-rack frame. A hold with at least four rope, for the hold duration, consumes four rope
 * and replaces the frame with a sawhorse. Both paths find the frame centre, read its facing, clear
 * the centre and the block one step along that facing, and then place the new block at the centre.
 * A shared progress bar tracks the rope hold and is cleared on each exit.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public class BlockSawhorseFrame : Block
    {
        /// <summary>
        /// Rope count the held stack must have at start, at every step and at stop, and also the
        /// amount taken when the bind completes.
        /// </summary>
        private const int RequiredRope = 4;
        /// <summary>
        /// Seconds the rope hold must last; stop accepts anything from 2.9 s up because of its 0.1
        /// s tolerance.
        /// </summary>
        private const float HoldDuration = 3f;

        /// <summary>
        /// Millisecond TickCount64 deadline, set 300 ms after a completed bind; rope starts before
        /// it are refused.
        /// </summary>
        private long _suppressStartUntilMs;
        private readonly HeldInteractionProgressBar _progress = new HeldInteractionProgressBar();

        /// <summary>
        /// The bowl branch finishes in this single call, while the rope branch only checks the
        /// preconditions and lets step and stop do the work.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var heldStack = slot?.Itemstack;
            var path = heldStack?.Collectible?.Code?.Path;

            // Matches codes such as "bowl-fire-fired"; any other held item falls through to the
            // rope checks.
            if (!string.IsNullOrEmpty(path) && path.StartsWith("bowl-") && path.EndsWith("-fired"))
            {
                // Only the server changes the world, and the client just plays the animation and
                // returns true.
                if (world.Side == EnumAppSide.Server)
                {
                    var be = world.BlockAccessor.GetBlock(blockSel.Position);
                    var centerPos = blockSel.Position;
                    // If the clicked block isn't the frame, the first horizontal neighbour whose
                    // code starts with "sawhorseframe" becomes the centre; if none matches, the
                    // clicked position and block are kept.
                    if (!be.Code.Path.StartsWith("sawhorseframe"))
                    {
                        foreach (var facing in BlockFacing.HORIZONTALS)
                        {
                            var tryPos = blockSel.Position.AddCopy(facing);
                            if (world.BlockAccessor.GetBlock(tryPos).Code.Path.StartsWith("sawhorseframe"))
                            {
                                centerPos = tryPos;
                                be = world.BlockAccessor.GetBlock(tryPos);
                                break;
                            }
                        }
                    }
                    // Facing comes from the "side" variant when present, otherwise from the
                    // opposite of the direction the player faces.
                    var side = be.Variant.ContainsKey("side")
                        ? BlockFacing.FromCode(be.Variant["side"])
                        : BlockFacing.HorizontalFromAngle(byPlayer.Entity.Pos.Yaw).Opposite;

                    var p = path.Split('-');
                    // "bowl-fire-fired" splits into three parts, giving kind "fire"; "bowl-fired"
                    // splits into two, so kind falls back to "fire".
                    var kind = p.Length >= 3 ? p[1] : "fire";

                    // Requests e.g. "loggingmod:heatingrackframe-fire-east", then the north
                    // variant of the same kind.
                    var block = world.GetBlock(new AssetLocation("loggingmod:heatingrackframe-" + kind + "-" + side.Code)) ??
                                world.GetBlock(new AssetLocation("loggingmod:heatingrackframe-" + kind + "-north"));
                    // Returning here leaves the bowl unconsumed.
                    if (block == null || block.Id == 0) return false;

                    slot.TakeOut(1);
                    slot.MarkDirty();

                    // The second part of the frame sits one block from the centre along the side.
                    // "north" maps to -Z and "south" to +Z, and any other code is treated as
                    // north.
                    var topPos = side.Code switch
                    {
                        "north" => centerPos.AddCopy(0, 0, -1),
                        "south" => centerPos.AddCopy(0, 0, 1),
                        "east" => centerPos.AddCopy(1, 0, 0),
                        "west" => centerPos.AddCopy(-1, 0, 0),
                        _ => centerPos.AddCopy(0, 0, -1),
                    };

                    // Both frame cells are set to air first, so the new block is placed into an
                    // empty centre.
                    world.BlockAccessor.SetBlock(0, topPos);
                    world.BlockAccessor.SetBlock(0, centerPos);
                    block.DoPlaceBlock(world, byPlayer, new BlockSelection { Position = centerPos.Copy(), Face = BlockFacing.UP }, null);

                    world.PlaySoundAt(new AssetLocation("sounds/block/clay"), centerPos, 0, byPlayer);
                }

                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
                return true;
            }

            // Inside the 300 ms window after a completed bind, a new rope start is refused without
            // touching the progress bar.
            if (System.Environment.TickCount64 < _suppressStartUntilMs) return false;
            if (string.IsNullOrEmpty(path) || !path.Contains("rope"))
            {
                _progress.Clear(world);
                return false;
            }
            if (heldStack.StackSize < RequiredRope)
            {
                _progress.Clear(world);
                return false;
            }

            // Returning true begins the held interaction that step then advances.
            return true;
        }

        /// <summary>
        /// Re-checks rope and count on every tick, so switching items or dropping below four rope
        /// ends the hold.
        /// </summary>
        public override bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            var path = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible?.Code?.Path;
            if (string.IsNullOrEmpty(path) || !path.Contains("rope")) return false;
            if (byPlayer.InventoryManager.ActiveHotbarSlot.StackSize < RequiredRope) return false;

            if (byPlayer.Entity.World.Side == EnumAppSide.Client)
                (byPlayer as IClientPlayer)?.TriggerFpAnimation(EnumHandInteract.HeldItemInteract);

            // Once the hold reaches three seconds, the bar is cleared and false ends the hold.
            _progress.Update(world, secondsUsed, HoldDuration);
            if (secondsUsed >= HoldDuration)
            {
                _progress.Clear(world);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the bar and allows the cancel.
        /// </summary>
        public override bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason)
        {
            _progress.Clear(world);
            return true;
        }

        public override void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            _progress.Clear(world);

            // A release before 2.9 s only clears the bar and changes nothing.
            if (secondsUsed < HoldDuration - 0.1f) return;

            // Set on both sides before the server-only part, so the client-side start check also
            // observes the pause.
            _suppressStartUntilMs = System.Environment.TickCount64 + 300;

            if (world.Side != EnumAppSide.Server) return;
            var slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var heldStack = slot?.Itemstack;
            var path = heldStack?.Collectible?.Code?.Path;
            // Rope and count are checked again here, because the slot may have changed since the
            // last step.
            if (string.IsNullOrEmpty(path) || !path.Contains("rope")) return;
            if (heldStack == null || heldStack.StackSize < RequiredRope) return;

            // Same centre search and facing choice as the bowl branch.
            var block = world.BlockAccessor.GetBlock(blockSel.Position);
            var pos = blockSel.Position;
            if (!block.Code.Path.StartsWith("sawhorseframe"))
            {
                foreach (var facing in BlockFacing.HORIZONTALS)
                {
                    var tryPos = blockSel.Position.AddCopy(facing);
                    if (world.BlockAccessor.GetBlock(tryPos).Code.Path.StartsWith("sawhorseframe"))
                    {
                        pos = tryPos;
                        block = world.BlockAccessor.GetBlock(tryPos);
                        break;
                    }
                }
            }
            var side = block.Variant.ContainsKey("side")
                ? BlockFacing.FromCode(block.Variant["side"])
                : BlockFacing.HorizontalFromAngle(byPlayer.Entity.Pos.Yaw).Opposite;

            // Falls back to the north sawhorse; if neither exists, no rope is taken.
            var sawhorseBlock = world.GetBlock(new AssetLocation("loggingmod:sawhorse-" + side.Code))
                ?? world.GetBlock(new AssetLocation("loggingmod:sawhorse-north"));
            if (sawhorseBlock == null || sawhorseBlock.Id == 0) return;

            // Takes exactly four rope, not the whole stack.
            slot.TakeOut(RequiredRope);
            slot.MarkDirty();

            var topPos = side.Code switch
            {
                "north" => pos.AddCopy(0, 0, -1),
                "south" => pos.AddCopy(0, 0, 1),
                "east" => pos.AddCopy(1, 0, 0),
                "west" => pos.AddCopy(-1, 0, 0),
                _ => pos.AddCopy(0, 0, -1),
            };

            world.BlockAccessor.SetBlock(0, topPos);
            world.BlockAccessor.SetBlock(0, pos);
            sawhorseBlock.DoPlaceBlock(world, byPlayer, new BlockSelection { Position = pos.Copy(), Face = BlockFacing.UP }, null);

            world.PlaySoundAt(new AssetLocation("sounds/block/wood"), pos, 0, byPlayer);
        }

        /// <summary>
        /// Breaking the frame always drops 18 sticks, or nothing if the stick item can't be found.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            var stick = world.GetItem(new AssetLocation("game:stick"));
            if (stick is null) return System.Array.Empty<ItemStack>();
            return new[] { new ItemStack(stick, 18) };
        }

        /// <summary>
        /// Hints show four rope for binding and a fire-kind fired bowl for the heating rack.
        /// </summary>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-sawhorseframe-bind",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new[] { new ItemStack(world.GetItem(new AssetLocation("game:rope")), 4) },
                },
                new WorldInteraction
                {
                    ActionLangCode = "loggingmod:wi-sawhorseframe-bowl",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = new[] { new ItemStack(world.GetBlock(new AssetLocation("game:bowl-fire-fired")), 1) },
                },
            };
        }
    }
}
