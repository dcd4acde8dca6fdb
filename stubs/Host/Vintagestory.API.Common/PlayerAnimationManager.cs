// Stand-in for the host game's API.
using System.Runtime.CompilerServices;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public class PlayerAnimationManager : AnimationManager
    {
        private EntityPlayer plrEntity;

        public override void Init(ICoreAPI api, Entity entity)
        {
            base.Init(api, entity);
            plrEntity = entity as EntityPlayer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnClientFrame(float dt) => base.OnClientFrame(dt);
    }
}
