// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>Hands out texture ids for existing texture assets; drawing calls draw nothing, the 2D and mesh draws are only listed in Drawn.</summary>
    public class RenderAPI : Vintagestory.Client.RenderAPIBase, IRenderAPI
    {
        readonly ICoreClientAPI capi;
        readonly Dictionary<AssetLocation, int> textureIds = new Dictionary<AssetLocation, int>();
        readonly Stack<ElementBounds> scissors = new Stack<ElementBounds>();
        public RenderAPI(ICoreClientAPI capi) { this.capi = capi; }

        /// <summary>What was drawn, e.g. "2d 3 at 10,20 size 16x16" or "mesh"; the host clears it never, tests may.</summary>
        public readonly List<string> Drawn = new List<string>();
        /// <summary>
        /// Fixed at 1280 by 800 in this stub, whereas the game's client reports the size of its
        /// window.
        /// </summary>
        public int FrameWidth { get; set; } = 1280;
        public PerceptionEffects PerceptionEffects { get; } = new PerceptionEffects();
        public int FrameHeight { get; set; } = 800;
        public double[] PerspectiveViewMat { get; set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        public double[] PerspectiveProjectionMat { get; set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        public float[] CurrentProjectionMatrix { get; set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        public float[] CameraMatrixOriginf { get; set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        public double[] CameraMatrixOrigin { get; set; } = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        /// <summary>Turns the camera to look along the pitch and yaw: the rotation's rows are the camera's right, up and back axes.</summary>
        public void LookAlong(float pitch, float yaw)
        {
            var f = Vintagestory.API.Common.Entities.EntityPos.GetViewVector(pitch, yaw);
            var r = new Vec3f((float)System.Math.Cos(yaw), 0, -(float)System.Math.Sin(yaw));
            var u = new Vec3f(r.Y * f.Z - r.Z * f.Y, r.Z * f.X - r.X * f.Z, r.X * f.Y - r.Y * f.X);
            CameraMatrixOriginf = new[] { r.X, u.X, -f.X, 0, r.Y, u.Y, -f.Y, 0, r.Z, u.Z, -f.Z, 0, 0, 0, 0, 1f };
            CameraMatrixOrigin = CameraMatrixOriginf.Select(v => (double)v).ToArray();
        }
        public IShaderProgram CurrentActiveShader => (capi as ClientCoreAPI)?.ShaderImpl.Current;
        public bool DepthTest = true;
        public int ScissorDepth => scissors.Count;

        public void GetOrLoadTexture(AssetLocation name, ref LoadedTexture intoTexture)
        {
            intoTexture ??= new LoadedTexture(capi);
            if (!textureIds.TryGetValue(name, out int id) && capi.Assets.TryGet(name) != null) textureIds[name] = id = textureIds.Count + 1;
            intoTexture.TextureId = id;
        }

        public int GetOrLoadTexture(AssetLocation name)
        {
            LoadedTexture tex = null;
            GetOrLoadTexture(name, ref tex);
            return tex.TextureId;
        }

        public void RemoveTexture(AssetLocation name) => textureIds.Remove(name);

        /// <summary>Gives the texture an id of its own when it has none yet.</summary>
        public void LoadOrUpdateTextureFromRgba(int[] rgbaPixels, bool linearMag, int clampMode, ref LoadedTexture intoTexture)
        {
            intoTexture ??= new LoadedTexture(capi);
            // Only hands out an id (100001, then 100002, and so on) and ignores the pixels, the
            // filter and the clamp mode, whereas the game's client uploads the pixels into a GL
            // texture.
            if (intoTexture.TextureId == 0) intoTexture.TextureId = 100000 + ++loadedRgbaTextures;
        }
        int loadedRgbaTextures;
        public int BoundTexture;
        public void BindTexture2d(int textureid) => BoundTexture = textureid;
        /// <summary>
        /// Draws nothing and, unlike Render2DTexture, records nothing in Drawn, whereas the game's
        /// client draws the texture.
        /// </summary>
        public void RenderTexture(int textureid, double posX, double posY, double width, double height, float z = 50) { }
        public void RenderItemstackToGui(ItemSlot inSlot, double posX, double posY, double posZ, double size, int color, bool shading = true, bool rotate = false, bool showStackSize = true) => Drawn.Add($"stack {inSlot?.Itemstack?.Collectible?.Code} at {posX:0.#},{posY:0.#}");
        public void Render2DTexture(int textureid, float posX, float posY, float width, float height, float z = 50, Vec4f color = null) => Drawn.Add($"2d {textureid} at {posX:0.#},{posY:0.#} size {width:0.#}x{height:0.#}");
        public void Render2DLoadedTexture(LoadedTexture textTexture, float posX, float posY, float z = 50) => Render2DTexture(textTexture.TextureId, posX, posY, textTexture.Width, textTexture.Height, z);
        public void RenderRectangle(float posX, float posY, float posZ, float width, float height, int color) => Drawn.Add($"rect at {posX:0.#},{posY:0.#} size {width:0.#}x{height:0.#}");
        /// <summary>
        /// Ignores the mesh data and uploads nothing, whereas the game's client sends the vertices
        /// to the GPU, and the returned reference points at that buffer.
        /// </summary>
        public MeshRef UploadMesh(MeshData data) => new MeshRef();
        public MultiTextureMeshRef UploadMultiTextureMesh(MeshData data) => new MultiTextureMeshRef();
        public void RenderMultiTextureMesh(MultiTextureMeshRef mmr, string textureSampleName, int textureNumber = 0)
        {
            if (mmr.Disposed) throw new System.ArgumentException("The mesh is disposed");
            Drawn.Add("mesh");
        }
        public IStandardShaderProgram StandardShader { get; } = new StandardShaderProgram();
        /// <summary>The standard shader, in use, so that what a renderer sets on it can be read back.</summary>
        public IStandardShaderProgram PreparedStandardShader(int posX, int posY, int posZ, Vec4f colorMul = null) { StandardShader.Use(); return StandardShader; }
        public bool CullFace = true;
        public void GlDisableCullFace() => CullFace = false;
        public void GlEnableCullFace() => CullFace = true;
        public Vec3f AmbientColor { get; set; } = new Vec3f(1, 1, 1);
        public Vec4f FogColor { get; set; } = new Vec4f(1, 1, 1, 1);
        public float FogMin { get; set; }
        public float FogDensity { get; set; }

        /// <summary>The standard shader: it keeps the uniforms set on it.</summary>
        public class StandardShaderProgram : IStandardShaderProgram
        {
            public readonly Dictionary<string, object> Uniforms = new Dictionary<string, object>();
            public IShader VertexShader { get; set; }
            public IShader FragmentShader { get; set; }
            public bool Disposed { get; private set; }
            public bool InUse { get; private set; } = true;
            public string PassName => "standard";
            public void BindTexture2D(string samplerName, int textureId, int textureNumber) => Uniforms[samplerName] = textureId;
            public bool Compile() => true;
            public void Use() => InUse = true;
            public void Stop() => InUse = false;
            public void Uniform(string uniformName, Vec4f value) => Uniforms[uniformName] = value;
            public void Uniform(string uniformName, float value) => Uniforms[uniformName] = value;
            public void Uniform(string uniformName, Vec3f value) => Uniforms[uniformName] = value;
            public void Uniform(string uniformName, Vec2f value) => Uniforms[uniformName] = value;
            public void UniformMatrix(string uniformName, float[] matrix) => Uniforms[uniformName] = matrix;
            public void Dispose() => Disposed = true;
            public int DontWarpVertices { set => Uniforms["dontWarpVertices"] = value; }
            public int AddRenderFlags { set => Uniforms["addRenderFlags"] = value; }
            public Vec3f RgbaAmbientIn { set => Uniforms["rgbaAmbientIn"] = value; }
            public Vec4f RgbaFogIn { set => Uniforms["rgbaFogIn"] = value; }
            public float FogMinIn { set => Uniforms["fogMinIn"] = value; }
            public float FogDensityIn { set => Uniforms["fogDensityIn"] = value; }
            public Vec4f RgbaTint { set => Uniforms["rgbaTint"] = value; }
            public Vec4f RgbaLightIn { set => Uniforms["rgbaLightIn"] = value; }
            public int ExtraGlow { set => Uniforms["extraGlow"] = value; }
            public float ExtraZOffset { set => Uniforms["extraZOffset"] = value; }
            public int NormalShaded { set => Uniforms["normalShaded"] = value; }
            public float ExtraGodray { set => Uniforms["extraGodray"] = value; }
            public float SsaoAttn { set => Uniforms["ssaoAttn"] = value; }
            public float AlphaTest { set => Uniforms["alphaTest"] = value; }
            public float OverlayOpacity { set => Uniforms["overlayOpacity"] = value; }
            public float[] ModelMatrix { set => Uniforms["modelMatrix"] = value; }
            public float[] ViewMatrix { set => Uniforms["viewMatrix"] = value; }
            public float[] ProjectionMatrix { set => Uniforms["projectionMatrix"] = value; }
            public int Tex2D { set => Uniforms["tex2d"] = value; }
            public Vec4f AverageColor { set => Uniforms["averageColor"] = value; }
            public int TempGlowMode { set => Uniforms["tempGlowMode"] = value; }
            public Vec4f RgbaGlowIn { set => Uniforms["rgbaGlowIn"] = value; }
        }
        public void RenderMesh(MeshRef meshRef) => Drawn.Add("mesh");
        public void DeleteMesh(MeshRef meshRef) { }
        /// <summary>
        /// Blending, scissoring, matrix transforms, clearing and the viewport change no GL state in
        /// this stub, whereas the game's client sets that state.
        /// </summary>
        public void GlToggleBlend(bool blend, EnumBlendMode blendMode = EnumBlendMode.Standard) { }
        public void GLDisableDepthTest() => DepthTest = false;
        public void GLEnableDepthTest() => DepthTest = true;
        public void PushScissor(ElementBounds bounds, bool stacking = false) => scissors.Push(bounds);
        public void PopScissor() { if (scissors.Count > 0) scissors.Pop(); }
        public void GlScissor(int x, int y, int width, int height) { }
        public void GlScissorFlag(bool enable) { }
        public float LineWidth { get; set; } = 1;
        public void Render2DTexturePremultipliedAlpha(int textureid, float posX, float posY, float width, float height, float z = 50, Vec4f color = null) => Render2DTexture(textureid, posX, posY, width, height, z, color);
        public BitmapRef BitmapCreateFromPng(byte[] pngdata) => BitmapExternal.FromPng(pngdata);
        /// <summary>Depth of the GL matrix stack (push minus pop).</summary>
        public int MatrixDepth;
        public void GlPushMatrix() => MatrixDepth++;
        public void GlPopMatrix() => MatrixDepth--;
        public void GlTranslate(float x, float y, float z) { }
        public void GlRotate(float angle, float x, float y, float z) { }
        public void RenderEntityToGui(float dt, Vintagestory.API.Common.Entities.Entity entity, double posX, double posY, double posZ, float yawDelta, float size, int color) => Drawn.Add($"entity {entity?.EntityId} at {posX:0.#},{posY:0.#} size {size:0.#}");
        public void RenderLine(BlockPos origin, float posX1, float posY1, float posZ1, float posX2, float posY2, float posZ2, int color)
            => Drawn.Add($"line at {origin} from {posX1:0.##},{posY1:0.##},{posZ1:0.##} to {posX2:0.##},{posY2:0.##},{posZ2:0.##} width {LineWidth:0.#} color {color:x8}");
        public DefaultShaderUniforms ShaderUniforms { get; } = new DefaultShaderUniforms();
        /// <summary>The point lights in the scene.</summary>
        public readonly List<IPointLight> PointLights = new List<IPointLight>();
        public void AddPointLight(IPointLight pointlight) => PointLights.Add(pointlight);
        public void RemovePointLight(IPointLight pointlight) => PointLights.Remove(pointlight);
        /// <summary>
        /// Updates nothing in this stub, and DeleteMesh frees nothing, whereas the game's client
        /// rewrites or deletes the GPU buffers.
        /// </summary>
        public void UpdateMesh(MeshRef meshRef, MeshData updatedata) { }

        List<FrameBufferRef> frameBuffers;
        /// <summary>Each of the host's frame buffers has the frame's size, two color textures and a depth texture.</summary>
        public List<FrameBufferRef> FrameBuffers => frameBuffers ??= Enumerable.Range(0, System.Enum.GetValues<EnumFrameBuffer>().Length)
            .Select(i => new FrameBufferRef { FboId = ++lastFbo, Width = FrameWidth, Height = FrameHeight, ColorTextureIds = new[] { ++lastTexture, ++lastTexture }, DepthTextureId = ++lastTexture }).ToList();
        public FrameBufferRef CurrentFrameBuffer { get; set; }
        int lastFbo, lastTexture = 200000;
        public readonly HashSet<int> DeletedTextures = new HashSet<int>();
        public FrameBufferRef CreateFrameBuffer(FramebufferAttrs fbAttrs) => new FrameBufferRef
        {
            FboId = ++lastFbo, Width = fbAttrs.Width, Height = fbAttrs.Height,
            ColorTextureIds = fbAttrs.Attachments.Where(a => a.AttachmentType != EnumFramebufferAttachment.DepthAttachment).Select(a => a.Texture.TextureId).ToArray(),
            DepthTextureId = fbAttrs.Attachments.FirstOrDefault(a => a.AttachmentType == EnumFramebufferAttachment.DepthAttachment)?.Texture.TextureId ?? 0
        };
        public void ClearFrameBuffer(FrameBufferRef framebuffer, float[] clearColor, bool clearDepthBuffer = true, bool clearColorBuffers = true) { }
        public void DestroyFrameBuffer(FrameBufferRef framebuffer) { if (CurrentFrameBuffer == framebuffer) CurrentFrameBuffer = null; }
        public void GenTexture(RawTexture data) => data.TextureId = ++lastTexture;
        /// <summary>
        /// Only adds the id to DeletedTextures and frees no texture, whereas the game's client
        /// deletes the GL texture.
        /// </summary>
        public void GLDeleteTexture(int textureId) => DeletedTextures.Add(textureId);
        public void GlViewport(int x, int y, int width, int height) { }
    }
}
