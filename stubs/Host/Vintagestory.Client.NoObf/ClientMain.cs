// Stand-in for the host game's API.
using Vintagestory.Common;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The client's main class and its world (the client API's World); its ClassRegistry is the registry of the latest stand-in client.</summary>
    public class ClientMain : WorldImpl
    {
        public new static ClassRegistry ClassRegistry { get; set; }

        public readonly ClientCoreAPI api;

        /// <summary>The texture atlases, made with the atlas size limit of the client settings.</summary>
        public TextureAtlasManager BlockAtlasManager, ItemAtlasManager, EntityAtlasManager;

        public ClientMain() : base(null) { }
        public ClientMain(ClientCoreAPI api) : base(api)
        {
            this.api = api;
            BlockAtlasManager = new BlockTextureAtlasManager(this);
            ItemAtlasManager = new ItemTextureAtlasManager(this);
            EntityAtlasManager = new EntityTextureAtlasManager(this);
        }

        /// <summary>The own player's entity.</summary>
        public Vintagestory.API.Common.EntityPlayer EntityPlayer => api?.WorldImpl.Player?.Entity;

        /// <summary>The far plane and field of view (degrees) of the last 3D projection set; the stand-in draws nothing with them.</summary>
        public float ProjectionZFar, ProjectionFov;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Set3DProjection(float zfar, float fov) { ProjectionZFar = zfar; ProjectionFov = fov; }

        public bool IsKeyDown(Vintagestory.API.Client.GlKeys key) => api != null && api.InputImpl.KeyboardKeyStateRaw[(int)key];
    }
}
