// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>Plays animations of a shape: started animations run by frame time, the renderer draws nothing.</summary>
    public class AnimationUtil
    {
        public IAnimator animator = new AnimatorImpl();
        public AnimatableRenderer renderer = new AnimatableRenderer();
        public Dictionary<string, AnimationMetaData> activeAnimationsByAnimCode = new Dictionary<string, AnimationMetaData>();
        public Vintagestory.API.MathTools.Vec3d Position;
        public int Dimension;

        public AnimationUtil() { }

        /// <summary>Animates a shape placed at a world position in a dimension.</summary>
        public AnimationUtil(ICoreAPI api, Vintagestory.API.MathTools.Vec3d position, int dimension) { Position = position; Dimension = dimension; }

        /// <summary>Builds the shape's mesh and animator (the stand-in builds an empty mesh and keeps its own animator).</summary>
        public void InitializeShapeAndAnimator(string cacheDictKey, Shape shape, ITexPositionSource texSource, Vintagestory.API.MathTools.Vec3f rotationDeg, out MeshData meshdata)
        {
            // The shape, texture source and rotation are ignored here, while the host tesselates
            // the shape into this mesh and builds the animator from it.
            meshdata = new MeshData();
        }

        public void Dispose() { activeAnimationsByAnimCode.Clear(); renderer = null; }

        public bool StartAnimation(AnimationMetaData meta)
        {
            meta.Init();
            if (activeAnimationsByAnimCode.ContainsKey(meta.Code)) return false;
            // Every started animation gets a fixed 30-frame length in this stub, whereas the host
            // takes the frame count from the shape's animation of that name.
            activeAnimationsByAnimCode[meta.Code] = meta;
            ((AnimatorImpl)animator).States[meta.Code] = new RunningAnimation { meta = meta, Animation = new Animation { Code = meta.Code, QuantityFrames = 30 }, Active = true, Running = true, EasingFactor = 1f };
            return true;
        }

        public void StopAnimation(string code)
        {
            if (code == null) return;
            activeAnimationsByAnimCode.Remove(code);
            if (((AnimatorImpl)animator).States.TryGetValue(code, out var state)) { state.Active = false; state.Running = false; state.EasingFactor = 0f; }
        }

        /// <summary>Advances running animations by dt (30 frames per second times the animation speed).</summary>
        public void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            foreach (var state in ((AnimatorImpl)animator).States.Values)
            {
                if (!state.Running || state.Animation.QuantityFrames <= 0) continue;
                state.CurrentFrame += dt * 30f * (state.meta?.AnimationSpeed ?? 1f);
                while (state.CurrentFrame >= state.Animation.QuantityFrames)
                {
                    state.CurrentFrame -= state.Animation.QuantityFrames;
                    state.Iterations++;
                }
            }
        }

        private class AnimatorImpl : IAnimator
        {
            public readonly Dictionary<string, RunningAnimation> States = new Dictionary<string, RunningAnimation>();
            public AttachmentPointAndPose GetAttachmentPointPose(string code) => null;
            public RunningAnimation GetAnimationState(string code) => code != null && States.TryGetValue(code, out var s) ? s : null;
            public ElementPose GetPosebyName(string name, System.StringComparison stringComparison = System.StringComparison.InvariantCultureIgnoreCase) => null;
        }
    }
}
