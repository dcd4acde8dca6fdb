using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Footprints.src.components.Footprints;
using Footprints.src.managers.rendering;
using Footprints.src.utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Footprints
{
    /// <summary>
    /// Client renderer of the footprint decals. It keeps every print by id and by the block space
    /// it lies in, never more than MaxFootprints (the oldest give way), drops expired prints, and
    /// each frame draws up to MaxVisibleFootprints visible prints as flat textured quads whose
    /// alpha is the print's intensity times its remaining life.
    /// </summary>
    public class FootprintRenderer : IRenderer, IDisposable
    {
        /// <summary>Texels per block: a 8 px wide print is a quarter block wide.</summary>
        private const float TexelsPerBlock = 32f;

        /// <summary>Read by the LOD worker thread, hence concurrent.</summary>
        public readonly ConcurrentDictionary<int, Footprint> footprints = new();
        public static Dictionary<BlockPos, List<Footprint>> footprintsByBlock = new();

        private static FootprintRenderer instance;
        private static readonly object sync = new();
        private readonly LinkedList<Footprint> byAge = new();
        private readonly Dictionary<int, MeshRef> meshes = new();
        private readonly ICoreClientAPI capi;

        public double RenderOrder => 0.37;
        public int RenderRange => 99;

        public FootprintRenderer(ICoreClientAPI capi)
        {
            this.capi = capi;
            instance = this;
            lock (sync) footprintsByBlock = new Dictionary<BlockPos, List<Footprint>>();
            TexturesManager.LoadAtlas(capi);
            capi.Event.RegisterRenderer(this, EnumRenderStage.OIT, "footprints");
        }

        /// <summary>
        /// Lays a print at pos, moved onto the surface under the entity, and returns where it lies.
        /// Returns null when there is no surface that takes prints there.
        /// </summary>
        public Vec3f AddFootprint(Entity entity, Vec3f pos, float yawDeg, bool isForPlayer, bool leftFoot, float intensity, EPrintTexture texture, int textureIndex)
        {
            if (entity == null || pos == null) return null;
            Vec3f onSurface = Footprint.ProcessPos(pos, entity);
            if (onSurface == null) return null;

            lock (sync)
            {
                int max = Math.Max(1, Core.ConfigClient.MaxFootprints);
                while (byAge.Count >= max) RemoveLocked(byAge.First.Value);

                var footprint = new Footprint(onSurface, yawDeg, isForPlayer, leftFoot, intensity, texture, true, textureIndex);
                if (footprints.TryGetValue(footprint.Id, out var sameId)) RemoveLocked(sameId);
                footprints[footprint.Id] = footprint;
                byAge.AddLast(footprint);
                var key = BlockOf(footprint);
                if (!footprintsByBlock.TryGetValue(key, out var list)) footprintsByBlock[key] = list = new List<Footprint>();
                list.Add(footprint);
                return footprint.Position;
            }
        }

        public static void RemoveFootprint(Footprint footprint)
        {
            if (footprint == null) return;
            lock (sync) instance?.RemoveLocked(footprint);
        }

        private void RemoveLocked(Footprint footprint)
        {
            footprints.TryRemove(footprint.Id, out _);
            byAge.Remove(footprint);
            var key = BlockOf(footprint);
            if (footprintsByBlock.TryGetValue(key, out var list) && list.Remove(footprint) && list.Count == 0) footprintsByBlock.Remove(key);
            if (meshes.Remove(footprint.Id, out var mesh)) capi.Render.DeleteMesh(mesh);
        }

        /// <summary>The block space the print lies in: the one above a full block, or the snow layer's own.</summary>
        private static BlockPos BlockOf(Footprint footprint)
            => new BlockPos((int)Math.Floor(footprint.Position.X), (int)Math.Floor(footprint.Position.Y), (int)Math.Floor(footprint.Position.Z));

        /// <summary>
        /// Half width and half length of the decal in blocks: small, medium and large prints are
        /// 6, 10 and 16 texels across; the custom player print takes its configured texel size.
        /// </summary>
        public static (double halfW, double halfH) GetDecalHalfSize(EPrintTexture texture, int textureIndex)
        {
            if (texture == EPrintTexture.playerCustom && Core.ConfigClient != null)
            {
                return (Core.ConfigClient.CustomPlayerTextureWidth / TexelsPerBlock / 2, Core.ConfigClient.CustomPlayerTextureHeight / TexelsPerBlock / 2);
            }
            float texels = UVCoordStorage.GetSizeTypeFromTexture(texture) switch { 1 => 6, 3 => 16, _ => 10 };
            return (texels / TexelsPerBlock / 2, texels / TexelsPerBlock / 2);
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (!Core.ConfigClient.FootprintEffect) return;
            bool lowRes = Core.ConfigClient.LowResolution;
            List<Footprint> shown;
            lock (sync)
            {
                foreach (var expired in byAge.Where(f => f.IsExpired).ToList()) RemoveLocked(expired);
                shown = byAge.Where(f => f.Visible).Take(Math.Max(0, Core.ConfigClient.MaxVisibleFootprints)).ToList();
            }

            Vec3d cam = capi.World.Player?.Entity?.CameraPos ?? new Vec3d();
            capi.Render.GlToggleBlend(true);
            foreach (var footprint in shown)
            {
                var uv = UVCoordStorage.GetCoords(footprint, lowRes);
                if (uv == null) continue;
                var size = UVCoordStorage.GetImageDimension(lowRes, footprint.Texture);
                var uvRect = UVCoordStorage.NormalizeUV(uv.Value, size.X, size.Y);

                var prog = capi.Render.PreparedStandardShader((int)footprint.Position.X, (int)footprint.Position.Y, (int)footprint.Position.Z,
                    new Vec4f(1, 1, 1, footprint.Intensity * footprint.RemainingLifeFraction));
                capi.Render.BindTexture2d(TexturesManager.GetTexture(lowRes, footprint.Texture));
                prog.ModelMatrix = new Matrixf().Identity()
                    .Translate(footprint.Position.X - cam.X, footprint.Position.Y - cam.Y, footprint.Position.Z - cam.Z)
                    .RotateYDeg(footprint.YawDeg).Values;
                capi.Render.RenderMesh(MeshOf(footprint, uvRect.X, uvRect.Y, uvRect.Z, uvRect.W));
                prog.Stop();
            }
            capi.Render.GlToggleBlend(false);
        }

        /// <summary>A flat quad centred on the print, its length along the walking direction, mirrored for the left foot.</summary>
        private MeshRef MeshOf(Footprint footprint, float u1, float v1, float u2, float v2)
        {
            if (meshes.TryGetValue(footprint.Id, out var mesh)) return mesh;
            (double halfW, double halfH) = GetDecalHalfSize(footprint.Texture, footprint.TextureIndex);
            float w = (float)halfW, h = (float)halfH;
            if (footprint.LeftFoot) (u1, u2) = (u2, u1);
            var data = new MeshData(4, 6)
            {
                xyz = new[] { -w, 0, -h, w, 0, -h, w, 0, h, -w, 0, h },
                Uv = new[] { u1, v2, u2, v2, u2, v1, u1, v1 },
                Rgba = Enumerable.Repeat((byte)255, 16).ToArray(),
                Indices = new[] { 0, 1, 2, 0, 2, 3 },
                VerticesCount = 4,
                IndicesCount = 6
            };
            return meshes[footprint.Id] = capi.Render.UploadMesh(data);
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);
            lock (sync)
            {
                foreach (var mesh in meshes.Values) capi.Render.DeleteMesh(mesh);
                meshes.Clear();
                footprints.Clear();
                byAge.Clear();
                footprintsByBlock = new Dictionary<BlockPos, List<Footprint>>();
                if (instance == this) instance = null;
            }
        }
    }
}
