/*
 * Handles player interaction with the stack kiln block and keeps its state in BlockEntityStackKiln
 * at the same position. Once the kiln is formed, right-clicks with a held item go to
 * TryAddFuelOrCatalyst. The IIgnitable methods allow lighting only when CanIgnite agrees and call
 * TryIgnite when ignition completes. On the client, OnLoaded builds the hover help that
 * GetPlacedBlockInteractionHelp shows, and each entry is checked live against the kiln's formed,
 * burning and count state.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory;

public class BlockStackKiln : Block, IIgnitable
{
  /// <summary>
  /// Built only on the client in OnLoaded; it stays null on the server, where help falls back to
  /// the base list.
  /// </summary>
  WorldInteraction[] interactions;

  public override void OnLoaded(ICoreAPI api)
  {
    base.OnLoaded(api);
    if (api.Side != EnumAppSide.Client) return;

    var igniteStacks = BlockBehaviorCanIgnite.CanIgniteStacks(api, false);

    interactions = [
      new WorldInteraction
      {
        ActionLangCode = "industrialstory:blockhelp-stackkiln-fuel",
        MouseButton    = EnumMouseButton.Right,
        Itemstacks     = [new ItemStack(api.World.GetItem(new AssetLocation("game:charcoal")), 1)],
        GetMatchingStacks = (wi, bs, es) =>
        {
          if (api.World.BlockAccessor.GetBlockEntity(bs.Position) is not BlockEntityStackKiln kln || !kln.IsFormed || kln.IsBurning) return null;
          // The fuel prompt disappears at 12 units; the catalyst prompt below uses a cap of 4
          // instead.
          if (kln.FuelCount >= 12) return null;
          return wi.Itemstacks;
        },
      },
      new WorldInteraction
      {
        ActionLangCode = "industrialstory:blockhelp-stackkiln-catalyst",
        MouseButton    = EnumMouseButton.Right,
        Itemstacks     = [new ItemStack(api.World.GetItem(new AssetLocation("industrialstory:refractorydaub")), 1)],
        GetMatchingStacks = (wi, bs, es) =>
        {
          if (api.World.BlockAccessor.GetBlockEntity(bs.Position) is not BlockEntityStackKiln kln || !kln.IsFormed || kln.IsBurning) return null;
          if (kln.CatalystCount >= 4) return null;
          return wi.Itemstacks;
        },
      },
      new WorldInteraction
      {
        ActionLangCode = "industrialstory:blockhelp-stackkiln-ignite",
        HotKeyCode     = "shift",
        MouseButton    = EnumMouseButton.Right,
        Itemstacks     = [.. igniteStacks],
        GetMatchingStacks = (wi, bs, es) =>
        {
          // Shown for shift plus right-click with any stack that can ignite, but only while
          // CanIgnite allows it.
          if (api.World.BlockAccessor.GetBlockEntity(bs.Position) is not BlockEntityStackKiln kln || !kln.CanIgnite()) return null;
          return wi.Itemstacks;
        },
      },
    ];
  }

  public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
  {
    if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityStackKiln kln)
      return base.OnBlockInteractStart(world, byPlayer, blockSel);

    // An unformed kiln behaves like a plain block.
    if (!kln.IsFormed)
      return base.OnBlockInteractStart(world, byPlayer, blockSel);

    if (byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack != null && kln.TryAddFuelOrCatalyst(byPlayer))
    {
      if (world.Side == EnumAppSide.Client)
        (byPlayer as IClientPlayer).TriggerFpAnimation(EnumHandInteract.HeldItemInteract);
      return true;
    }
    // Once the kiln is formed, the click counts as handled even when the hand is empty or nothing
    // was added, so base interaction never runs.
    return true;
  }

  public EnumIgniteState OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
  {
    if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityStackKiln kln || !kln.CanIgnite())
      return EnumIgniteState.NotIgnitablePreventDefault;

    // Holding an igniter for more than 4 seconds lights the kiln; before that it reports Ignitable
    // so the hold continues.
    return secondsIgniting > 4 ? EnumIgniteState.IgniteNow : EnumIgniteState.Ignitable;
  }
  public void OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
  {
    handling = EnumHandling.PreventDefault;

    if (byEntity.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityStackKiln kln)
      kln.TryIgnite();
  }
  /// <summary>
  /// The kiln never acts as a source of fire for a held stack.
  /// </summary>
  EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
  {
    return EnumIgniteState.NotIgnitable;
  }

  public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
  {
    // Kiln entries come first, then the base help; a null array means OnLoaded ran on the server.
    return interactions?.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer)) ?? base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
  }
}
