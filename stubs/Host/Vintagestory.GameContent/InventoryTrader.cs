// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A trader's wares: 16 selling slots then 16 buying slots; each slot's trade item is saved with it.</summary>
    public class InventoryTrader : InventoryBase
    {
        readonly ItemSlotTrade[] slots;

        public InventoryTrader(string inventoryID, ICoreAPI api) : base(inventoryID, api)
        {
            slots = Enumerable.Range(0, 32).Select(_ => new ItemSlotTrade(this)).ToArray();
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set { } }
        public ItemSlotTrade[] SellingSlots => slots.Take(16).ToArray();
        public ItemSlotTrade[] BuyingSlots => slots.Skip(16).ToArray();

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                var ti = slots[i].TradeItem;
                if (ti?.Stack == null) { tree.RemoveAttribute("slot" + i); continue; }
                var t = tree.GetOrAddTreeAttribute("slot" + i);
                t.SetItemstack("stack", ti.Stack.Clone());
                t.SetInt("price", ti.Price);
                t.SetInt("stock", ti.Stock);
            }
        }

        public override void FromTreeAttributes(ITreeAttribute tree)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                var t = tree.GetTreeAttribute("slot" + i);
                if (t == null) { slots[i].SetTradeItem(null); continue; }
                var stack = t.GetItemstack("stack");
                if (stack != null && Api != null) stack.ResolveBlockOrItem(Api.World);
                slots[i].SetTradeItem(new ResolvedTradeItem { Stack = stack, Price = t.GetInt("price"), Stock = t.GetInt("stock") });
            }
        }
    }
}
