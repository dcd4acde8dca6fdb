/*
 * Registers the crate spoilage behavior under the code "SpoilCrate" on both sides so blocks can
 * attach it; the server and client hooks do nothing.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace CrateSpoilage;

public class CrateSpoilageModSystem : ModSystem
{
    public override void Start(ICoreAPI api)
    {
        api.RegisterBlockEntityBehaviorClass("SpoilCrate",typeof(BlockEntityCrateWithSpoilage));
        
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
    }
}
