/*
 * Draws molten metal in a sand casting block as flat, temperature-glowing quads. When the block
 * entity is a flowing channel, it draws a surface near the block top. When it is a mold, it draws
 * a surface that rises with the fill level, plus a short pour tongue toward the connected side.
 * One quad mesh is uploaded once and placed by a new model matrix for each draw. Update copies
 * fill level, temperature, metal stack and ingot texture from the block entity into the renderer's
 * properties. For channels, RenderChannelMetal reads those values from the entity each frame.
 * SetupShaderCommon turns them into glow and a bound texture.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using IndustrialStory;
namespace IndustrialStory
{
    /// <summary>
    /// Renders liquid metal in a sand casting mold or channel,
    /// plus the pour tongue extending from the mold toward its connection.
    /// </summary>
    public class CastingSandRenderer : IRenderer
    {
        //  fields 
        private readonly BlockPos pos;
        private readonly ICoreClientAPI api;
        /// <summary>
        /// Uploaded in the constructor and freed in Dispose; every draw call reuses it with a
        /// different transform.
        /// </summary>
        private MeshRef channelMeshRef;    // shared quad for channel, mold and pour tongue
        private readonly BlockEntityCastingSand blockEntity;
        /// <summary>
        /// Reset with Identity() before every draw, so a transform from one quad never leaks into
        /// the next.
        /// </summary>
        private Matrixf modelMat = new Matrixf();
        private const float ChannelMetalY = 0.99375f;   // 31.8f / 32
        private const float TongueY       = 0.99375f;   // 31.8f / 32
        //  IRenderer 
        public double RenderOrder => 0.5;
        public int RenderRange => 24; // Declare an extended visible distance. Otherwise moving the camera just a bit further away from the block will make it disappear.
        /// <summary>
        /// Ratio of filled units to required units, computed in Update; RenderMoldMetal draws
        /// nothing at zero or below.
        /// </summary>
        public float FillLevel { get; set; } // 0-1, set by BE
        public float Temperature { get; set; } // °C, set by BE
        public AssetLocation TextureName { get; set; } // Texture for metal rendering
        public ItemStack MetalStack { get; set; } // Metal alloy itemstack for proper temp/color
        /// <summary>
        /// Refreshed in the constructor and in Update, but OnRenderFrame branches on the block
        /// entity's IsChannel directly.
        /// </summary>
        public bool IsChannel { get; private set; }
        public bool IsChannelFlowing { get; set; }
        // Pour tongue: 1 voxel = 1/32 block
        // Tongue length (along stream axis) in voxels, varies by item size
        private static int GetPourTongueVoxels(string blockState)
        {
            switch (blockState)
            {
                case "blade-falx": return 4;
                case "helvehammer": return 5;
                case "lamellae": return 2;
                case "prospectingpick": return 4;
                case "doubleingot": return 9;
                
                case "anvil": return 4;
                case "pickaxe": return 4;
                case "shovel": return 4;
                case "hoe": return 7;
                case "axe": return 5;
                case "hammer": return 4;
                
                default: return 0;                 // No pour tongue
            }
        }
        //  constructor 

        public CastingSandRenderer(BlockEntityCastingSand be, ICoreClientAPI capi)
        {
            this.pos = be.Pos;
            this.api = capi;
            this.blockEntity = be;
            // Normal casting renderers are created for both mold and channel blocks.
            // Keep the cached channel state in sync so either renderer still draws channel metal.
            IsChannel = be.IsChannel;
            CreateChannelMesh();
        }
        private void CreateChannelMesh()
        {
            // Every vertex gets opaque white colour (4 vertices × 4 bytes set to 255), so the
            // bound texture and glow show unchanged. The zeroed flags add no per-vertex render
            // flags, and the UVs map the full texture once across the quad.
            MeshData channelMesh = QuadMeshUtil.GetQuad();
            channelMesh.Rgba = new byte[4 * 4];
            channelMesh.Rgba.Fill((byte)255);
            channelMesh.Flags = new int[4 * 4];
            channelMesh.Uv = new float[]
            {
                1, 1,
                0, 1,
                0, 0,
                1, 0
            };
            channelMeshRef = api.Render.UploadMesh(channelMesh);
        }
        //  render loop 
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            #region if channel, add metal
                // The channel case is tested first, so a block entity reporting both channel and
                // mold draws only channel metal.
                if (blockEntity.IsChannel)
                {
                    RenderChannelMetal();
                    return;
                }
            #endregion
            #region if mold, add metal & projecting
            if (blockEntity.IsMold)
            {
                RenderMoldMetal();
                RenderMoldPourTongue();
                return;
            }
            #endregion
        }
        private void RenderMoldMetal()
        {
            // Update clears TextureName when the mold empties, so an empty mold draws nothing even
            // if FillLevel was left positive.
            if (FillLevel <= 0 || TextureName == null) return;
            IRenderAPI rpi = api.Render;
            Vec3d camPos = api.World.Player.Entity.CameraPos;
            // Culling is off so the single flat quad is visible from above and below; it is
            // re-enabled after drawing.
            rpi.GlDisableCullFace();
            IStandardShaderProgram prog = rpi.StandardShader;
            prog.Use();
            SetupShaderCommon(prog, rpi);
            // Surface height runs from channel_y when empty to mold_y when full. For a non-anvil
            // mold at FillLevel 0.5: 26/32 = 0.8125, mold_y = 0.99375 - 0.0625 = 0.93125, so yPos
            // = 0.8125 + 0.5 × 0.11875 = 0.871875. An anvil starts much lower, at 6/32.
            float channel_y =  blockEntity.BlockState == "anvil" ? 6f/32f : 26f/32f;;
            float mold_y = 0.99375f - (2f / 32f);
            float yPos = channel_y + FillLevel * (mold_y - channel_y);
            // The quad is rotated a quarter turn about X so it lies horizontal; Scale then sets
            // its X/Z footprint, and the Z scale of 1 has no effect on a flat quad.
            prog.ModelMatrix = modelMat.Identity()
                .Translate(pos.X - camPos.X, pos.Y - camPos.Y, pos.Z - camPos.Z)
                .Translate(.5f,yPos  , .5f)
                .RotateX(GameMath.PIHALF)
                .Scale(14f/32f, 14f/32f, 1f)
                .Values;
            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
            rpi.RenderMesh(channelMeshRef);
            prog.Stop();
            rpi.GlEnableCullFace();
        }
        private void RenderChannelMetal()
        {
            // Channel metal rendering - occurs when channel is flowing and has metal type
            if (!blockEntity.IsChannelFlowing || blockEntity.ChannelMetalType == null) return;
            IRenderAPI rpi = api.Render;
            Vec3d camPos = api.World.Player.Entity.CameraPos;
            // Set temperature and metal stack from BE
            Temperature = blockEntity.ChannelPourTemperature;
            MetalStack = blockEntity.ChannelMetalType;
            // LastCodePart(0) takes the last hyphen-separated part of the metal's code, and that
            // becomes the ingot texture's file name.
            string metalCode = blockEntity.ChannelMetalType.Collectible.LastCodePart(0);
            TextureName = new AssetLocation("game:block/metal/ingot/" + metalCode + ".png");
            rpi.GlDisableCullFace();
            IStandardShaderProgram prog = rpi.StandardShader;
            prog.Use();
            SetupShaderCommon(prog, rpi);
            // Position at block center, at the channel metal surface
            prog.ModelMatrix = modelMat.Identity()
                .Translate(pos.X - camPos.X, pos.Y - camPos.Y, pos.Z - camPos.Z)
                .Translate(0.5f, ChannelMetalY, 0.5f)  
                .RotateX(GameMath.PIHALF)
                .Scale(16f/32f, 16f/32f, 1f)  
                .Values;
            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
            rpi.RenderMesh(channelMeshRef);
            prog.Stop();
            rpi.GlEnableCullFace();
        }
        private void RenderMoldPourTongue()
        {
            // The tongue needs an active pour, a known connection side and metal in the mold; any
            // missing condition skips the draw before the shader is touched.
            if (!blockEntity.IsPourActive) return;
            if (blockEntity.MoldConnectionDirection == null) return;
            if (blockEntity.MetalContent == null) return;
            int tongueVoxels = GetPourTongueVoxels(blockEntity.BlockState);
            if (tongueVoxels <= 0) return;
            IRenderAPI rpi = api.Render;
            Vec3d camPos = api.World.Player.Entity.CameraPos;
            rpi.GlDisableCullFace();
            IStandardShaderProgram prog = rpi.StandardShader;
            prog.Use();
            SetupShaderCommon(prog, rpi);
            // tongue is 4 voxels wide out of 32
            float guideWidth = 4f/32f;
            // Converts voxels to block units, e.g. 4 voxels gives 0.125.
            float lenScale = tongueVoxels / 32f;
            float x, y, mx, mz;
            // The variable y holds the Z offset within the block. For "north" with 9 voxels, the
            // quad is centred at x 0.5, z 0.28125, with a footprint of 0.125 in X and 0.28125 in
            // Z. East and west swap the axes, so the long side runs along X.
            switch (blockEntity.MoldConnectionDirection)
            {
                case "north":  x = 0.5f;        y = lenScale;    mx = guideWidth; mz = lenScale;   break;
                case "south":  x = 0.5f;        y = 1f-lenScale; mx = guideWidth; mz = lenScale;   break;
                case "east":   x = 1f-lenScale; y = 0.5f;        mx = lenScale;   mz = guideWidth; break;
                case "west":   x = lenScale;    y = 0.5f;        mx = lenScale;   mz = guideWidth; break;
                // An unknown direction arrives after Use and GlDisableCullFace have already run,
                // so the shader is stopped and culling restored before leaving.
                default: prog.Stop(); rpi.GlEnableCullFace(); return;
            }
            prog.ModelMatrix = modelMat.Identity()
                .Translate(pos.X - camPos.X + x, pos.Y - camPos.Y + TongueY, pos.Z - camPos.Z + y)
                .RotateX(GameMath.PIHALF)
                .Scale(mx, mz, 1f)  // X/Z footprint of the tongue
                .Values;
            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
            rpi.RenderMesh(channelMeshRef);
            prog.Stop();
            rpi.GlEnableCullFace();
        }
        //  shader setup 
        private void SetupShaderCommon(IStandardShaderProgram prog, IRenderAPI rpi)
        {
            prog.RgbaAmbientIn = rpi.AmbientColor;
            prog.RgbaFogIn = rpi.FogColor;
            prog.FogMinIn = rpi.FogMin;
            prog.FogDensityIn = rpi.FogDensity;
            prog.RgbaTint = ColorUtil.WhiteArgbVec;
            prog.DontWarpVertices = 0;
            prog.AddRenderFlags = 0;
            prog.ExtraGodray = 0;
            // Normal shading is off, so the flat quad is not darkened by its face direction.
            prog.NormalShaded = 0;
            // Metal average color drives the temperature glow.
            if (MetalStack != null)
            {
                // The item's first texture is preferred, else the block's inventory texture. The
                // atlas is chosen to match, because a texture sub-id only has meaning within its
                // own atlas.
                CompositeTexture tex = MetalStack.Item?.FirstTexture ?? MetalStack.Block?.FirstTextureInventory;
                if (tex != null)
                {
                    ITextureAtlasAPI atlas = MetalStack.Item != null ? api.ItemTextureAtlas : api.BlockTextureAtlas;
                    prog.AverageColor = ColorUtil.ToRGBAVec4f(atlas.GetAverageColor(tex.Baked.TextureSubId));
                }
                // Temperature glow mode is switched on only when a metal stack is known.
                prog.TempGlowMode = 1;
            }
            // Temperature-based metal color: heat-lit lava-like glow derived from
            // the current pour temperature.
            Vec4f light = api.World.BlockAccessor.GetLightRGBs(this.pos.X, this.pos.Y, this.pos.Z);
            int temp = (int)Temperature;
            float[] incandColor = ColorUtil.GetIncandescenceColorAsColor4f(temp);
            // Glow starts at 550°: 700° gives 75 (alpha about 0.29), while 1100° gives 275,
            // clamped to 255. Below 550° there is no glow.
            int extraGlow = (int)GameMath.Clamp((Temperature - 550f) / 2f, 0, 255);
            prog.RgbaLightIn = light;
            prog.RgbaGlowIn = new Vec4f(incandColor[0], incandColor[1], incandColor[2], extraGlow / 255f);
            prog.ExtraGlow = extraGlow;
            if (TextureName != null)
            {
                // Binds the ingot texture for the RenderMesh call that follows; when TextureName
                // is null, whatever texture is currently bound is used.
                int texId = api.Render.GetOrLoadTexture(TextureName);
                rpi.BindTexture2d(texId);
            }
        }
        //  update loop 

        public void Update()
        {
            IsChannel = blockEntity.IsChannel;
            if (blockEntity.IsMold && blockEntity.MetalContent != null && blockEntity.FillLevel > 0) 
            {
                // Example: 50 filled units of 100 required gives FillLevel 0.5.
                FillLevel = (float)blockEntity.FillLevel / (float)blockEntity.RequiredUnits;;
                Temperature = blockEntity.Temperature;
                // BlockEntity's MetalContent is an ItemStack with the current temp and metal type - use that instead of separate fields
                MetalStack = blockEntity.MetalContent;
                string metalCode = blockEntity.MetalContent.Collectible.LastCodePart(0);
                TextureName = new AssetLocation("game:block/metal/ingot/" + metalCode + ".png");
            }
            else if (!blockEntity.IsChannel)
            {
                FillLevel = 0;
                TextureName = null; //Show nothing if mold is empty
                MetalStack = null;
            }
        }
        public void Dispose()
        {
            // Unregisters only from the opaque stage, then frees the shared quad mesh.
            api.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            channelMeshRef?.Dispose();
        }
    }
}
