/*
 * Registers the galileo block class and its block entity class under the codes "blockgalileo" and
 * "blockentitygalileo" at mod startup.
 */
using Vintagestory.API.Common;

namespace daldania;

public class GalileoBlock : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        api.RegisterBlockClass("blockgalileo", typeof(BlockGalileo));
        api.RegisterBlockEntityClass("blockentitygalileo", typeof(BlockEntityGalileo));
    }
}
