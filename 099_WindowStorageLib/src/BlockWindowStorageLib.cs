/*
 * Implements a storage block that can be stacked several blocks tall, with item slots and openable
 * panes, and whose stored items can be rotated and offset in depth. Placement, breaking and
 * interaction walk the stack through the "placeWith" and "pairedWith" block attributes. Placement
 * first checks that the whole stack fits above, then places every part in its "closed" state,
 * facing the player. Breaking removes the rest of the stack. Interaction on a block marked
 * "pairedWith" below is handed to the block below it, so all slot, pane, rotation and depth state
 * is read and changed through that block's BEWindowStorageLib entity.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AttributeRenderingLibrary;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace WindowStorageLib
{
#region #Block
public class BlockWindowStorageLib : Block, IMultiblockOffset
{
  /// <summary>
  /// Reports that each selection box is picked separately rather than the block as one box.
  /// </summary>
  public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos) {
    return true; // required for selecting individual item slots
  }
  
  //Called when attempting to place
  public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode) {

    // --- Pre-validate: check all upper blocks can fit BEFORE placing the bottom block ---
    string prePlaceWith = Attributes?["placeWith"].AsString(null);
    // Follows the placeWith chain upward one block per step and fails before anything is placed if
    // any variant is unknown or any position above is occupied by a block that the next part
    // cannot replace.
    if (prePlaceWith != null) {
      BlockPos checkPos = blockSel.Position;
      string checkVariant = prePlaceWith;
      while (checkVariant != null) {
        Block checkBlock = world.GetBlock(new AssetLocation(checkVariant));
        if (checkBlock == null) { failureCode = "nosuchblock"; return false; }
        BlockPos abovePos = checkPos.UpCopy(1);
        if (!world.BlockAccessor.GetBlock(abovePos).IsReplacableBy(checkBlock)) {
          failureCode = "notenoughroom";
          return false;
        }
        checkPos = abovePos;
        checkVariant = checkBlock.Attributes?["placeWith"].AsString(null);
      }
    }

    // If this block is not the closed variant, the closed variant does the placing instead, with
    // the held stack's attributes merged in, so the code below only runs for the closed variant.
    Block blockToBePlaced = world.GetBlock(CodeWithVariant("state", "closed"));
    ItemStack placeStack = itemstack;
    if (blockToBePlaced != null && blockToBePlaced != this) {
      placeStack = new ItemStack(blockToBePlaced, 1);
      if (itemstack?.Attributes != null) {
        placeStack.Attributes.MergeTree(itemstack.Attributes);
      }
      return blockToBePlaced.TryPlaceBlock(world, byPlayer, placeStack, blockSel, ref failureCode);
    }

    // Normal placement
    bool result = base.TryPlaceBlock(world, byPlayer, placeStack, blockSel, ref failureCode);

    // Initialize rotation if we just placed the "closed" version
    if (result) {
      // The rotation setup only runs when the placed block has a BEWindowStorageLib entity;
      // otherwise the blocks above are not placed either.
      var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEWindowStorageLib;
      if (be != null) {
        // Get the block position that was actually selected
        BlockPos selectedPos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;

        // Calculate rotation to face the player
        double dx = byPlayer.Entity.Pos.X - (selectedPos.X + blockSel.HitPosition.X);
        // The direction is measured from the hit point on the selected block to the player, on the
        // horizontal plane only.
        double dz = byPlayer.Entity.Pos.Z - (selectedPos.Z + blockSel.HitPosition.Z);
        float angleRad = (float)Math.Atan2(dx, dz);

        // Snaps the angle to the nearest quarter turn, for example atan2 giving 1.0 rad: 1.0 /
        // (π/2) ≈ 0.64, which rounds to 1 and gives π/2.
        float meshangleRad = (float)Math.Round(angleRad / (float)(Math.PI / 2)) * (float)(Math.PI / 2f);

        // Align the rotation to 90-degree increments, i.e. facing north/south/east/west
        be.MeshAngleRad = meshangleRad;
        // Clearing the cached mesh makes the entity rebuild it with the new angle.
        be.blockMesh = null; // Force mesh regeneration
        // The rotatable behaviour, if present, gets the same angle so both agree on the facing.
        BEBehaviorRotatablePlaceable rotatable = world.BlockAccessor.GetBlockEntity(blockSel.Position)?.GetBehavior<BEBehaviorRotatablePlaceable>();
        if (rotatable != null) {
          rotatable.MeshAngleRad = meshangleRad;
        }

        // Clients only mark the block for redraw; the server runs the angle initialisation.
        if (world.Side == EnumAppSide.Client) {
          be.MarkDirty(true); // For client-side visuals
        } else {
          be.InitializeWithAngle();
        }

        // Places each part of the placeWith chain one block higher than the last, in its closed
        // state if one exists. This overwrites what is there, which the pre-check above allowed.
        if (prePlaceWith != null) {
          BlockPos upperPos = blockSel.Position;
          string upperVariant = prePlaceWith;
          while (upperVariant != null) {
            Block upperBlock = world.GetBlock(new AssetLocation(upperVariant));
            if (upperBlock == null) break;
            BlockPos upperPlace = upperPos.UpCopy(1);
            Block closedUpper = world.GetBlock(upperBlock.CodeWithVariant("state", "closed")) ?? upperBlock;

            world.BlockAccessor.SetBlock(closedUpper.BlockId, upperPlace);
            var upperBE = world.BlockAccessor.GetBlockEntity(upperPlace) as BEWindowStorageLib;
            if (upperBE != null) {
              upperBE.MeshAngleRad = meshangleRad;
              upperBE.blockMesh = null;
              // Copy attributes so the closed upper block matches the bottom block's wood/metal/facing
              var upperSTA = upperBE.GetBehavior<BlockEntityBehaviorShapeTexturesFromAttributes>();
              // Copies the bottom block's shape and texture attributes to each upper part through
              // a temporary tree so that the parts look alike.
              var bottomSTA = be.GetBehavior<BlockEntityBehaviorShapeTexturesFromAttributes>();
              if (upperSTA != null && bottomSTA != null) {
                var attrs = new TreeAttribute();
                bottomSTA.ToTreeAttributes(attrs);
                upperSTA.FromTreeAttributes(attrs, world);
              }
              if (world.Side == EnumAppSide.Client) {
                upperBE.MarkDirty(true);
              } else {
                upperBE.InitializeWithAngle();
              }
            }
            // Stops when a part has no placeWith or its variant cannot be found.
            upperPos = upperPlace;
            upperVariant = upperBlock.Attributes?["placeWith"].AsString(null);
          }
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Removes the other parts of a stacked block before this block is broken normally.
  /// </summary>
  public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) {
    string placeWith = Attributes?["placeWith"].AsString(null);
    string pairedWith = Attributes?["pairedWith"].AsString(null);

    // Break all blocks up
    if (placeWith != null) {
      // Clears blocks upward while they are BlockWindowStorageLib, stopping after the first one
      // that has no placeWith of its own.
      BlockPos checkPos = pos.UpCopy(1);
      while (world.BlockAccessor.GetBlock(checkPos) is BlockWindowStorageLib upperBlock) {
        string upperPlaceWith = upperBlock?.Attributes?["placeWith"].AsString(null);
        world.BlockAccessor.SetBlock(0, checkPos);
        world.BlockAccessor.RemoveBlockEntity(checkPos);
        world.BlockAccessor.TriggerNeighbourBlockUpdate(checkPos);
        if (upperPlaceWith == null) {
          break;
        }
        checkPos = checkPos.UpCopy(1);
      }
    }

    // Break all blocks down
    if (pairedWith == "below") {
      // Walks downward through every part marked pairedWith "below". Those parts are removed
      // without drops, because their GetDrops returns nothing.
      BlockPos checkPos = pos.DownCopy(1);

      while (world.BlockAccessor.GetBlock(checkPos) is BlockWindowStorageLib lowerBlock) {
        
        string lowerPairWith = lowerBlock?.Attributes?["pairedWith"].AsString(null);

        // A block without pairedWith ends the downward chain. Its drops are spawned here by hand
        // before it is cleared, since SetBlock(0) does not drop anything.
        bool stop = lowerPairWith == null;

        if (stop) {
          // If the current block is broke, drop the items insides and break the block, after which we're done.
          var drops = lowerBlock.GetDrops(world, checkPos, byPlayer, dropQuantityMultiplier);
          if (drops != null) {
            foreach (var drop in drops)
              world.SpawnItemEntity(drop, checkPos.ToVec3d().Add(0.5, 0.5, 0.5));
          }
          // Break the block without drops (already handled above) and remove the block entity
          world.BlockAccessor.SetBlock(0, checkPos);
          world.BlockAccessor.RemoveBlockEntity(checkPos);
          world.BlockAccessor.TriggerNeighbourBlockUpdate(checkPos);
          break;
        }
        // Break the block and remove the block entity, then check the next block down
        world.BlockAccessor.SetBlock(0, checkPos);
        world.BlockAccessor.RemoveBlockEntity(checkPos);
        world.BlockAccessor.TriggerNeighbourBlockUpdate(checkPos);

        checkPos = checkPos.DownCopy(1);
      }
    }

    // Finally call the base implementation to handle the broken block and its entity
    base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
  }

  /// <summary>
  /// Selection and collision boxes come from the entity and are turned by the stored mesh angle;
  /// without an entity the block's own boxes are used.
  /// </summary>
  public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos) {
    BEWindowStorageLib be = blockAccessor.GetBlockEntity(pos) as BEWindowStorageLib;
    if (be != null)
      return RotateBoxes(be.GetSelectionBoxes(), be.MeshAngleRad);
    return base.GetSelectionBoxes(blockAccessor, pos);
  }

  public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) {
    BEWindowStorageLib be = blockAccessor.GetBlockEntity(pos) as BEWindowStorageLib;
    if (be != null)
      return RotateBoxes(be.GetCollisionBoxes(), be.MeshAngleRad);
    return base.GetCollisionBoxes(blockAccessor, pos);
  }

  /// <summary>
  /// Rotates each box about the vertical axis through the block's horizontal centre (0.5, 0, 0.5),
  /// converting radians to degrees. A null array gives an empty one.
  /// </summary>
  private Cuboidf[] RotateBoxes(Cuboidf[] boxes, float angleRad) {
    if (boxes == null) return Array.Empty<Cuboidf>();
    var rotated = new Cuboidf[boxes.Length];
    for (int i = 0; i < boxes.Length; i++)
      rotated[i] = boxes[i].RotatedCopy(0, angleRad * GameMath.RAD2DEG, 0, new Vec3d(0.5, 0, 0.5));
    return rotated;
  }

  
  /// <summary>
  /// Chooses an action from the box clicked and the keys held. A box index at or above the slot
  /// count is a pane, a wrench without sneak rotates an item, and sneak together with ctrl cycles
  /// the stagger mode. Ctrl alone or sneak alone only act in the Random or FineTune modes; every
  /// other case falls through to taking or placing items.
  /// </summary>
  public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) {
    // Check if this is the lower part of a two-block window
    // If it is, delegate to the upper block's entity (where all data is stored)
    if (Attributes?["pairedWith"].AsString(null) == "below") {
      // Find upper block and get its entity
      BlockPos upperPos = blockSel.Position.DownCopy(1);
      // Skip past any intermediate window/door blocks
      while (world.BlockAccessor.GetBlock(upperPos) is BlockWindowStorageLib aboveBlock && 
               aboveBlock.Attributes?["pairedWith"].AsString(null) == "below") {
        // Walks downward past every block marked pairedWith "below" until it reaches the block
        // that holds the entity.
        upperPos = upperPos.DownCopy(1);
      }

      Block upperBlock = world.BlockAccessor.GetBlock(upperPos);
      if (upperBlock is BlockWindowStorageLib && world.BlockAccessor.GetBlockEntity(upperPos) is BEWindowStorageLib upperEntity) {
        // Create adjusted block selection pointing at the upper block
        BlockSelection adjustedSel = blockSel.Clone();
        adjustedSel.Position = upperPos;
        // Shifts the box index by that block's slot count, so its handler sees an index at or
        // above Inventory.Count and treats the click as a pane click.
        adjustedSel.SelectionBoxIndex = blockSel.SelectionBoxIndex + upperEntity.Inventory.Count;
        
        // Call the upper block's interaction handler
        return upperBlock.OnBlockInteractStart(world, byPlayer, adjustedSel);
      }
      // Returns false if no BEWindowStorageLib entity is found at the end of the walk.
      return false;
    }
    
    // Normal processing for upper block or single block
    if (blockSel == null || world == null) return false;
    
    // Get block entity
    BEWindowStorageLib be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BEWindowStorageLib;
    if (be == null) return false;
    int mouseOverBox = blockSel.SelectionBoxIndex;
    var hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
    bool sneaking = byPlayer.Entity.Controls.Sneak || byPlayer.Entity.Controls.ShiftKey;
    bool ctrlHeld = byPlayer.Entity.Controls.Sprint || byPlayer.Entity.Controls.CtrlKey;
    // A wrench is recognised by "wrench" appearing anywhere in the held item's code path.
    bool wrenchInHand = hotbarSlot?.Itemstack?.Collectible?.Code?.Path?.Contains("wrench") ?? false;
    
    // Decide what to do based on what's being clicked
    if (mouseOverBox >= be.Inventory.Count) {
      // Clicked on a pane
      FrameBoxGroup[] groups = be.FrameBoxGroups;
      if (groups == null) return true;
      // Pane boxes follow the slot boxes, so with 4 slots, box 5 is frame group 1.
      int frameIndex = mouseOverBox - be.Inventory.Count;
      // Out-of-range or missing groups still return true, so the click counts as handled and does
      // nothing.
      if (frameIndex >= groups.Length) return true;

      FrameBoxGroup group = groups[frameIndex];
      bool isWindow = group.IsWindow;

      if (!be.CanOpen) return true;
      // Only the server toggles the pane; the client just reports the click as handled.
      if (world.Side == EnumAppSide.Server) {
        be.TogglePane(frameIndex);
        // Play door sound for doors only
        if (!isWindow)	{
          world.PlaySoundAt(new AssetLocation("game", "sounds/block/door"),
            blockSel.Position.X + 0.5f, blockSel.Position.Y + 0.5f, blockSel.Position.Z + 0.5f,
            byPlayer, true, 16f, 1.0f);
        }
      }
      return true;
    } else if (wrenchInHand && !sneaking) {
        // Right/Left Click + Wrench = ±90° Y rotation
        float direction = ctrlHeld ? -1f : 1f;
        if (world.Side == EnumAppSide.Server) {
            TryRotateItem(be, byPlayer, blockSel, world, direction);
        }
        return true;
    } else if (sneaking && ctrlHeld) {
        // Sneak + Sprint = Cycle Stagger Mode
        int groupIndex = be.GetGroupForSlotPublic(mouseOverBox);
        var staggerGroups = be.GetSlotGroupsPublic();
        if (world.Side == EnumAppSide.Server) {
          TryCycleStaggerMode(be, byPlayer, blockSel, world, groupIndex, staggerGroups, false);
        }
        return true;
    } else if (ctrlHeld) {
        int groupIndex = be.GetGroupForSlotPublic(mouseOverBox);
        // The group is found from the clicked box and its stored mode decides what ctrl does. In
        // modes other than Random or FineTune, the code goes on to item handling.
        var staggerMode = (StaggerMode)be.staggerModes[groupIndex];
        if (staggerMode == StaggerMode.Random) {
          var staggerGroups = be.GetSlotGroupsPublic();
          if (world.Side == EnumAppSide.Server) {
            TryCycleStaggerMode(be, byPlayer, blockSel, world, groupIndex, staggerGroups, true);
          }
          return true;
          } else if (staggerMode == StaggerMode.FineTune) {
            if (world.Side == EnumAppSide.Server) {
              TryCycleFineTuneDepth(be, byPlayer, blockSel, world, 1f);
            }
          return true;
        }
    } else if (sneaking) {
        int groupIndex = be.GetGroupForSlotPublic(mouseOverBox);
        var staggerMode = (StaggerMode)be.staggerModes[groupIndex];
        if (staggerMode == StaggerMode.FineTune) {
          if (world.Side == EnumAppSide.Server) {
            TryCycleFineTuneDepth(be, byPlayer, blockSel, world, -1f);
          }
          return true;
        }
    }

    // Handle item slot
    return HandleItemInteraction(be, byPlayer, blockSel);
  }

  /// <summary>
  /// Either moves a slot group to the next stagger mode or re-rolls the random depths of a group
  /// already in Random mode. Either way it marks the entity dirty and plays a sound.
  /// </summary>
  private bool TryCycleStaggerMode(BEWindowStorageLib be, IPlayer byPlayer, BlockSelection blockSel, IWorldAccessor world, int groupIndex, List<SlotGroupDef> groups, bool forceRandomRoll) {
      if (be.staggerModes == null || groupIndex >= be.staggerModes.Length) return false;

      int currentSlotStart = 0;
      // The group's slots run from the sum of the earlier groups' counts; with counts [2, 3] and
      // group 1 the range is slots 2 to 4.
      for (int gi = 0; gi < groupIndex; gi++) currentSlotStart += groups[gi].Count;
      int currentSlotEnd = currentSlotStart + groups[groupIndex].Count;

      if (!forceRandomRoll) {
        int totalModes = System.Enum.GetNames(typeof(StaggerMode)).Length;
        // The mode index wraps around the number of StaggerMode names, so after the last mode
        // comes the first.
        be.staggerModes[groupIndex] = (be.staggerModes[groupIndex] + 1) % totalModes;
        var newMode = (StaggerMode)be.staggerModes[groupIndex];
        if (newMode == StaggerMode.Straight || newMode == StaggerMode.FineTune || newMode == StaggerMode.Random) {
          // Clear depths for this group when switching to these modes
          for (int i = currentSlotStart; i < Math.Min(currentSlotEnd, be.depths.Length); i++) {
            be.depths[i] = 0f;
          }
        }
      } else if (be.staggerModes[groupIndex] == (int)StaggerMode.Random) {
        var config = WindowStorageLibConfig.Current;
        float step = 0.5f / 16f; // Taken from internal constant, could be changed if needed.
        for (int i = currentSlotStart; i < Math.Min(currentSlotEnd, be.depths.Length); i++) {
          // Draws a depth in [-offset, offset) and rounds it to a multiple of 1/32; with offset
          // 0.1 a draw of 0.07 becomes 2.24 steps, rounded to 2, giving 0.0625.
          be.depths[i] = (float)Math.Round(((world.Rand.NextDouble() * config.StaggerForwardOffset * 2 - config.StaggerForwardOffset) / step)) * step;
        }
      }

      be.MarkDirty(true);
      world.PlaySoundAt(new AssetLocation("game", "sounds/block/cloth"), blockSel.Position, 0, byPlayer, true, 32, 1f);
      return true;
  }
  /// <summary>
  /// Rotates the item in the clicked slot by the configured step; empty or out-of-range slots are
  /// ignored.
  /// </summary>
  private bool TryRotateItem(BEWindowStorageLib be, IPlayer byPlayer, BlockSelection blockSel, IWorldAccessor world, float direction) {
      int itemIndex = blockSel.SelectionBoxIndex;
      if (itemIndex < 0 || itemIndex >= be.Inventory.Count) return false;
      if (be.Inventory[itemIndex].Empty) return false;
      var config = WindowStorageLibConfig.Current;
      float increment = config.RotationStepDegrees; 

      // Apply rotation modulo 360
      be.rotations[itemIndex] = (be.rotations[itemIndex] + increment * direction + 360f) % 360f;

      be.MarkDirty(true);
      world.PlaySoundAt(new AssetLocation("game", "sounds/block/cloth"), 
          blockSel.Position.X + 0.5f, blockSel.Position.Y + 0.5f, blockSel.Position.Z + 0.5f, 
          byPlayer, true, 16, 0.8f);
      return true;
  }

  /// <summary>
  /// Moves the clicked slot's depth one step of 1/32 forward or back within ±5 steps, wrapping at
  /// either end.
  /// </summary>
  private bool TryCycleFineTuneDepth(BEWindowStorageLib be, IPlayer byPlayer, BlockSelection blockSel, IWorldAccessor world, float direction) {
      int itemIndex = blockSel.SelectionBoxIndex;
      if (itemIndex < 0 || itemIndex >= be.Inventory.Count) return false;
      float stepSize = 0.5f / 16f;
      float min = -5f * stepSize;   // -0.15625f from internal constant, could be changed if needed.
      float max = 5f * stepSize;    // 0.15625f from internal constant, could be changed if needed.
      float currentDepth = be.depths[itemIndex];
      
      // Increment and wrap within [-0.15625, 0.15625]
      float nextDepth = currentDepth + stepSize * direction;
      // The 0.001 margin absorbs float error; going past the top wraps to the bottom, for example
      // 0.15625 + 0.03125 = 0.1875 gives -0.15625.
      if (nextDepth > max + 0.001f) nextDepth = min;
      if (nextDepth < min - 0.001f) nextDepth = max;
      be.depths[itemIndex] = nextDepth;

      be.MarkDirty(true);
      world.PlaySoundAt(new AssetLocation("game", "sounds/block/cloth"), 
          blockSel.Position.X + 0.5f, blockSel.Position.Y + 0.5f, blockSel.Position.Z + 0.5f, 
          byPlayer, true, 16, 0.6f);
      return true;
  }  
  
  /// <summary>
  /// Light colour comes from the entity's cached value when it has one; any exception while reading
  /// it is ignored and the base value is used.
  /// </summary>
  public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null) {
    // Read from block entity cache
    if (pos != null) {
      try {
        var be = blockAccessor.GetBlockEntity(pos) as BEWindowStorageLib;
        if (be?.CachedLightHsv != null) return be.CachedLightHsv;
      } catch (Exception) { }
    }
    
    // Fallback to default
    return base.GetLightHsv(blockAccessor, pos, stack);
  }


  /// <summary>
  /// A contained item that takes the interaction itself goes first. Otherwise an empty hand takes
  /// from the block and a held stack is put into it.
  /// </summary>
  private bool HandleItemInteraction(BEWindowStorageLib be, IPlayer byPlayer, BlockSelection blockSel) {
    int mouseOverBox = blockSel.SelectionBoxIndex;
    
    // Get slot being interacted with
    if (mouseOverBox >= 0 && mouseOverBox < be.Inventory.Count && !be.Inventory[mouseOverBox].Empty) {
      // Check for contained interfaces (displays, crops, etc.)
      var contained = be.Inventory[mouseOverBox].Itemstack?.Collectible.GetCollectibleInterface<IContainedInteractable>();
      if (contained != null && contained.OnContainedInteractStart(be, be.Inventory[mouseOverBox], byPlayer, blockSel)) {
        // Marks the entity changed after the contained item handled the interaction.
        be.MarkDirty(false);
        return true;
      }
    }
    ItemSlot currentSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
    
    if (currentSlot.Empty) {
      // Try to extract
      return be.TryTake(byPlayer, blockSel);
    } else {
      // Try to add
      return be.TryPut(currentSlot, blockSel);
    }
  }

  /// <summary>
  /// Only the block that holds the entity drops anything: one closed-state stack carrying the
  /// variants read from its shape and texture behaviour.
  /// </summary>
  public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1) {
    if (Attributes?["pairedWith"].AsString(null) == "below") {
      return Array.Empty<ItemStack>(); // Lower block drops nothing
    }

    Block closed = world.GetBlock(CodeWithVariant("state", "closed")) ?? this;
    ItemStack windowStack = new ItemStack(closed, 1);

    // Restore recipe attributes
    var sta = world.BlockAccessor.GetBlockEntity(pos)?.GetBehavior<BlockEntityBehaviorShapeTexturesFromAttributes>();
    if (sta?.Variants != null) {
      sta.Variants.ToStack(windowStack);
    }
    return new ItemStack[] { windowStack };
  }

  /// <summary>
  /// A block marked pairedWith "below" shows the info of the block directly below it, or nothing if
  /// that block is not a BlockWindowStorageLib.
  /// </summary>
  public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer) {
    if (Attributes?["pairedWith"].AsString(null) == "below") {
      // This is the lower block: delegate info to the upper block
      var upperPos = pos.DownCopy(1);
      var upperBlock = world.BlockAccessor.GetBlock(upperPos);
      if (upperBlock is BlockWindowStorageLib) {
        return upperBlock.GetPlacedBlockInfo(world, upperPos, forPlayer);
      }
      return "";
    }
    return base.GetPlacedBlockInfo(world, pos, forPlayer);
  }

  // Not really needed, but useful to have for support of other mods.
  public BlockPos GetControlBlockPos(BlockPos pos) {
    // Returns the position of the block that holds the entity by walking downward past every block
    // marked pairedWith "below"; other blocks return their own position.
    if (Attributes?["pairedWith"].AsString(null) == "below") {
      BlockPos ctrlPos = pos.DownCopy(1);
      while (api?.World?.BlockAccessor.GetBlock(ctrlPos) is BlockWindowStorageLib lowerBlock &&
               lowerBlock.Attributes?["pairedWith"].AsString(null) == "below") {
        ctrlPos = ctrlPos.DownCopy(1);
      }
      return ctrlPos;
    }
    return pos;
  }
}
#endregion
} // Namespace
