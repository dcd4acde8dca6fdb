// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>Runs a block entity's shape animations on the client; the stand-in keeps which animations run and draws nothing.</summary>
    public class BlockEntityAnimationUtil
    {
        protected ICoreAPI api;
        protected BlockEntity be;
        public Shape Shape;
        /// <summary>Runs the animations on the client once initialized; the stand-in animates nothing, so it stays null.</summary>
        public IAnimator animator;
        public Dictionary<string, AnimationMetaData> activeAnimationsByAnimCode = new Dictionary<string, AnimationMetaData>();

        public BlockEntityAnimationUtil(ICoreAPI api, BlockEntity be) { this.api = api; this.be = be; }

        public virtual void InitializeAnimator(string cacheDictKey, Shape shape = null, ITexPositionSource texSource = null, Vec3f rotationDeg = null)
            => Shape = shape;

        public virtual bool StartAnimation(AnimationMetaData meta)
        {
            meta.Code ??= meta.Animation;
            if (activeAnimationsByAnimCode.ContainsKey(meta.Code)) return false;
            activeAnimationsByAnimCode[meta.Code] = meta;
            return true;
        }

        public virtual void StopAnimation(string code) => activeAnimationsByAnimCode.Remove(code);

        public virtual void Dispose() => activeAnimationsByAnimCode.Clear();
    }
}
