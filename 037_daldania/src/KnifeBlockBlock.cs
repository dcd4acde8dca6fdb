/*
 * Registers the knife block class and its block entity class under the codes "blockknifeblock" and
 * "blockentityknifeblock" when the mod starts.
 */
using Vintagestory.API.Common;

namespace daldania;

public class KnifeBlockBlock : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        api.RegisterBlockClass("blockknifeblock", typeof(BlockKnifeBlock));
        api.RegisterBlockEntityClass("blockentityknifeblock", typeof(BlockEntityKnifeBlock));
    }
}
