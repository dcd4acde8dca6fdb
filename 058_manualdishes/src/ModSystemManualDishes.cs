/*
 * Mod entry point that sets up the shared network channel on each side. On the client it also
 * creates a mouse handler that turns held right-clicks into wash requests. Dispose unhooks the
 * mouse events before it clears the static channel references.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace manualdishes;

public sealed class ModSystemManualDishes : ModSystem
{
    private ICoreClientAPI? capi;
    private ICoreServerAPI? sapi;

    private MouseHandler? mouseHandler;

    public override void StartClientSide(ICoreClientAPI api)
    {
        capi = api;

        Network.StartClientSide(api);

        mouseHandler = new MouseHandler(api);
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        sapi = api;

        Network.StartServerSide(api);
    }

    public override void Dispose()
    {
        mouseHandler?.Dispose();
        mouseHandler = null;

        Network.Dispose();

        capi = null;
        sapi = null;

        base.Dispose();
    }
}
