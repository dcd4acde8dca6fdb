using Vintagestory.API.Common;

namespace daldania;

/// <summary>
/// Registers the stove block and block entity class names.
/// </summary>
public class StoveSystem : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        base.Start(api);
        api.RegisterBlockClass("blockstove", typeof(BlockStove));
        api.RegisterBlockEntityClass("blockentitystove", typeof(BlockEntityStove));
    }
}
