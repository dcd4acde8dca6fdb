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

        /// <summary>Whether the animation plays (the stand-in has no separate running state).</summary>
        public bool IsAnimationActiveOrRunning(string anim) => anim != null && ActiveAnimationsByAnimCode.ContainsKey(anim);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnClientFrame(float dt) => base.OnClientFrame(dt);
    }
}
