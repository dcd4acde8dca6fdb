// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A trader's slot: it shows the ware's stack and keeps its price and stock.</summary>
    public class ItemSlotTrade : ItemSlot
    {
        public ResolvedTradeItem TradeItem;

        public ItemSlotTrade(InventoryBase inventory) : base(inventory) { }

        public void SetTradeItem(ResolvedTradeItem tradeItem)
        {
            TradeItem = tradeItem;
            Itemstack = tradeItem?.Stack;
        }
    }
}
