using Coinage.BlockEntities;
using Vintagestory.API.Common;

namespace Coinage.Blocks;

/// <summary>
/// Coin bag: a placed bag whose block entity holds coins; its "coinbag" attributes are the <see cref="CoinbagProperties"/>.
/// </summary>
internal class BlockCoinbag : Block
{
    public const string Identifier = "coinbag";

    public CoinbagProperties Props { get; private set; } = new();

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        Props = Attributes?["coinbag"].AsObject<CoinbagProperties>() ?? new CoinbagProperties();
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BECoinbag be)
        {
            return be.OnPlayerRightClick(byPlayer, blockSel);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
}
