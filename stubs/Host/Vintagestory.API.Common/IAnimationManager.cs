// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    /// <summary>An entity's animations. The defaults keep nothing; AnimationManager keeps the running animations by code.</summary>
    public interface IAnimationManager
    {
        IAnimator Animator { get; }
        /// <summary>Turns the head on top of the animations (null: the entity has none).</summary>
        IHeadController HeadController => null;
        /// <summary>Set when the animations changed and must be sent to the clients.</summary>
        bool AnimationsDirty { get => false; set { } }
        /// <summary>Frees the animator.</summary>
        void Dispose() { }
        Dictionary<string, AnimationMetaData> ActiveAnimationsByAnimCode => new Dictionary<string, AnimationMetaData>();
        bool StartAnimation(AnimationMetaData animdata) => false;
        bool StartAnimation(string configCode) => false;
        void StopAnimation(string code) { }
        bool IsAnimationActive(params string[] anims) => false;
        event StartAnimationDelegate OnStartAnimation { add { } remove { } }
        event System.Action<string> OnAnimationStopped { add { } remove { } }
    }
}
