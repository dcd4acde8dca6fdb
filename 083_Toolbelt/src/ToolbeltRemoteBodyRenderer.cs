/*
 * Each opaque frame, it walks the online players other than the local one, refreshes a per-entity
 * RemoteState from the synced attributes, and draws each belt item at that player's lower-back
 * bone. For each player the order is: ReadStacks for the stacks and decoded transforms, then
 * UpdateMeshes, which uploads only slots whose item changed, then RenderPlayer, which picks each
 * slot's transform through TryGetTransform. States of players no longer online are freed at the
 * end of the frame. Dispose unregisters the renderer and frees every uploaded mesh.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Toolbelt
{
    /// <summary>
    /// Renders other players' belt items. Their toolbelt inventories are not on this client, so
    /// the stacks come from the watched attributes the server publishes ("toolbelt-s&lt;i&gt;",
    /// "toolbelt-qslots", "toolbelt-worn") and the transforms from "toolbelt-tcfg", falling back
    /// to the local transform manager where a player published none.
    /// </summary>
    public sealed class ToolbeltRemoteBodyRenderer : IRenderer, IDisposable
    {
        /// <summary>
        /// These keys must match the attributes the server writes. Slot i's stack is read from the
        /// prefix plus the index, such as toolbelt-s0.
        /// </summary>
        private const string WatchedKeyWorn = "toolbelt-worn";
        private const string WatchedKeySlotCount = "toolbelt-qslots";
        private const string WatchedKeySlotBytesPrefix = "toolbelt-s";
        private const string WatchedKeyTransformBytes = "toolbelt-tcfg";
        private const string BeltBoneName = "LowerBackAttachment";
        /// <summary>
        /// Uniform scale applied after each slot transform.
        /// </summary>
        private const float ItemScale = 0.6f;
        private const float DegToRad = MathF.PI / 180f;

        /// <summary>
        /// Per remote player cache: per slot, the uploaded mesh and the code|class key it was built
        /// from; this frame's stacks; and the last transform bytes with what they decoded to.
        /// </summary>
        private sealed class RemoteState
        {
            public readonly Dictionary<int, MultiTextureMeshRef> MeshRefs = new Dictionary<int, MultiTextureMeshRef>();
            public readonly Dictionary<int, string> SlotKeys = new Dictionary<int, string>();
            public readonly Dictionary<int, ItemStack> Stacks = new Dictionary<int, ItemStack>();
            /// <summary>
            /// Compared by reference, so decoding runs only when the attribute hands back a
            /// different array instance.
            /// </summary>
            public byte[] TransformBytes;
            public ToolbeltSlotTransformManager.SlotTransform[] Defaults;
            public Dictionary<EnumTool, ToolbeltSlotTransformManager.SlotTransform>[] ToolMap;
            public Dictionary<string, ToolbeltSlotTransformManager.SlotTransform>[] ItemMap;
        }

        private readonly ICoreClientAPI capi;
        private readonly ToolbeltSlotTransformManager fallback;
        /// <summary>
        /// Keyed by entity id. An entry is dropped in the first frame that no longer sees its
        /// player online.
        /// </summary>
        private readonly Dictionary<long, RemoteState> states = new Dictionary<long, RemoteState>();
        /// <summary>
        /// Reused every frame; itemMat is reset from modelMat before each item.
        /// </summary>
        private readonly Matrixf modelMat = new Matrixf();
        private readonly Matrixf itemMat = new Matrixf();
        private bool disposed;

        public ToolbeltRemoteBodyRenderer(ICoreClientAPI capi, ToolbeltSlotTransformManager fallback)
        {
            this.capi = capi;
            this.fallback = fallback;
        }

        public double RenderOrder => 1.06;
        public int RenderRange => 256;

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Draws only in the opaque stage and only after the player-ready event has fired.
            if (disposed || stage != EnumRenderStage.Opaque || !capi.PlayerReadyFired) return;
            var local = capi.World?.Player?.Entity;
            if (local == null) return;

            // Ids visited this frame; any other key in states is stale.
            var seen = new HashSet<long>();
            foreach (var player in capi.World.AllOnlinePlayers)
            {
                EntityPlayer ent = player?.Entity;
                if (ent == null || ent.EntityId == local.EntityId) continue;
                seen.Add(ent.EntityId);
                if (!states.TryGetValue(ent.EntityId, out var st)) states[ent.EntityId] = st = new RemoteState();
                int visible = ReadStacks(ent, st);
                // A player who wears no belt or publishes zero slots has their meshes freed at
                // once.
                if (visible <= 0) { ClearMeshes(st); continue; }
                UpdateMeshes(st);
                // Nothing is drawn when every mesh failed to generate or upload.
                if (st.MeshRefs.Count > 0) RenderPlayer(ent, local, st);
            }

            // Stale ids are collected first, because states cannot change while its keys are being
            // enumerated.
            var gone = new List<long>();
            foreach (var id in states.Keys) if (!seen.Contains(id)) gone.Add(id);
            foreach (var id in gone) { ClearMeshes(states[id]); states.Remove(id); }
        }

        /// <summary>Reads the published stacks and transforms; returns the visible slot count.</summary>
        private int ReadStacks(EntityPlayer ent, RemoteState st)
        {
            var wa = ent.WatchedAttributes;
            // Stacks are rebuilt every frame, so a slot emptied on the server disappears here.
            st.Stacks.Clear();
            if (!wa.GetBool(WatchedKeyWorn, false)) return 0;
            // Example: a published 99 becomes MaxSlotCount and -1 becomes 0.
            int visible = Math.Clamp(wa.GetInt(WatchedKeySlotCount, 0), 0, ToolbeltTransformCodec.MaxSlotCount);

            for (int i = 0; i < visible; i++)
            {
                byte[] data = wa.GetBytes(WatchedKeySlotBytesPrefix + i);
                // Missing or empty bytes mean an empty slot.
                if (data == null || data.Length == 0) continue;
                try
                {
                    var stack = new ItemStack(data);
                    // Only stacks whose block or item resolves in this world are kept.
                    if (stack.ResolveBlockOrItem(capi.World) && stack.Collectible != null) st.Stacks[i] = stack;
                }
                catch
                {
                    // A stack that fails to read is left undrawn, the other slots still draw.
                }
            }

            byte[] tcfg = wa.GetBytes(WatchedKeyTransformBytes);
            if (!ReferenceEquals(tcfg, st.TransformBytes))
            {
                st.TransformBytes = tcfg;
                // A missing or undecodable payload clears all three maps, which sends
                // TryGetTransform to the local fallback.
                if (tcfg == null || !ToolbeltTransformCodec.TryDecodeAny(tcfg, out _, out st.Defaults, out st.ToolMap, out st.ItemMap))
                {
                    st.Defaults = null; st.ToolMap = null; st.ItemMap = null;
                }
            }
            return visible;
        }

        private bool TryGetTransform(RemoteState st, int slot, ItemStack stack, out ToolbeltSlotTransformManager.SlotTransform t)
        {
            // Lanterns all share the key "lantern", whatever their code.
            string itemKey = stack.Collectible is BlockLantern ? "lantern" : stack.Collectible.Code?.ToString();
            EnumTool? tool = stack.Collectible.Tool;

            // Published transforms cover only the slots the payload has. Lookup goes item key,
            // then tool type, then the slot default, so this branch always succeeds.
            if (st.Defaults != null && slot < st.Defaults.Length)
            {
                if (itemKey != null && st.ItemMap != null && slot < st.ItemMap.Length && st.ItemMap[slot] != null && st.ItemMap[slot].TryGetValue(itemKey, out t)) return true;
                if (tool != null && st.ToolMap != null && slot < st.ToolMap.Length && st.ToolMap[slot] != null && st.ToolMap[slot].TryGetValue(tool.Value, out t)) return true;
                t = st.Defaults[slot];
                return true;
            }

            // Fallback order: lanterns try the lantern key, then the plain slot; tools use the
            // tool lookup only; anything else uses the plain slot. A false result leaves the item
            // undrawn.
            if (stack.Collectible is BlockLantern) return fallback.TryGetSlotTransformForItemKey(slot, "lantern", out t) || fallback.TryGetSlotTransform(slot, out t);
            if (tool != null) return fallback.TryGetSlotTransformForTool(slot, tool.Value, out t);
            return fallback.TryGetSlotTransform(slot, out t);
        }

        private void RenderPlayer(EntityPlayer ent, EntityPlayer local, RemoteState st)
        {
            ElementPose pose;
            // A NotImplementedException from the lookup is treated like a missing bone, and the
            // player is not drawn.
            try { pose = ent.AnimManager?.Animator?.GetPosebyName(BeltBoneName, StringComparison.InvariantCultureIgnoreCase); }
            catch (NotImplementedException) { pose = null; }
            float[] bone = pose?.AnimModelMatrix;
            // A 4x4 matrix needs 16 floats.
            if (bone == null || bone.Length < 16) return;

            // Camera-relative model matrix of the other player, then the lower-back bone.
            var cam = local.CameraPos;
            float size = ent.Properties?.Client?.Size ?? 1f;
            // Order: offset from the camera, body yaw plus 90 degrees, model size, a shift of -0.5
            // in x and z, then the bone matrix. Height uses InternalY, as the light sample does.
            modelMat.Identity()
                .Translate((float)(ent.Pos.X - cam.X), (float)(ent.Pos.InternalY - cam.Y), (float)(ent.Pos.Z - cam.Z))
                .RotateY(ent.BodyYaw + GameMath.PIHALF)
                .Scale(size, size, size)
                .Translate(-0.5f, 0f, -0.5f)
                .Mul(bone);

            var rapi = capi.Render;
            var prog = rapi.StandardShader;
            // Uniforms shared by all items are set once per player; only modelMatrix changes per
            // item.
            prog.Use();
            prog.Uniform("rgbaTint", ColorUtil.WhiteArgbVec);
            prog.Uniform("rgbaAmbientIn", rapi.AmbientColor);
            // Light is sampled at the block holding the player's position, with coordinates
            // truncated to int.
            prog.Uniform("rgbaLightIn", capi.World.BlockAccessor.GetLightRGBs((int)ent.Pos.X, (int)ent.Pos.InternalY, (int)ent.Pos.Z));
            prog.Uniform("rgbaFogIn", rapi.FogColor);
            prog.Uniform("fogMinIn", rapi.FogMin);
            prog.Uniform("fogDensityIn", rapi.FogDensity);
            prog.UniformMatrix("projectionMatrix", rapi.CurrentProjectionMatrix);
            prog.UniformMatrix("viewMatrix", rapi.CameraMatrixOriginf);

            foreach (var kv in st.MeshRefs)
            {
                // Skips meshes that were disposed or whose slot has no stack this frame.
                if (kv.Value == null || kv.Value.Disposed || !st.Stacks.TryGetValue(kv.Key, out var stack)) continue;
                if (!TryGetTransform(st, kv.Key, stack, out var t)) continue;

                // Applied in bone space: translation, then rotations about Y, X and Z in that
                // order, each converted from degrees, then ItemScale.
                itemMat.Set(modelMat.Values)
                    .Translate(t.PosX, t.PosY, t.PosZ)
                    .RotateY(t.RotYDeg * DegToRad)
                    .RotateX(t.RotXDeg * DegToRad)
                    .RotateZ(t.RotZDeg * DegToRad)
                    .Scale(ItemScale, ItemScale, ItemScale);
                prog.UniformMatrix("modelMatrix", itemMat.Values);

                bool lantern = stack.Collectible is BlockLantern;
                // Lanterns draw with face culling off, and culling is turned back on before the
                // next item.
                if (lantern) rapi.GlDisableCullFace();
                rapi.RenderMultiTextureMesh(kv.Value, "tex", 0);
                if (lantern) rapi.GlEnableCullFace();
            }
            prog.Stop();
        }

        private void UpdateMeshes(RemoteState st)
        {
            var drop = new List<int>();
            // Meshes of slots that lost their stack are freed first.
            foreach (var kv in st.MeshRefs) if (!st.Stacks.ContainsKey(kv.Key)) drop.Add(kv.Key);
            foreach (int i in drop) { st.MeshRefs[i]?.Dispose(); st.MeshRefs.Remove(i); st.SlotKeys.Remove(i); }

            foreach (var kv in st.Stacks)
            {
                // The cache key uses code and class only, so a stack that differs only in
                // attributes keeps its existing mesh.
                string key = kv.Value.Collectible.Code + "|" + kv.Value.Class;
                if (st.SlotKeys.TryGetValue(kv.Key, out var prev) && prev == key) continue;
                if (st.MeshRefs.TryGetValue(kv.Key, out var old)) old?.Dispose();
                st.MeshRefs.Remove(kv.Key);
                st.SlotKeys.Remove(kv.Key);

                MeshData mesh = GenMesh(kv.Value);
                // Without a usable mesh the slot gets no key, so generation is retried next frame.
                if (mesh?.xyz == null || mesh.VerticesCount <= 0) continue;
                try
                {
                    st.MeshRefs[kv.Key] = capi.Render.UploadMultiTextureMesh(mesh);
                    st.SlotKeys[kv.Key] = key;
                }
                catch
                {
                    // A failed upload is tried again on the next frame.
                }
            }
        }

        private MeshData GenMesh(ItemStack stack)
        {
            // Built from the material, lining and glass attributes, defaulting to copper, plain
            // and quartz. A null result falls through to the generic path.
            if (stack.Collectible is BlockLantern lantern)
            {
                var themed = lantern.GenMesh(capi, stack.Attributes.GetString("material", "copper"), stack.Attributes.GetString("lining", "plain"),
                    stack.Attributes.GetString("glass", "quartz"), null, capi.Tesselator);
                if (themed != null) return themed;
            }
            // Blocks use a clone of the default block mesh rather than the shared mesh itself.
            if (stack.Class == EnumItemClass.Block) return capi.TesselatorManager.GetDefaultBlockMesh(stack.Block)?.Clone();
            capi.Tesselator.TesselateItem(stack.Item, out var itemMesh);
            // Items with no shape or a voxelized texture are turned 90 degrees about X around the
            // block centre and lowered by 7.5/16 of a block.
            if (itemMesh != null && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
            {
                itemMesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), GameMath.PIHALF, 0f, 0f);
                itemMesh.Translate(0f, -7.5f / 16f, 0f);
            }
            return itemMesh;
        }

        private static void ClearMeshes(RemoteState st)
        {
            // Frees the GPU meshes and forgets their keys; the caller removes the state entry
            // itself when needed.
            foreach (var m in st.MeshRefs.Values) m?.Dispose();
            st.MeshRefs.Clear();
            st.SlotKeys.Clear();
        }

        public void Dispose()
        {
            // Later calls return here and do nothing.
            if (disposed) return;
            disposed = true;
            capi?.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            foreach (var st in states.Values) ClearMeshes(st);
            states.Clear();
        }
    }
}
