/*
 * Draws the items in the player's toolbelt inventory as meshes attached to the player's lower-back
 * bone, once per opaque render pass. Each frame, OnRenderFrame checks in turn that the player is
 * ready, wearing the belt and has a toolbelt inventory, creating that inventory on the client at
 * most once. UpdateMeshes then brings the per-slot GPU meshes in line with the slot contents,
 * using mesh cache keys to decide when to rebuild. The renderer combines the player's model
 * matrix, which it takes from the engine renderer by reflection or rebuilds itself, with the
 * bone's animation matrix. For each slot it applies a transform chosen by item kind, then sets
 * per-stack glow uniforms and draws. The meshRefs and slotKeys dictionaries must stay in step, and
 * the reflection lookups are cached in static, lock-guarded dictionaries that every instance
 * shares.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Toolbelt
{
    /// <summary>
    /// Renders the toolbelt inventory onto the player's body. It takes the
    /// LowerBackAttachment pose from the entity animator and draws each item
    /// with a per-slot transform from the slot transform manager.
    /// </summary>
    public sealed class ToolbeltBodyRenderer : IRenderer, IDisposable
    {
        /// <summary>
        /// Inventory class name passed to GetOwnInventory. GetOrEnsureToolbeltInventory looks up an
        /// existing inventory under this name before it creates its own.
        /// </summary>
        private const string ToolbeltInvClassName = "toolbelt";
        /// <summary>
        /// Upper bound on drawn slots. GetVisibleSlotCount clamps to the smaller of this value and
        /// the inventory size. The same value sizes the transform manager and any inventory this
        /// renderer creates.
        /// </summary>
        private const int DefaultSlotCount = 4;
        /// <summary>
        /// Watched attribute read in GetVisibleSlotCount. When the key is absent it is treated as
        /// true, so the belt is drawn.
        /// </summary>
        private const string WatchedKeyWorn = "toolbelt-worn";
        /// <summary>
        /// Watched attribute holding the slot count. When it is absent the layout maximum is used,
        /// and any value is clamped to the range 0 to that maximum.
        /// </summary>
        private const string WatchedKeySlotCount = "toolbelt-qslots";

        /// <summary>
        /// Bone name looked up case-insensitively in the animator. The AnimModelMatrix of its pose
        /// anchors every drawn item.
        /// </summary>
        private const string BeltBoneName = "LowerBackAttachment";

        /// <summary>
        /// Belt geometry constants. They are only passed to the slot transform manager's
        /// constructor.
        /// </summary>
        private const float BeltRadius = 0.15f;
        private const float BeltForwardBias = 0.1f;
        private const float BeltBoneYOffset = 0.1f;
        /// <summary>
        /// Applied last in the item matrix chain, so it scales the mesh about its own origin. The
        /// slot translation happens in unscaled bone space.
        /// </summary>
        private const float ItemScale = 0.6f;

        /// <summary>
        /// Uploaded meshes keyed by slot index. This renderer owns them and disposes each one when
        /// it is replaced, removed or cleared. A slot has an entry here only when slotKeys holds
        /// the key it was built from.
        /// </summary>
        private readonly Dictionary<int, MultiTextureMeshRef> meshRefs = new Dictionary<int, MultiTextureMeshRef>();
        /// <summary>
        /// Mesh cache key each uploaded mesh was built from. When the current stack's key differs,
        /// UpdateMeshes rebuilds that slot.
        /// </summary>
        private readonly Dictionary<int, string> slotKeys = new Dictionary<int, string>();

        /// <summary>
        /// Scratch matrices reused every frame so that drawing does not allocate. playerModelMat is
        /// filled by BuildCameraRelativePlayerModelMatrix, baseBoneMat holds the player matrix
        /// times the bone matrix, and itemModelMat is rebuilt for each slot.
        /// </summary>
        private readonly float[] playerModelMat = Mat4f.Create();
        private readonly Matrixf baseBoneMat = new Matrixf();
        private readonly Matrixf itemModelMat = new Matrixf();
        /// <summary>
        /// Supplies the per-slot offsets and rotations in radians. It is also exposed through
        /// SlotTransformManager for runtime edits.
        /// </summary>
        private readonly ToolbeltSlotTransformManager slotTransformManager;

        /// <summary>
        /// Memoizes TryGetEnumTool per mesh cache key. The value int.MinValue records that no tool
        /// was found, so failed lookups are not repeated either.
        /// </summary>
        private readonly Dictionary<string, int> toolTypeCache = new Dictionary<string, int>();

        private readonly ICoreClientAPI capi;
        /// <summary>
        /// Set by Dispose. It stops further drawing and makes a second Dispose do nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Ensures GetOrEnsureToolbeltInventory creates a client-side inventory at most once for
        /// the life of this renderer.
        /// </summary>
        private bool attemptedEnsureInventory;
        /// <summary>
        /// Smoothed body yaw in radians, used only on the fallback matrix path. It starts at 0, so
        /// the first frames turn toward the real yaw at the capped rate.
        /// </summary>
        private float bodyYawLerped;

        public ToolbeltBodyRenderer(ICoreClientAPI capi)
        {
            this.capi = capi;

            // Built from the same belt constants as this class. Client config is loaded right away
            // so that transforms exist before the first frame.
            slotTransformManager = new ToolbeltSlotTransformManager(
                DefaultSlotCount,
                BeltRadius,
                BeltForwardBias,
                BeltBoneYOffset,
                defaultPitchDeg: 12f);
            slotTransformManager.LoadClientConfig(capi, null);
        }

        public double RenderOrder => 1.05;
        public int RenderRange => 256;

        /// <summary>Client-side slot transform admin API used by .tbset.</summary>
        public ToolbeltSlotTransformManager SlotTransformManager => slotTransformManager;

        /// <summary>
        /// Each early exit before mesh syncing calls ClearMeshes, so a removed belt or inventory
        /// frees GPU memory at once. A missing bone pose returns without clearing, which keeps the
        /// meshes for the next frame.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (disposed) return;
            // Dispose unregisters only the Opaque stage, and every other stage is ignored here.
            if (stage != EnumRenderStage.Opaque) return;
            if (!capi.PlayerReadyFired) return;

            var player = capi.World?.Player;
            var playerEntity = player?.Entity;
            if (playerEntity?.Pos == null)
            {
                ClearMeshes();
                return;
            }

            // Only render if the player actually has the belt on.
            if (!IsWearingBelt(player))
            {
                ClearMeshes();
                return;
            }

            // Can create and open an inventory on the first call that finds none. After that it
            // returns null until the engine provides one.
            var inv = GetOrEnsureToolbeltInventory(player);
            if (inv == null)
            {
                ClearMeshes();
                return;
            }

            // Returns 0 when the worn attribute is false, which clears meshes even though the
            // character slot holds a belt.
            int visibleSlots = GetVisibleSlotCount(playerEntity, inv);
            if (visibleSlots <= 0)
            {
                ClearMeshes();
                return;
            }

            // Runs before the pose lookup, so slot changes free or rebuild meshes even on frames
            // where the bone is unavailable. With no meshes there is nothing to draw, so shader
            // setup is skipped.
            UpdateMeshes(inv, visibleSlots);
            if (meshRefs.Count == 0) return;

            ElementPose poseBackAttachment = null;
            try
            {
                // May throw NotImplementedException while animation is still loading. That case is
                // treated the same as a missing bone.
                poseBackAttachment = playerEntity.AnimManager?.Animator?.GetPosebyName(BeltBoneName, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (NotImplementedException)
            {
                // Interpolator / anim system hasn't finished loading yet.
                poseBackAttachment = null;
            }

            var animModelMatrix = poseBackAttachment?.AnimModelMatrix;
            // A full 4x4 matrix needs 16 floats. Shorter arrays are skipped for this frame and the
            // meshes are kept.
            if (animModelMatrix == null || animModelMatrix.Length < 16)
            {
                return;
            }

            // baseBoneMat equals playerModelMat times the bone matrix, so the bone-space slot
            // offsets applied later end up in the same space as the player model.
            BuildCameraRelativePlayerModelMatrix(playerEntity, deltaTime);
            baseBoneMat.Set(playerModelMat).Mul(animModelMatrix);

            // Sample lighting at the entity's block position directly so the belt
            // mesh receives day/night and torch lighting.
            Vec4f lightRGBs = capi.World.BlockAccessor.GetLightRGBs(
                (int)playerEntity.Pos.X,
                (int)playerEntity.Pos.InternalY,
                (int)playerEntity.Pos.Z
            );

            var rapi = capi.Render;
            var prog = capi.Render.StandardShader;
            // The shader stays bound for the whole loop and is stopped once after it. Per-frame
            // uniforms are set here once, and only modelMatrix and the glow values change per
            // slot.
            prog.Use();
            prog.Uniform("dontWarpVertices", 0);
            prog.Uniform("addRenderFlags", 0);
            prog.Uniform("normalShaded", 1);

            // Glow uniforms start neutral; per-stack values are set inside the loop.
            prog.Uniform("tempGlowMode", 0);
            prog.Uniform("extraGlow", 0);
            prog.Uniform("rgbaGlowIn", new Vec4f(0f, 0f, 0f, 0f));
            prog.Uniform("averageColor", new Vec4f(1f, 1f, 1f, 1f));

            // Fixed per-frame values: white tint, a low alpha cutoff, and no damage or overlay
            // effects.
            prog.Uniform("rgbaTint", ColorUtil.WhiteArgbVec);
            prog.Uniform("alphaTest", 0.05f);
            prog.Uniform("damageEffect", 0f);
            prog.Uniform("overlayOpacity", 0f);
            prog.Uniform("rgbaAmbientIn", rapi.AmbientColor);
            prog.Uniform("rgbaLightIn", lightRGBs);
            prog.Uniform("rgbaFogIn", rapi.FogColor);
            prog.Uniform("fogMinIn", rapi.FogMin);
            prog.Uniform("fogDensityIn", rapi.FogDensity);
            // Pairs with the camera-origin view matrix. The model matrices are expected to be
            // relative to the camera origin rather than absolute world positions.
            prog.UniformMatrix("projectionMatrix", rapi.CurrentProjectionMatrix);
            prog.UniformMatrix("viewMatrix", rapi.CameraMatrixOriginf);

            int slots = Math.Max(0, visibleSlots);
            for (int slotIndex = 0; slotIndex < slots; slotIndex++)
            {
                // Slots whose upload failed or that are empty have no live mesh and are skipped.
                // The inventory slot is checked again below because meshRefs could lag behind the
                // current contents.
                if (!meshRefs.TryGetValue(slotIndex, out var meshRef) || meshRef == null || meshRef.Disposed) continue;

                var slot = inv[slotIndex];
                if (slot == null || slot.Empty || slot.Itemstack == null)
                {
                    continue;
                }

                float x, y, z, rx, ry, rz;
                // Transform lookup order: lanterns use the "lantern" transform, resolvable tools
                // use their per-tool transform, and anything else uses the slot's default. A
                // failed lookup skips drawing only that slot.
                if (slot.Itemstack.Collectible is BlockLantern)
                {
                    if (!slotTransformManager.TryGetSlotTransformRadians(slotIndex, "lantern", out x, out y, out z, out rx, out ry, out rz))
                    {
                        continue;
                    }
                }
                else if (TryGetEnumTool(slot.Itemstack, out var enumTool))
                {
                    if (!slotTransformManager.TryGetSlotTransformRadians(slotIndex, enumTool, out x, out y, out z, out rx, out ry, out rz))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!slotTransformManager.TryGetSlotTransformRadians(slotIndex, out x, out y, out z, out rx, out ry, out rz))
                    {
                        continue;
                    }
                }

                // Each call multiplies onto the right, so vertices are scaled first, then rotated
                // Z, X, Y, then translated by the slot offset in bone space. For example, an
                // offset of (0.1, 0, 0) moves the item 0.1 along the bone's own X axis.
                itemModelMat
                    .Set(baseBoneMat.Values)
                    .Translate(x, y, z)
                    .RotateY(ry)
                    .RotateX(rx)
                    .RotateZ(rz)
                    .Scale(ItemScale, ItemScale, ItemScale);

                prog.UniformMatrix("modelMatrix", itemModelMat.Values);

                // Face culling is turned off only around the lantern draw and turned back on right
                // after, so later draws in this stage keep normal culling.
                bool lanternHasCullOffUnderneath = slot.Itemstack.Collectible is BlockLantern;
                if (lanternHasCullOffUnderneath) rapi.GlDisableCullFace();

                // Glow is set per stack and reset after the draw, so the next slot does not
                // inherit a hot item's glow or average color.
                ApplyStackGlowUniforms(prog, slot.Itemstack);
                rapi.RenderMultiTextureMesh(meshRef, "tex", 0);
                ResetStackGlowUniforms(prog);

                if (lanternHasCullOffUnderneath) rapi.GlEnableCullFace();
            }

            prog.Stop();
        }

        /// <summary>
        /// extraGlow is (temperature minus 500) divided by 3 with integer division, clamped to 0 to
        /// 255. For example, 800 gives 100 and a glow alpha of 100/255, about 0.39. At 500 or below
        /// it is 0, and at 1265 or above it is 255. A stack with no collectible gets the neutral
        /// values.
        /// </summary>
        private void ApplyStackGlowUniforms(IShaderProgram shaderProgram, ItemStack stack)
        {
            if (stack?.Collectible == null)
            {
                ResetStackGlowUniforms(shaderProgram);
                return;
            }

            JsonObject attrs = stack.ItemAttributes;
            // The glow mode comes from the stack's item attributes and defaults to 0 when there
            // are none or the key is missing.
            int gm = attrs != null ? attrs["tempGlowMode"].AsInt(0) : 0;
            shaderProgram.Uniform("tempGlowMode", gm);

            int temp = (int)stack.Collectible.GetTemperature(capi.World, stack);
            float[] incandColor = ColorUtil.GetIncandescenceColorAsColor4f(temp);
            int extraGlow = GameMath.Clamp((temp - 500) / 3, 0, 255);
            shaderProgram.Uniform("extraGlow", extraGlow);
            shaderProgram.Uniform("rgbaGlowIn", new Vec4f(incandColor[0], incandColor[1], incandColor[2], extraGlow / 255f));

            // Average color of the first item texture, or the block's first inventory texture,
            // read from the block texture atlas by subtexture id. It is white when no baked
            // texture exists.
            BakedCompositeTexture tex = (stack.Item?.FirstTexture ?? stack.Block?.FirstTextureInventory)?.Baked;
            Vec4f avg = tex == null
                ? new Vec4f(1f, 1f, 1f, 1f)
                : ColorUtil.ToRGBAVec4f(capi.BlockTextureAtlas.GetAverageColor(tex.TextureSubId));
            shaderProgram.Uniform("averageColor", avg);
        }

        /// <summary>
        /// Restores the same neutral glow and color values that OnRenderFrame sets before the loop.
        /// </summary>
        private void ResetStackGlowUniforms(IShaderProgram shaderProgram)
        {
            shaderProgram.Uniform("tempGlowMode", 0);
            shaderProgram.Uniform("extraGlow", 0);
            shaderProgram.Uniform("rgbaGlowIn", new Vec4f(0f, 0f, 0f, 0f));
            shaderProgram.Uniform("averageColor", new Vec4f(1f, 1f, 1f, 1f));
        }

        /// <summary>
        /// Safe to call more than once. It unregisters from the render stage first and then
        /// disposes every uploaded mesh.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            capi?.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            ClearMeshes();
        }

        /// <summary>
        /// Example with DefaultSlotCount 4: an inventory of 6 and an attribute of 8 gives 4, an
        /// inventory of 2 caps it at 2, an attribute of -2 gives 0, and a missing attribute gives
        /// the cap. If reading the attributes throws, the cap is returned.
        /// </summary>
        private int GetVisibleSlotCount(EntityPlayer playerEntity, IInventory inv)
        {
            int physicalSlots = Math.Max(0, inv?.Count ?? 0);
            int maxSlotsForLayout = Math.Min(DefaultSlotCount, physicalSlots);
            int desired = maxSlotsForLayout;

            try
            {
                // A worn flag explicitly set to false hides every slot, whatever the inventory
                // holds.
                bool worn = playerEntity.WatchedAttributes.GetBool(WatchedKeyWorn, true);
                if (!worn) return 0;

                int serverSlotCount = playerEntity.WatchedAttributes.GetInt(WatchedKeySlotCount, maxSlotsForLayout);
                if (serverSlotCount < 0) serverSlotCount = 0;
                if (serverSlotCount > maxSlotsForLayout) serverSlotCount = maxSlotsForLayout;

                desired = serverSlotCount;
            }
            catch
            {
                // Watched-attribute read can fail transiently.
            }

            return desired;
        }

        /// <summary>
        /// Fills playerModelMat, preferring the engine renderer's own model matrix. Only when that
        /// cannot be read does it rebuild the matrix from position, yaw, roll, walk pitch, shape
        /// rotation, size and swivel.
        /// </summary>
        private void BuildCameraRelativePlayerModelMatrix(EntityPlayer playerEntity, float dt)
        {
            if (TryCopyEnginePlayerModelMat(playerEntity))
            {
                return;
            }

            EntityPlayer local = capi.World.Player.Entity;
            EntityPos localPos = local.Pos;
            EntityPos plrPos = playerEntity.Pos;

            // Offset of the rendered player from the local player. It is used as the translation
            // relative to the camera origin.
            double camDx = plrPos.X - localPos.X;
            double camDy = plrPos.InternalY - localPos.InternalY;
            double camDz = plrPos.Z - localPos.Z;

            Mat4f.Identity(playerModelMat);
            Mat4f.Translate(playerModelMat, playerModelMat, (float)camDx, (float)camDy, (float)camDz);

            float rotX = playerEntity.Properties.Client.Shape?.rotateX ?? 0f;
            float rotY = playerEntity.Properties.Client.Shape?.rotateY ?? 0f;
            float rotZ = playerEntity.Properties.Client.Shape?.rotateZ ?? 0f;

            // Smoothing caps dt at 0.05 s, so yaw moves at most 8 times that per frame, which is
            // 0.4 rad. For example, a 1 rad gap at dt 0.016 closes by 0.128 rad this frame.
            float dtCap = Math.Min(0.05f, dt);
            float tmp = (playerEntity as EntityAgent)?.BodyYaw ?? playerEntity.Pos.Yaw;
            float dx = GameMath.AngleRadDistance(bodyYawLerped, tmp);
            bodyYawLerped += GameMath.Clamp(dx, -dtCap * 8f, dtCap * 8f);

            float walkPitch = playerEntity.WalkPitch;

            Mat4f.RotateX(playerModelMat, playerModelMat, playerEntity.Pos.Roll + rotX * GameMath.DEG2RAD);
            // Yaw gets a 90 degree offset plus the shape's Y rotation, both converted from degrees
            // to radians. Roll pairs with shape X and walk pitch with shape Z.
            Mat4f.RotateY(playerModelMat, playerModelMat, bodyYawLerped + (90f + rotY) * GameMath.DEG2RAD);
            Mat4f.RotateZ(playerModelMat, playerModelMat, walkPitch + rotZ * GameMath.DEG2RAD);

            float entitySize = playerEntity.Properties.Client.Size;
            Mat4f.Scale(playerModelMat, playerModelMat, new[] { entitySize, entitySize, entitySize });
            // Scaling comes before this shift, so the half-block offset on X and Z is measured in
            // model units, not scaled units.
            Mat4f.Translate(playerModelMat, playerModelMat, -0.5f, 0f, -0.5f);

            // Applied last, after the centering shift. A value of 0, including when the member is
            // missing, leaves the matrix as it is.
            float sideSwivel = GetSidewaysSwivelAngle(playerEntity);
            if (sideSwivel != 0f)
            {
                Mat4f.RotateX(playerModelMat, playerModelMat, sideSwivel);
            }
        }

        /// <summary>
        /// Member names looked up by reflection on the entity type and on the client renderer type.
        /// </summary>
        private const string SidewaysSwivelAngleMemberName = "sidewaysSwivelAngle";
        private const string ModelMatMemberName = "ModelMat";

        /// <summary>
        /// Shared by all instances and guarded by locks. A null result is cached too, so a type
        /// without the member is searched only once.
        /// </summary>
        private static readonly object swivelCacheLock = new object();
        private static readonly Dictionary<Type, System.Reflection.MemberInfo> swivelMemberCache =
            new Dictionary<Type, System.Reflection.MemberInfo>();

        private static readonly object modelMatCacheLock = new object();
        private static readonly Dictionary<Type, System.Reflection.MemberInfo> modelMatMemberCache =
            new Dictionary<Type, System.Reflection.MemberInfo>();

        /// <summary>
        /// Reads a float[] ModelMat from the entity's client renderer object and copies its first
        /// 16 values. A missing member, a wrong type, a short array or any exception returns false,
        /// and the caller then builds the matrix itself.
        /// </summary>
        private bool TryCopyEnginePlayerModelMat(EntityPlayer playerEntity)
        {
            try
            {
                object shapeInstanceConfig = playerEntity?.Properties?.Client?.Renderer;
                if (shapeInstanceConfig == null) return false;

                Type t = shapeInstanceConfig.GetType();
                System.Reflection.MemberInfo cached;
                // The lock covers only the lookup and store. The member's value is read outside
                // it, on each call.
                lock (modelMatCacheLock)
                {
                    if (!modelMatMemberCache.TryGetValue(t, out cached))
                    {
                        cached = FindModelMatMember(t);
                        modelMatMemberCache[t] = cached;
                    }
                }

                if (cached is System.Reflection.FieldInfo field)
                {
                    object value = field.GetValue(shapeInstanceConfig);
                    if (value is float[] arr && arr.Length >= 16)
                    {
                        Mat4f.Copy(playerModelMat, arr);
                        return true;
                    }
                }

                if (cached is System.Reflection.PropertyInfo prop)
                {
                    object value = prop.GetValue(shapeInstanceConfig);
                    if (value is float[] arr && arr.Length >= 16)
                    {
                        Mat4f.Copy(playerModelMat, arr);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Walks from the given type up through its base types, using DeclaredOnly so each level is
        /// checked on its own. At each level the field is tried before the property, and it returns
        /// the first one whose type is exactly float[].
        /// </summary>
        private static System.Reflection.MemberInfo FindModelMatMember(Type startType)
        {
            for (Type t = startType; t != null; t = t.BaseType)
            {
                try
                {
                    var field = t.GetField(
                        ModelMatMemberName,
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.DeclaredOnly);
                    if (field != null && field.FieldType == typeof(float[]))
                    {
                        return field;
                    }

                    var prop = t.GetProperty(
                        ModelMatMemberName,
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.DeclaredOnly);
                    if (prop != null && prop.PropertyType == typeof(float[]))
                    {
                        return prop;
                    }
                }
                catch
                {
                    // Ignore reflection problems and continue up the inheritance chain.
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the entity's swivel angle read by reflection. It returns 0 when the entity is
        /// null, the member is missing, the value is not a float, or the read throws.
        /// </summary>
        private static float GetSidewaysSwivelAngle(EntityPlayer playerEntity)
        {
            if (playerEntity == null) return 0f;

            Type t = playerEntity.GetType();
            System.Reflection.MemberInfo cached;
            lock (swivelCacheLock)
            {
                if (!swivelMemberCache.TryGetValue(t, out cached))
                {
                    cached = FindSidewaysSwivelAngleMember(t);
                    swivelMemberCache[t] = cached;
                }
            }

            if (cached is System.Reflection.FieldInfo field)
            {
                try
                {
                    object value = field.GetValue(playerEntity);
                    if (value is float f) return f;
                }
                catch
                {
                    return 0f;
                }
            }

            if (cached is System.Reflection.PropertyInfo prop)
            {
                try
                {
                    object value = prop.GetValue(playerEntity);
                    if (value is float f) return f;
                }
                catch
                {
                    return 0f;
                }
            }

            return 0f;
        }

        /// <summary>
        /// The same base-type walk as FindModelMatMember, except that it matches members of type
        /// float.
        /// </summary>
        private static System.Reflection.MemberInfo FindSidewaysSwivelAngleMember(Type startType)
        {
            for (Type t = startType; t != null; t = t.BaseType)
            {
                try
                {
                    var field = t.GetField(
                        SidewaysSwivelAngleMemberName,
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.DeclaredOnly);
                    if (field != null && field.FieldType == typeof(float))
                    {
                        return field;
                    }

                    var prop = t.GetProperty(
                        SidewaysSwivelAngleMemberName,
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.DeclaredOnly);
                    if (prop != null && prop.PropertyType == typeof(float))
                    {
                        return prop;
                    }
                }
                catch
                {
                    // Ignore reflection problems and continue up the inheritance chain.
                }
            }
            return null;
        }

        private static int GetLayoutIndexForSlot(int slotIndex, int total)
        {
            if (total == DefaultSlotCount)
            {
                if (slotIndex == 0) return 2;
                if (slotIndex == 1) return 0;
                if (slotIndex == 2) return 3;
                if (slotIndex == 3) return 1;
            }
            return slotIndex;
        }

        private static void GetBeltOffset(int index, int total, out float ox, out float oz)
        {
            if (total <= 0)
            {
                ox = 0f;
                oz = 0f;
                return;
            }

            if (index == 0) // left
            {
                ox = -0.075f * 1.9f;
                oz = 0f;
                return;
            }
            if (index == 1) // right
            {
                ox = 0.075f * 1.9f;
                oz = 0f;
                return;
            }
            if (index == 2) // back-left
            {
                ox = -0.075f * 1.4f;
                oz = -0.075f * 1.7f;
                return;
            }
            if (index == 3) // back-right
            {
                ox = 0.075f * 1.4f;
                oz = -0.075f * 1.7f;
                return;
            }

            // Extra slots fan around the back from back-left to back-right.
            int extraIndex = index - DefaultSlotCount;
            int extraCount = Math.Max(1, total - DefaultSlotCount);
            double backLeftDeg = 210.0;
            double backRightDeg = 330.0;
            double t = extraCount <= 1 ? 0.5 : (double)extraIndex / (extraCount - 1);
            double deg = backLeftDeg + (backRightDeg - backLeftDeg) * t;
            double rad = deg * GameMath.DEG2RAD;
            ox = (float)(Math.Sin(rad) * BeltRadius);
            oz = (float)(Math.Cos(rad) * BeltRadius);
        }

        /// <summary>
        /// The belt counts as worn when character inventory slot 9 holds any stack; the item's type
        /// is not checked. An inventory with fewer than 10 slots means not worn.
        /// </summary>
        private static bool IsWearingBelt(Vintagestory.API.Common.IPlayer player)
        {
            if (player?.InventoryManager == null) return false;
            IInventory charInv = player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName);
            if (charInv == null) return false;
            int idx = 9;
            if (idx < 0 || idx >= charInv.Count) return false;
            var slot = charInv[idx];
            return slot != null && slot.Itemstack != null;
        }

        /// <summary>
        /// Prefers the inventory the engine already knows under the toolbelt class name. Otherwise
        /// it creates one with DefaultSlotCount slots, opens it through the inventory manager and
        /// returns it, but only on the first miss. Later misses return null. A null player UID
        /// falls back to "client".
        /// </summary>
        private IInventory GetOrEnsureToolbeltInventory(Vintagestory.API.Common.IPlayer player)
        {
            if (player?.InventoryManager == null) return null;

            IInventory invAny = player.InventoryManager.GetOwnInventory(ToolbeltInvClassName);
            if (invAny != null)
            {
                return invAny;
            }

            if (attemptedEnsureInventory)
            {
                return null;
            }

            attemptedEnsureInventory = true;
            string uid = player.PlayerUID ?? "client";
            var created = new ToolbeltInventory(uid, capi, DefaultSlotCount);
            player.InventoryManager.OpenInventory(created);
            return created;
        }

        /// <summary>
        /// Syncs meshes for slots 0 up to total minus 1, disposing or rebuilding each slot whose
        /// key changed. A key equal to the stored one reuses the uploaded mesh. Entries at or
        /// beyond total are disposed afterwards; for example, a drop from 4 visible slots to 2
        /// frees the meshes for slots 2 and 3.
        /// </summary>
        private void UpdateMeshes(IInventory inv, int visibleSlots)
        {
            int total = Math.Max(0, Math.Min(inv.Count, visibleSlots));

            for (int slotIndex = 0; slotIndex < total; slotIndex++)
            {
                ItemSlot slot = inv[slotIndex];
                // An emptied slot frees its mesh and forgets its key, so a stack put back later is
                // always rebuilt.
                if (slot == null || slot.Empty || slot.Itemstack == null)
                {
                    if (meshRefs.TryGetValue(slotIndex, out var existing) && existing != null)
                    {
                        existing.Dispose();
                    }
                    meshRefs.Remove(slotIndex);
                    slotKeys.Remove(slotIndex);
                    continue;
                }

                // Tool variant, mold fill, plank pile, etc. share inventory class and layout
                // but must not reuse one uploaded mesh.
                var stack = slot.Itemstack;
                string sk = GetMeshCacheKey(stack);
                // Mesh cache keys decide reuse; two different stacks with equal keys share one
                // mesh without a rebuild.
                if (!slotKeys.TryGetValue(slotIndex, out var previousKey) || previousKey != sk)
                {
                    // Drop the old ref before clearing the dict (no leaked VRAM).
                    if (meshRefs.TryGetValue(slotIndex, out var prev) && prev != null) prev.Dispose();
                    meshRefs.Remove(slotIndex);

                    // Clone so we never mutate vanilla mesh-source cache.
                    var meshData = GetOrCreateMesh(stack).Clone();
                    ApplyDefaultTransforms(stack, meshData);
                    SanitizeMesh(meshData);
                    // When the upload fails the key is not stored, so the slot is retried on the
                    // next frame.
                    var multiTextureData = UploadMultiTextureMeshSafe(meshData);
                    if (multiTextureData == null)
                    {
                        meshRefs.Remove(slotIndex);
                        slotKeys.Remove(slotIndex);
                        continue;
                    }

                    meshRefs[slotIndex] = multiTextureData;
                    slotKeys[slotIndex] = sk;
                }
            }

            // The keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            var removeIndices = new List<int>();
            foreach (var kvp in meshRefs)
            {
                if (kvp.Key >= total) removeIndices.Add(kvp.Key);
            }
            for (int i = 0; i < removeIndices.Count; i++)
            {
                int index = removeIndices[i];
                meshRefs[index]?.Dispose();
                meshRefs.Remove(index);
                slotKeys.Remove(index);
            }
        }

        /// <summary>
        /// Disposes every uploaded mesh and empties both dictionaries together, which keeps them in
        /// step.
        /// </summary>
        private void ClearMeshes()
        {
            foreach (var kvp in meshRefs)
            {
                kvp.Value?.Dispose();
            }
            meshRefs.Clear();
            slotKeys.Clear();
        }

        /// <summary>
        /// Mesh source order: a themed lantern mesh, then the collectible's contained mesh source
        /// with a dummy slot at position 0,0,0, then the default block mesh, then item tesselation.
        /// A null at one step falls through to the next.
        /// </summary>
        private MeshData GetOrCreateMesh(ItemStack stack)
        {
            // Lanterns are meshed from their material, lining and glass attributes.
            if (stack?.Collectible is BlockLantern lantern)
            {
                // Blank or missing attributes fall back to copper, plain and quartz, the same
                // defaults GetMeshCacheKey uses, so the key and the mesh describe the same
                // lantern.
                string material = stack.Attributes.GetString("material", "copper")?.Trim();
                string lining = stack.Attributes.GetString("lining", "plain")?.Trim();
                string glass = stack.Attributes.GetString("glass", "quartz")?.Trim();
                if (string.IsNullOrWhiteSpace(material)) material = "copper";
                if (string.IsNullOrWhiteSpace(lining)) lining = "plain";
                if (string.IsNullOrWhiteSpace(glass)) glass = "quartz";

                var themed = lantern.GenMesh(
                    capi,
                    material,
                    lining,
                    glass,
                    null,
                    capi.Tesselator
                );
                if (themed != null) return themed;
            }

            // Prefer typed mesh source using dummy slot context.
            var src = stack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (src != null)
            {
                var sourceMesh = src.GenMesh(new DummySlot(stack), capi.BlockTextureAtlas, new BlockPos(0, 0, 0));
                if (sourceMesh != null) return sourceMesh;
            }

            // Fallback: plain block or item
            if (stack.Class == EnumItemClass.Block)
            {
                return capi.TesselatorManager.GetDefaultBlockMesh(stack.Block).Clone();
            }

            capi.Tesselator.TesselateItem(stack.Item, out var itemMesh);
            return itemMesh;
        }

        /// <summary>
        /// Only for items with no shape or a voxelized texture. These are rotated 90 degrees about
        /// X around the block center, then lowered by 7.5/16 of a block.
        /// </summary>
        private static void ApplyDefaultTransforms(ItemStack stack, MeshData mesh)
        {
            if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
            {
                mesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), GameMath.PIHALF, 0f, 0f);
                mesh.Translate(0f, -7.5f / 16f, 0f);
            }
        }

        /// <summary>
        /// Edits the mesh in place before upload. An empty mesh only gets a one-element index
        /// array.
        /// </summary>
        private void SanitizeMesh(MeshData m)
        {
            if (m == null) return;

            // VintagestoryAPI treats `xyz == null / VerticesCount <= 0` as "mesh empty",
            // but `GetPartialMeshData()` doesn't guard against that and will still
            // try to upload interleaved sections (causing a native crash later on).
            if (m.xyz == null || m.VerticesCount <= 0)
            {
                // Make the mesh structurally safe for upload/draw-call code paths.
                if (m.Indices == null) m.Indices = new int[1];
                return;
            }

            // Resolve partial references too. Vintagestory treats these as invalid in
            // GetPartialMeshData() but still attempts to access parts if they exist.
            if (m.CustomFloats != null &&
                (m.CustomFloats.Values == null || m.CustomFloats.InterleaveSizes == null || m.CustomFloats.InterleaveOffsets == null || m.CustomFloats.InterleaveSizes.Length == 0))
            {
                m.CustomFloats = null;
            }
            if (m.CustomShorts != null &&
                (m.CustomShorts.Values == null || m.CustomShorts.InterleaveSizes == null || m.CustomShorts.InterleaveOffsets == null || m.CustomShorts.InterleaveSizes.Length == 0))
            {
                m.CustomShorts = null;
            }
            if (m.CustomInts != null &&
                (m.CustomInts.Values == null || m.CustomInts.InterleaveSizes == null || m.CustomInts.InterleaveOffsets == null || m.CustomInts.InterleaveSizes.Length == 0))
            {
                m.CustomInts = null;
            }
            if (m.CustomBytes != null &&
                (m.CustomBytes.Values == null || m.CustomBytes.InterleaveSizes == null || m.CustomBytes.InterleaveOffsets == null || m.CustomBytes.InterleaveSizes.Length == 0))
            {
                m.CustomBytes = null;
            }

            // Ensure at least one allocation exists for required buffer uploads.
            if (m.Indices == null) m.Indices = new int[1];
            if (m.IndicesCount < 0) m.IndicesCount = 0;
        }

        /// <summary>
        /// Returns null for null or vertex-less data, and also when the upload throws. UpdateMeshes
        /// treats null as an empty slot for this frame.
        /// </summary>
        private MultiTextureMeshRef UploadMultiTextureMeshSafe(MeshData data)
        {
            if (data == null) return null;
            if (data.xyz == null || data.VerticesCount <= 0) return null;

            try
            {
                return capi.Render.UploadMultiTextureMesh(data);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The key comes from the collectible's contained mesh source when it has one, otherwise
        /// from code and class, with the lantern attributes appended for lanterns. For example, a
        /// plain item gives "&lt;code&gt;|Item". A null code becomes "null".
        /// </summary>
        private string GetMeshCacheKey(ItemStack stack)
        {
            var containedSource = stack.Collectible?.GetCollectibleInterface<IContainedMeshSource>();
            if (containedSource != null)
            {
                return containedSource.GetMeshCacheKey(new DummySlot(stack));
            }

            if (stack?.Collectible is BlockLantern)
            {
                // Incorporate lantern attributes so lantern attribute changes force a new mesh.
                string material = stack.Attributes.GetString("material", "copper")?.Trim();
                string lining = stack.Attributes.GetString("lining", "plain")?.Trim();
                string glass = stack.Attributes.GetString("glass", "quartz")?.Trim();
                if (string.IsNullOrWhiteSpace(material)) material = "copper";
                if (string.IsNullOrWhiteSpace(lining)) lining = "plain";
                if (string.IsNullOrWhiteSpace(glass)) glass = "quartz";

                // The same attribute defaults as GetOrCreateMesh, so a changed material, lining or
                // glass yields a new key and a rebuild.
                return (stack.Collectible?.Code?.ToString() ?? "null") + "|" + stack.Class.ToString() + "|" + material + "|" + lining + "|" + glass;
            }

            return (stack.Collectible?.Code?.ToString() ?? "null") + "|" + stack.Class.ToString();
        }

        /// <summary>
        /// Tries to resolve the tool "type" for meshing a shared tool variant.
        /// Returns true if a tool could be determined.
        /// Result is memoized per mesh-cache key — the tool class and its meshing
        /// transform don't change at runtime, so repeated reflection on every render
        /// frame is pointless.
        /// </summary>
        private bool TryGetEnumTool(ItemStack stack, out EnumTool tool)
        {
            tool = default;
            var collectible = stack?.Collectible;
            if (collectible == null) return false;

            // The cache is keyed by mesh cache key, so stacks sharing a key also share the
            // resolved tool.
            string key = GetMeshCacheKey(stack);
            if (toolTypeCache.TryGetValue(key, out int cached))
            {
                if (cached == int.MinValue) return false;
                tool = (EnumTool)cached;
                return true;
            }

            bool found = false;
            EnumTool resolved = default;
            try
            {
                // Look for a "Tool" property first and fall back to a field of that name.
                var t = collectible.GetType();
                // Looks for a property named "Tool" and uses a field of that name when the
                // property is missing or returns null. It accepts an EnumTool, a string parsed
                // ignoring case, or an int that is a defined enum value.
                var prop = t.GetProperty(
                    "Tool",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic);

                object value = prop != null ? prop.GetValue(collectible) : null;
                if (value == null)
                {
                    var field = t.GetField(
                        "Tool",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic);
                    value = field != null ? field.GetValue(collectible) : null;
                }

                if (value is EnumTool et)
                {
                    found = true;
                    resolved = et;
                }
                else if (value is string s)
                {
                    if (Enum.TryParse(s, true, out EnumTool parsed))
                    {
                        found = true;
                        resolved = parsed;
                    }
                }
                else if (value is int i)
                {
                    if (Enum.IsDefined(typeof(EnumTool), i))
                    {
                        found = true;
                        resolved = (EnumTool)i;
                    }
                }
            }
            catch
            {
                // Any reflection exception counts as no tool and is cached like any other miss.
                found = false;
            }

            // int.MinValue marks a miss and never collides with a stored tool, because only
            // defined enum values are stored as found.
            toolTypeCache[key] = found ? (int)resolved : int.MinValue;
            if (!found) return false;
            tool = resolved;
            return true;
        }

    }
}
