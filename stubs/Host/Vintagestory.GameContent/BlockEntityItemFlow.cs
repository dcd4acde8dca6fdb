// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A block items flow through (hopper, chute): one slot that items can be pushed into.</summary>
    public class BlockEntityItemFlow : BlockEntityOpenableContainer
    {
        readonly InventoryGeneric inventory = new InventoryGeneric(1, null, null);

        public override InventoryBase Inventory => inventory;
        public override string InventoryClassName => "hopper";

        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel) => true;
    }
}
