// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public abstract class ModSystem
    {
        public Mod Mod { get; internal set; }

        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual bool ShouldLoad(ICoreAPI api) => ShouldLoad(api.Side);
        public virtual double ExecuteOrder() => 0.1;
        public virtual void StartPre(ICoreAPI api) { }
        public virtual void Start(ICoreAPI api) { }
        public virtual void AssetsLoaded(ICoreAPI api) { }
        public virtual void AssetsFinalize(ICoreAPI api) { }
        public virtual void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api) { }
        public virtual void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api) { }
        public virtual void Dispose() { }
    }
}
