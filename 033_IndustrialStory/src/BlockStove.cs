/*
 * Implements the stove block's placement, lighting, light emission and pairing with a separate
 * stove-top block one position above it. Placement needs a replaceable space above, then sets a
 * top block whose variant faces a neighbouring IGasConsumer or else the player. Right-clicks and
 * ignition go to BlockEntityStove, and breaking the stove removes its top without drops.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

// Game HSV for torch, coals, etc. is 7, 7, 7. This should be brighter
// than the most intense light sources possible.
public class BlockStove : Block, IIgnitable
{
  private static readonly byte[] LitLightHsv = [5, 7, 8];

  private BlockEntityStove GetEntity(IWorldAccessor world, BlockPos pos)
      => world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStove;

  /// <summary>
  /// Emits the lit light level only when the block's interiorFire attribute is true and its entity
  /// reports IsBurning; otherwise the base light level applies.
  /// </summary>
  public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null)
  {
    if (pos is not null)
      if (Attributes?["interiorFire"].AsBool(false) == true && blockAccessor.GetBlockEntity(pos) is BlockEntityStove stove)
        if (stove.IsBurning)
          return LitLightHsv;

    return base.GetLightHsv(blockAccessor, pos, stack);
  }

  // 'industrialstory:stovetop-{north|east|south|west}' for each direction
  // holding a tecnological apparatus (or failing this, the default
  // 'industrialstory:stovetop').
  private AssetLocation TopCode => new("industrialstory", "stovetop");

  public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
  {
    if (GetEntity(world, blockSel.Position) is not { } stove)
      return base.OnBlockInteractStart(world, byPlayer, blockSel);

    // Lighting handling
    // If a block behaviour can ignite the item in hand, give the ignite handler (below) first refusal rather than putting it on the stove.
    var held = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;
    // Returning false when ignition is possible lets the igniter's own hold-to-light flow run,
    // instead of the stove taking the click as a placement.
    if (held?.Block is not null && held.Block.HasBehavior<BlockBehaviorCanIgnite>() && OnTryIgniteBlock(byPlayer.Entity, blockSel.Position, 0) == EnumIgniteState.Ignitable) return false;

    return stove.OnPlayerRightClick(byPlayer, blockSel);
  }

  public override bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
  {
    if (!base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
      return false;

    BlockPos above = blockSel.Position.UpCopy();
    // The top block needs this space; without the check DoPlaceBlock would overwrite a solid block
    // above.
    if (!world.BlockAccessor.GetBlock(above).IsReplacableBy(this))
    {
      failureCode = "notenoughspace";
      return false;
    }

    return true;
  }

  public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
  {
    if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack))
      return false;

    BlockPos pos = blockSel.Position;

    // Orient the collision/selection geometry toward any adjacent gas
    // consumer; failing that, the player's facing.
    BlockFacing facing = FindAdjacentGasConsumer(world, pos) ?? SuggestedFacingFromPlayer(byPlayer);

    // For facing east this asks for industrialstory:stovetop-east; if that variant does not exist
    // the plain stovetop is used, and if neither exists nothing is placed above.
    Block topBlock = world.GetBlock(TopCode.WithPathAppendix("-" + facing.Code)) ?? world.GetBlock(TopCode);
    if (topBlock is not null)
      world.BlockAccessor.SetBlock(topBlock.BlockId, pos.UpCopy());

    return true;
  }

  private static BlockFacing FindAdjacentGasConsumer(IWorldAccessor world, BlockPos pos)
  {
    // When several neighbours are gas consumers, the first match in BlockFacing.HORIZONTALS order
    // wins.
    foreach (BlockFacing facing in BlockFacing.HORIZONTALS)
    {
      if (world.BlockAccessor.GetBlockEntity(pos.AddCopy(facing)) is IGasConsumer) return facing;
    }
    return null;
  }

  private static BlockFacing SuggestedFacingFromPlayer(IPlayer byPlayer)
      => BlockFacing.HorizontalFromYaw(byPlayer.Entity.SidedPos.Yaw) ?? BlockFacing.NORTH;

  public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
  {
    // Clear the stove top above without dropping it
    BlockPos top = pos.UpCopy();
    // Setting block id 0 removes the top without running its OnBlockBroken, which would otherwise
    // break this stove a second time.
    if (world.BlockAccessor.GetBlock(top) is BlockStoveTop)
      world.BlockAccessor.SetBlock(0, top);

    base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
  }

  EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
  {
    return EnumIgniteState.NotIgnitable;
  }

  public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
  {
    if (GetEntity(byEntity.World, pos) is not { } stove || !stove.CanIgnite())
      return EnumIgniteState.NotIgnitablePreventDefault;

    // The stove lights after more than 3 seconds of holding, shorter than the kiln's 4.
    return secondsIgniting > 3 ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
  }

  public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
  {
    handling = EnumHandling.PreventDefault;

    // The ignite handler always suppresses default handling, even when no stove entity is found.
    GetEntity(byEntity.World, pos)?.TryIgnite();
  }
}
