/*
 * Makes the block above a stove act as the stove's cooking surface, with no collision. It builds
 * one selection box for each exposed pot station on the BlockEntityStove below. Clicks, pick,
 * name, info and breaking all go to the stove. Its ignition path lights the stove's reaction
 * vessel rather than the stove fire, and works only while the stove is in reaction mode.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

// The pots live on the BE below; the top block's selection
// geometry is synthesized from the stove's individual pot positions.
public class BlockStoveTop : Block, IIgnitable
{
  private BlockEntityStove GetStove(IBlockAccessor ba, BlockPos pos)
      => ba.GetBlockEntity(pos.DownCopy()) as BlockEntityStove;

  /// <summary>
  /// With no collision boxes, nothing rests on or is blocked by the top block itself.
  /// </summary>
  public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => [];

  // One box per pot position.
  public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
  {
    if (GetStove(blockAccessor, pos) is not { } stove)
      return base.GetSelectionBoxes(blockAccessor, pos);

    int n = stove.ExposedStations;
    // A single station gets a pad a full block wide; with more stations each pad is half a block
    // wide. For example, with two stations, an empty first station centred at (0.25, 0.25) gives a
    // box from 0 to 0.5 on x and z, 0.05 high.
    float half = n == 1 ? 0.5f : 0.25f;
    var boxes = new List<Cuboidf>(n);

    for (int s = 0; s < n; s++)
    {
      (float x, float z) = stove.StationCenters[s];
      // A seated pot gets a taller box around the same centre, 0.46 wide and 0.4 high.
      if (stove.SeatedPot(s) is not null)
        boxes.Add(new Cuboidf(x - 0.23f, 0f, z - 0.23f, x + 0.23f, 0.4f, z + 0.23f));
      else
        boxes.Add(new Cuboidf(x - half, 0, z - half, x + half, 0.05f, z + half));
    }

    return [.. boxes];
  }

  // Every interaction on the pot priority: lighting first.
  public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
  {
    if (GetStove(world.BlockAccessor, blockSel.Position) is not { } stove)
      return base.OnBlockInteractStart(world, byPlayer, blockSel);

    // Lighting handling
    // If a block behaviour can ignite the item in hand, give the ignite handler (below) first refusal rather than putting it on the stove.
    var held = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;
    if (held?.Block is not null && held.Block.HasBehavior<BlockBehaviorCanIgnite>() && OnTryIgniteBlock(byPlayer.Entity, blockSel.Position, 0) == EnumIgniteState.Ignitable) return false;

    // Redirect the click to the stove below, offsetting the selection box index.
    var relocated = new BlockSelection
    {
      Position = blockSel.Position.DownCopy(),
      Face = blockSel.Face,
      HitPosition = blockSel.HitPosition,
      SelectionBoxIndex = blockSel.SelectionBoxIndex + 1,
    };
    return stove.OnPlayerRightClick(byPlayer, relocated);
  }

  EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting) => EnumIgniteState.NotIgnitable;

  public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
  {
    // Ignition needs reaction mode and a vessel that CanIgniteVessel accepts; the vessel lights
    // after more than 2 seconds of holding.
    if (GetStove(byEntity.World.BlockAccessor, pos) is not { } stove || !stove.InReactionMode || !stove.CanIgniteVessel())
      return EnumIgniteState.NotIgnitablePreventDefault;
    return secondsIgniting > 2 ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
  }

  public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
  {
    handling = EnumHandling.PreventDefault;
    GetStove(byEntity.World.BlockAccessor, pos)?.TryIgniteVessel();
  }

  public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
  {
    // Picking, naming and info all come from the stove below, so the top reads as part of it; with
    // no stove below, the block's own values apply.
    if (world.BlockAccessor.GetBlock(pos.DownCopy()) is BlockStove stove)
      return stove.OnPickBlock(world, pos.DownCopy());
    return base.OnPickBlock(world, pos);
  }

  public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
  {
    if (world.BlockAccessor.GetBlock(pos.DownCopy()) is BlockStove stove)
      return stove.GetPlacedBlockName(world, pos.DownCopy());
    return base.GetPlacedBlockName(world, pos);
  }

  public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
  {
    if (world.BlockAccessor.GetBlock(pos.DownCopy()) is BlockStove stove)
      return stove.GetPlacedBlockInfo(world, pos.DownCopy(), forPlayer);
    return base.GetPlacedBlockInfo(world, pos, forPlayer);
  }

  public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
  {
    if (world.BlockAccessor.GetBlock(pos.DownCopy()) is BlockStove)
    {
      // Breaking the top breaks the stove instead, and the stove's own OnBlockBroken then clears
      // this top.
      world.BlockAccessor.BreakBlock(pos.DownCopy(), byPlayer, dropQuantityMultiplier);
    }
    else
      base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
  }
}
