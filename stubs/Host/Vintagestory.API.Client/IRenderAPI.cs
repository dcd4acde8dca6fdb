// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public interface IRenderAPI
    {
        /// <summary>Loads the texture asset once and hands out its id (0 when the asset is missing).</summary>
        void GetOrLoadTexture(AssetLocation name, ref LoadedTexture intoTexture);
        /// <summary>Loads the texture asset once and hands out its id (0 when the asset is missing).</summary>
        int GetOrLoadTexture(AssetLocation name);
        void LoadOrUpdateTextureFromRgba(int[] rgbaPixels, bool linearMag, int clampMode, ref LoadedTexture intoTexture);
        void RemoveTexture(AssetLocation name);
        void BindTexture2d(int textureid);
        void RenderTexture(int textureid, double posX, double posY, double width, double height, float z = 50);
        int FrameWidth { get; }
        /// <summary>The perception effects by code.</summary>
        PerceptionEffects PerceptionEffects { get; }
        int FrameHeight { get; }
        /// <summary>The column-major camera matrices of the 3D pass.</summary>
        double[] PerspectiveViewMat { get; }
        double[] PerspectiveProjectionMat { get; }
        float[] CurrentProjectionMatrix { get; }
        float[] CameraMatrixOriginf { get; }
        double[] CameraMatrixOrigin { get; }
        /// <summary>The current model-view matrix (the stand-in's is the identity).</summary>
        float[] CurrentModelviewMatrix => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        void GLDepthMask(bool on) { }
        void GlLoadMatrix(double[] matrix) { }
        /// <summary>Renders the stack into a free space of the atlas and hands the space's id to onComplete (the stand-in draws nothing and hands out no space).</summary>
        bool RenderItemStackToAtlas(ItemStack stack, ITextureAtlasAPI atlas, int size, System.Action<int> onComplete, int color = -1, float sepiaLevel = 0f, float scale = 1f) => false;
        IShaderProgram CurrentActiveShader { get; }
        /// <summary>How the slot's stack is drawn for the target (the stand-in has no meshes, so no model).</summary>
        ItemRenderInfo GetItemStackRenderInfo(ItemSlot inSlot, EnumItemRenderTarget ground, float dt) => new ItemRenderInfo();
        /// <summary>Where the stack's texture lies in its atlas (the stand-in's atlases hold none).</summary>
        TextureAtlasPosition GetTextureAtlasPosition(ItemStack itemstack) => null;
        /// <summary>Draws the slot's stack at a GUI position.</summary>
        void RenderItemstackToGui(Vintagestory.API.Common.ItemSlot inSlot, double posX, double posY, double posZ, double size, int color, bool shading = true, bool rotate = false, bool showStackSize = true);
        void Render2DTexture(int textureid, float posX, float posY, float width, float height, float z = 50, Vec4f color = null);
        void Render2DLoadedTexture(LoadedTexture textTexture, float posX, float posY, float z = 50);
        void RenderRectangle(float posX, float posY, float posZ, float width, float height, int color);
        MeshRef UploadMesh(MeshData data);
        MultiTextureMeshRef UploadMultiTextureMesh(MeshData data);
        void RenderMultiTextureMesh(MultiTextureMeshRef mmr, string textureSampleName, int textureNumber = 0);
        /// <summary>The standard shader, in use and set for drawing at that block position.</summary>
        IStandardShaderProgram StandardShader { get; }
        IStandardShaderProgram PreparedStandardShader(int posX, int posY, int posZ, Vec4f colorMul = null);
        void GlDisableCullFace();
        void GlEnableCullFace();
        Vec3f AmbientColor { get; }
        Vec4f FogColor { get; }
        float FogMin { get; }
        float FogDensity { get; }
        void RenderMesh(MeshRef meshRef);
        void DeleteMesh(MeshRef meshRef);
        void GlToggleBlend(bool blend, EnumBlendMode blendMode = EnumBlendMode.Standard);
        void GLDisableDepthTest();
        void GLEnableDepthTest();
        void PushScissor(ElementBounds bounds, bool stacking = false);
        void PopScissor();
        void GlScissor(int x, int y, int width, int height);
        void GlScissorFlag(bool enable);
        /// <summary>Width of the lines RenderLine draws.</summary>
        float LineWidth { get; set; }
        /// <summary>Draws a line between two points given relative to origin, in the rgba color.</summary>
        void RenderLine(BlockPos origin, float posX1, float posY1, float posZ1, float posX2, float posY2, float posZ2, int color);
        /// <summary>Values the shaders read each frame.</summary>
        DefaultShaderUniforms ShaderUniforms { get; }
        void AddPointLight(IPointLight pointlight);
        void RemovePointLight(IPointLight pointlight);
        /// <summary>Replaces parts of an uploaded mesh with the given data.</summary>
        void UpdateMesh(MeshRef meshRef, MeshData updatedata);
        void Render2DTexturePremultipliedAlpha(int textureid, float posX, float posY, float width, float height, float z = 50, Vec4f color = null);
        /// <summary>Decodes png bytes into a bitmap.</summary>
        BitmapRef BitmapCreateFromPng(byte[] pngdata);
        void GlPushMatrix();
        void GlPopMatrix();
        void GlTranslate(float x, float y, float z);
        void GlRotate(float angle, float x, float y, float z);
        /// <summary>The host's frame buffers, indexed by EnumFrameBuffer.</summary>
        System.Collections.Generic.List<FrameBufferRef> FrameBuffers { get; }
        FrameBufferRef CurrentFrameBuffer { get; set; }
        FrameBufferRef CreateFrameBuffer(FramebufferAttrs fbAttrs);
        void ClearFrameBuffer(FrameBufferRef framebuffer, float[] clearColor, bool clearDepthBuffer = true, bool clearColorBuffers = true);
        void DestroyFrameBuffer(FrameBufferRef framebuffer);
        /// <summary>Gives the texture an id.</summary>
        void GenTexture(RawTexture data);
        void GLDeleteTexture(int textureId);
        void GlViewport(int x, int y, int width, int height);
        void RenderEntityToGui(float dt, Vintagestory.API.Common.Entities.Entity entity, double posX, double posY, double posZ, float yawDelta, float size, int color);
    }
}
