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

        /// <summary>Called with each mesh made by CreateMesh.</summary>
        public System.Action<MeshData> OnAfterTesselate;

        /// <summary>Meshes the shape (else the block's own shape) for animation; the stand-in's mesh is empty.</summary>
        public virtual MeshData CreateMesh(string cacheDictKey, Shape shape, out Shape resultingShape, ITexPositionSource texSource, TesselationMetaData meta = null)
        {
            resultingShape = shape ?? (be?.Block?.Shape?.Base == null ? null : Shape.TryGet(api, be.Block.Shape.Base.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json")));
            var mesh = new MeshData();
            OnAfterTesselate?.Invoke(mesh);
            return mesh;
        }

        public virtual void InitializeAnimator(string cacheDictKey, MeshData meshdata, Shape shape, Vec3f rotationDeg, EnumRenderStage renderStage = EnumRenderStage.Opaque)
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
