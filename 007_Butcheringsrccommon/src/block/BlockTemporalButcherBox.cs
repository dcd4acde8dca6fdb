using Butchering.src.common.blockentity;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace Butchering.src.common.block
{
    /// <summary>
    /// Block class for the powered storage box: it hands right clicks to its block entity and gives
    /// the hover help telling players what can be fed to it.
    /// </summary>
    public class BlockTemporalButcherBox : Vintagestory.API.Common.Block
    {
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityTemporalButcherBox be
                ? be.OnPlayerRightClick(byPlayer, blockSel)
                : base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world,
            BlockSelection selection, IPlayer forPlayer)
        {
            // One hint: right-clicking with a single temporal gear, which switches the box on or
            // extends its running time.
            return [
                new WorldInteraction
                {
                    ActionLangCode = "butchering:temporalbutcherbox-add-temporal-gear",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks =
                    [
                        new ItemStack(world.GetItem(new AssetLocation("gear-temporal")), 1)
                    ],
                },
            ];
        }
    }
}
