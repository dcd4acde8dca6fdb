// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>What a trader sells and buys, and how much money it has (from the entity's "tradeProps" attribute).</summary>
    public class TradeProperties
    {
        public NatFloat Money = new NatFloat(0, 0, EnumDistribution.UNIFORM);
        public TradeList Selling = new TradeList();
        public TradeList Buying = new TradeList();
    }

    public class TradeList
    {
        public int MaxItems = 16;
        public TradeItem[] List = new TradeItem[0];
    }

    /// <summary>A ware: the stack, its price and the stock a trader gets of it.</summary>
    public class TradeItem : JsonItemStack
    {
        public NatFloat Price;
        public NatFloat Stock;

        /// <summary>The ware with its price and stock drawn.</summary>
        public ResolvedTradeItem Resolve(IWorldAccessor world)
        {
            Resolve(world, "trade item");
            return new ResolvedTradeItem
            {
                Stack = ResolvedItemstack?.Clone(),
                Price = (int)System.Math.Max(1, System.Math.Round(Price?.nextFloat(1, world.Rand) ?? 1)),
                Stock = Stock == null ? 0 : (int)System.Math.Round(Stock.nextFloat(1, world.Rand))
            };
        }
    }

    public class ResolvedTradeItem
    {
        public ItemStack Stack;
        public int Price;
        public int Stock;
    }
}
