/*
 * Block for a destroyed bloomery that hands fire-brick right-clicks to its
 * BlockEntityDestroyedBloomery and drops the bricks already added when broken. An interaction
 * proceeds only if the space above could take a bloomery chimney and the held item is a fire
 * brick. The start check lets the interaction run, and the stop handler repeats the checks before
 * calling TryRebuildBloomery. On the client it also supplies hover help for single and Ctrl (x5)
 * brick placement.
 */
using RebuildableBloomery.BlockEntities;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace RebuildableBloomery.Blocks
{
    public class BlockDestroyedBloomery : Block
    {
		// Client side only
		private WorldInteraction[] interactions;

		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);
			if (api.Side != EnumAppSide.Client)
			{
				return;
			}

			// Cached in the object cache under a fixed key, so the array is built once per api and
			// shared by every block of this class.
			this.interactions = ObjectCacheUtil.GetOrCreate(api, "rebuildablebloomery:destroyedBloomeryBlockInteractions", delegate
			{
				ItemStack[] fireBrickStacks = new ItemStack[]
				{
					new ItemStack(api.World.GetItem(new AssetLocation("game:burnedbrick-fire")), 1)
				};

				return new WorldInteraction[]
				{
					new WorldInteraction
					{
						ActionLangCode = "rebuildablebloomery:blockhelp-destroyedbloomery-brick",
						HotKeyCode = null,
						MouseButton = EnumMouseButton.Right,
						Itemstacks = fireBrickStacks
					},
					new WorldInteraction
					{
						ActionLangCode = "rebuildablebloomery:blockhelp-bloomery-brickx5",
						HotKeyCode = "ctrl",
						MouseButton = EnumMouseButton.Right,
						Itemstacks = fireBrickStacks
					},
				};
			});
		}

		public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
			var bloomery = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityDestroyedBloomery;

			// Drops as many fire bricks as the stage count; for example, Stage 5 drops 5. Stage 0
			// or a missing entity returns null, so nothing drops.
			if (bloomery != null && bloomery.Stage != 0)
            {
				return [
					new ItemStack(world.GetItem(new AssetLocation("game:burnedbrick-fire")), bloomery.Stage)
				];
            }

            return null;
        }

		override public bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
		{
			var heldStack = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack;
			var bloomery = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityDestroyedBloomery;

			var parts = world.BlockAccessor.GetBlock(blockSel.Position).CodeEndWithoutParts(1);
			var topBlock = world.BlockAccessor.GetBlock(new AssetLocation("game:bloomerychimney"));

			// The chimney check reads the block above the clicked position, since the finished
			// rebuild places the chimney there.
			bool topAllows = world.BlockAccessor.GetBlock(blockSel.Position.UpCopy()).IsReplacableBy(topBlock);

			// Returning true lets the interaction go on to the step and stop handlers. Returning
			// false ends it here.
			return topAllows && bloomery != null && heldStack != null && heldStack.Class == EnumItemClass.Item && heldStack.Collectible.Code.PathStartsWith("burnedbrick-fire");
		}
		override public bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
		{
			return base.OnBlockInteractStep(secondsUsed, world, byPlayer, blockSel);
		}

		override public void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
		{
			var heldStack = byPlayer.InventoryManager.ActiveHotbarSlot.Itemstack;
			var bloomery = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityDestroyedBloomery;

			// The checks from OnBlockInteractStart are repeated because the world or the held
			// stack may have changed while the button was held.
			var topAllows = world.BlockAccessor.GetBlock(blockSel.Position.UpCopy()).IsReplacableBy(world.BlockAccessor.GetBlock(new AssetLocation("game:bloomerychimney")));

			if (!topAllows)
				return;
			if (bloomery != null && heldStack != null && heldStack.Class == EnumItemClass.Item && heldStack.Collectible.Code.PathStartsWith("burnedbrick-fire"))
			{
				bloomery.TryRebuildBloomery(byPlayer, world, blockSel.Position);
			}
		}

		public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
		{
			// The mod's entries come first, followed by whatever the base block offers.
			return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
		}
	}
}
