// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    /// <summary>Keeps an entity's running animations by code; frames themselves are not rendered.</summary>
    public class AnimationManager : IAnimationManager
    {
        public IAnimator Animator { get; set; }
        public IHeadController HeadController { get; set; }
        public bool AnimationsDirty { get; set; }
        Dictionary<string, AnimationMetaData> IAnimationManager.ActiveAnimationsByAnimCode => ActiveAnimationsByAnimCode;
        protected ICoreAPI api;
        protected Entity entity;
        public Dictionary<string, AnimationMetaData> ActiveAnimationsByAnimCode = new Dictionary<string, AnimationMetaData>();

        public virtual void Init(ICoreAPI api, Entity entity)
        {
            this.api = api;
            this.entity = entity;
        }

        public event StartAnimationDelegate OnStartAnimation;
        public event System.Action<string> OnAnimationStopped;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool StartAnimation(AnimationMetaData animdata)
        {
            if (animdata?.Code == null) return false;
            if (OnStartAnimation != null)
            {
                var handling = EnumHandling.PassThrough;
                foreach (StartAnimationDelegate handler in OnStartAnimation.GetInvocationList())
                    if (!handler(ref animdata, ref handling) || handling == EnumHandling.PreventDefault) return false;
            }
            ActiveAnimationsByAnimCode[animdata.Code] = animdata;
            return true;
        }

        /// <summary>
        /// In the host the code is looked up among the entity's configured animations and an
        /// unknown code starts nothing; this stub builds a new entry from the code alone.
        /// </summary>
        public virtual bool StartAnimation(string configCode) => StartAnimation(new AnimationMetaData { Code = configCode, Animation = configCode });

        public virtual void StopAnimation(string code)
        {
            if (ActiveAnimationsByAnimCode.Remove(code)) OnAnimationStopped?.Invoke(code);
        }

        /// <summary>Would rewind the animation to its first frame; there are no frames here.</summary>
        public virtual void ResetAnimation(string animCode) { }

        public bool IsAnimationActive(params string[] anims) => anims.Any(ActiveAnimationsByAnimCode.ContainsKey);

        /// <summary>Runs each client frame; the stand-in renders nothing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnClientFrame(float dt) { }
    }
}
