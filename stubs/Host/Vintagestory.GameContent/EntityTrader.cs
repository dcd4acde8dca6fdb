// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// An NPC that trades: its wares come from the entity type's "tradeProps" attribute and fill its inventory on the
    /// server; talking to it (EntityBehaviorConversable, added when the type has none) routes dialogue triggers to
    /// Dialog_DialogTriggers, where "opentrade" opens the trade.
    /// </summary>
    public class EntityTrader : EntityAgent
    {
        public TradeProperties TradeProps;
        public InventoryTrader Inventory;
        /// <summary>The players who opened the trade dialog.</summary>
        public readonly System.Collections.Generic.List<EntityAgent> TradingWith = new System.Collections.Generic.List<EntityAgent>();

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            Inventory ??= new InventoryTrader("traderInv-" + EntityId, api);
            Inventory.LateInitialize("traderInv-" + EntityId, api);
            if (api.Side == EnumAppSide.Server)
            {
                TradeProps ??= properties?.Attributes?["tradeProps"]?.AsObject<TradeProperties>();
                if (WatchedAttributes.GetTreeAttribute("traderInventory") is ITreeAttribute inv) Inventory.FromTreeAttributes(inv);
                else if (TradeProps != null) RefreshBuyingSellingInventory(1);
            }
            var conversable = GetBehavior<EntityBehaviorConversable>();
            if (conversable == null) AddBehavior(conversable = new EntityBehaviorConversable(this));
            conversable.OnControllerCreated += controller => controller.DialogTriggers += Dialog_DialogTriggers;
        }

        /// <summary>"opentrade" opens the trade with the triggering entity (0); other values are not handled (-1).</summary>
        protected virtual int Dialog_DialogTriggers(EntityAgent triggeringEntity, string value, JsonObject data)
        {
            if (value != "opentrade") return -1;
            if (!TradingWith.Contains(triggeringEntity)) TradingWith.Add(triggeringEntity);
            return 0;
        }

        /// <summary>Each slot is refilled, with that chance (1 or more: all), from the trade lists in order, up to their MaxItems.</summary>
        public void RefreshBuyingSellingInventory(float refreshChance = 1.1f)
        {
            if (TradeProps == null) return;
            Fill(Inventory.SellingSlots, TradeProps.Selling, refreshChance);
            Fill(Inventory.BuyingSlots, TradeProps.Buying, refreshChance);
            var tree = new TreeAttribute();
            Inventory.ToTreeAttributes(tree);
            WatchedAttributes["traderInventory"] = tree;
        }

        void Fill(ItemSlotTrade[] slots, TradeList list, float refreshChance)
        {
            int next = 0;
            int max = System.Math.Min(slots.Length, list.MaxItems);
            for (int i = 0; i < slots.Length; i++)
            {
                if (refreshChance < 1 && World.Rand.NextDouble() > refreshChance) continue;
                ResolvedTradeItem item = null;
                while (item == null && i < max && next < list.List.Length)
                {
                    var resolved = list.List[next++].Resolve(World);
                    if (resolved.Stack != null && resolved.Stock > 0) item = resolved;
                }
                slots[i].SetTradeItem(item);
                slots[i].MarkDirty();
            }
        }
    }
}
