// Stand-in for the host game's API.
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Draws an entity from its shape, tilted by its angles (nothing is drawn in the stand-in).</summary>
    public class EntityShapeRenderer : EntityRenderer, ITexPositionSource
    {
        public float nowSwivelRad;
        public float xangle, yangle, zangle;
        /// <summary>Set once the entity has loaded; tesselation waits for it.</summary>
        protected bool loaded;
        public CompositeShape OverrideCompositeShape;
        public Shape OverrideEntityShape;
        public string[] OverrideSelectiveElements;
        /// <summary>The entity's own textures, captured before tesselation.</summary>
        protected ITexPositionSource defaultTexSource;
        /// <summary>The shape and composite the last tesselation used.</summary>
        protected CompositeShape compositeShape;
        protected Shape entityShape;
        /// <summary>Whether frost is drawn on the entity, and how strongly (0..1).</summary>
        protected bool frostable = true;
        public Func<float> getFrostAlpha;
        protected float targetFrostAlpha;
        /// <summary>The entity's model matrix, and the one of the item it holds.</summary>
        public float[] ModelMat = Vintagestory.API.MathTools.Mat4f.Create();
        protected Vintagestory.API.MathTools.Matrixf ItemModelMat = new Vintagestory.API.MathTools.Matrixf();
        /// <summary>The projection matrices of the first-person hand and of the world (null when not in first person).</summary>
        public float[] pMatrixHandFov, pMatrixNormalFov;
        /// <summary>The light at the entity (rgb, sun).</summary>
        protected Vintagestory.API.MathTools.Vec4f lightrgbs = new Vintagestory.API.MathTools.Vec4f(1, 1, 1, 1);
        /// <summary>The entity as an agent (null for others).</summary>
        protected EntityAgent eagent;

        public EntityShapeRenderer(Entity entity, ICoreClientAPI api) : base(entity, api) { eagent = entity as EntityAgent; }

        /// <summary>The standard shader, made ready to draw the entity's items.</summary>
        protected IShaderProgram getReadyShader() { var prog = capi.Render.CurrentActiveShader; prog?.Use(); return prog; }

        /// <summary>Draws a held item at its attachment point (nothing is drawn in the stand-in).</summary>
        protected virtual void RenderItem(float dt, bool isShadowPass, ItemStack stack, AttachmentPointAndPose apap, ItemRenderInfo renderInfo) { }

        public virtual TextureAtlasPosition this[string textureCode] => defaultTexSource?[textureCode];

        public virtual ITexPositionSource GetTextureSource() => new NoTextures();

        sealed class NoTextures : ITexPositionSource { public TextureAtlasPosition this[string textureCode] => null; }

        public virtual void OnEntityLoaded() { loaded = true; TesselateShape(); }

        /// <summary>Builds the entity's mesh (the stand-in keeps none).</summary>
        public virtual void TesselateShape() => TesselateShape(mesh => { });

        public virtual void TesselateShape(Action<MeshData> onMeshDataReady, string[] overrideSelectiveElements = null) { }
    }
}
