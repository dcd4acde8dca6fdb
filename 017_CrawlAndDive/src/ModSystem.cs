/*
 * Mod entry point, loaded on both sides. The client creates the network channel before Input. The
 * server loads its config before Networking, because InitServer immediately sends that config to
 * the online players.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace CrawlAndDive;

internal sealed class ModSystem : Vintagestory.API.Common.ModSystem {
    private Input? input;
    private Networking? net;

    public override bool ShouldLoad(EnumAppSide side) => true;

    public override void StartClientSide(ICoreClientAPI api) {
        base.StartClientSide(api);

        net = new Networking();
        net.InitClient(api);

        input = new Input();
        input.Init(api);
    }

    public override void StartServerSide(ICoreServerAPI api) {
        base.StartServerSide(api);

        CADServerConfig.LoadOrCreate(api);
        net = new Networking();
        net.InitServer(api);
    }

    /// <summary>
    /// Only Input needs disposal; the networking object is simply dropped.
    /// </summary>
    public override void Dispose() {
        input?.Dispose();
        input = null;
        net = null;
        base.Dispose();
    }
}
