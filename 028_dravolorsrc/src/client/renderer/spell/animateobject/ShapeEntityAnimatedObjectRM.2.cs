/*
 * Renders an animated-object spell entity with its usual shape plus the item stored in its pet
 * inventory, placed at the attachment point PetSlot0. DoRender3DOpaque draws the body through the
 * base renderer. RenderInventorySlotItem then checks the pet inventory behaviour, the slot and the
 * attachment pose before passing the stack to the inherited RenderItem. RenderSlotItem holds a
 * full item-drawing path. It builds the item's model matrix from the entity, the animated pose and
 * the item transform, and draws it for either the shadow or the normal pass. In the normal pass it
 * also emits the item's particles, throttled by the accum field.
 */
using dravolor.src.common.entity.projectile;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.entitybehavior;
using System;
namespace dravolor.src.client.renderer.spell.animateobject
{
    public class ShapeEntityAnimatedObjectRM : EntityShapeRenderer
    {

        /// <summary>
        /// The entity itself, cast once; null when the entity is not an EntitySpellAnimateObjectRM.
        /// </summary>
        protected EntitySpellAnimateObjectRM AnimatedObject;
        /// <summary>
        /// Seconds gathered toward the next particle burst in RenderSlotItem.
        /// </summary>
        private float accum = 0f;

        public static string NAME { get; } = "ShapeEntityAnimatedObjectRM";

        public ShapeEntityAnimatedObjectRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            AnimatedObject = entity as EntitySpellAnimateObjectRM;
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();

        }

        public override void TesselateShape()
        {

            base.TesselateShape();

        }

        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
            base.DoRender3DOpaque(dt, isShadowPass);
            // Runs after the body is drawn, in shadow passes as well as normal ones.
            RenderInventorySlotItem(dt, isShadowPass, AnimatedObject.ItemSlotPrimary, "PetSlot0");
        }

        protected virtual void RenderInventorySlotItem(float dt, bool isShadowPass, int slotIn, string attachmentpointnameIn)
        {
            // Each guard returns silently: no inventory behaviour, an empty slot, a skill slot or
            // a missing attachment point means nothing is drawn.
            if (!AnimatedObject.HasBehavior<EntityBehaviorPetInventoryRM>()) return;

            EntityBehaviorPetInventoryRM petInv = AnimatedObject.GetBehavior<EntityBehaviorPetInventoryRM>();
            if (petInv == null) return;


            if (petInv.petInv[slotIn].Empty) return;

            ItemSlot itemSlot = petInv.petInv[slotIn];
            ItemStack itemToRender = itemSlot?.Itemstack;
            if (itemToRender is null || itemSlot is ItemSlotSkill) return;

            // Null-conditional lookups cover an entity without an animation manager or animator.
            AttachmentPointAndPose apap = entity.AnimManager?.Animator?.GetAttachmentPointPose(attachmentpointnameIn);
            if (apap is null) return;

            // Render info is requested for the third-person hand target, so the item uses its
            // held-in-hand transform.
            ItemRenderInfo renderinfo = capi.Render.GetItemStackRenderInfo(itemSlot, EnumItemRenderTarget.HandTp, dt);

            RenderItem(dt, isShadowPass, itemToRender, apap, renderinfo);
        }

        protected virtual void RenderSlotItem(float dt, bool isShadowPass, ItemStack stack, AttachmentPointAndPose apap, ItemRenderInfo renderInfo)
        {
            IRenderAPI rapi = capi.Render;
            AttachmentPoint ap = apap?.AttachPoint;
            IShaderProgram prog = null;


            // A missing transform, model or attachment point ends the call before any shader or GL
            // state changes.
            if (renderInfo == null || renderInfo.Transform == null || renderInfo.ModelRef == null || ap == null) return;

            ModelTransform tf = renderInfo.Transform.EnsureDefaultValues();

            FastVec3f origin = tf.Origin;
            FastVec3f translation = tf.Translation;
            FastVec3f rotation = tf.Rotation;
            FastVec3f scale = tf.ScaleXYZ;

            // Order: entity model, animated attachment pose, then scale and rotation around the
            // transform origin by translating there and back. Attachment positions are in
            // 1/16-block shape units, so PosX 8 becomes 0.5, and angles go from degrees to
            // radians.
            ItemModelMat.Set(ModelMat)
                .Mul(apap.AnimModelMatrix)
                .Translate(origin.X, origin.Y, origin.Z)
                .Scale(scale.X, scale.Y, scale.Z)
                .Translate(
                    ap.PosX / 16.0f + translation.X,
                    ap.PosY / 16.0f + translation.Y,
                    ap.PosZ / 16.0f + translation.Z)

                .RotateX((float)(ap.RotationX + rotation.X) * GameMath.DEG2RAD)
                .RotateY((float)(ap.RotationY + rotation.Y) * GameMath.DEG2RAD)
                .RotateZ((float)(ap.RotationZ + rotation.Z) * GameMath.DEG2RAD)
                .Translate(-origin.X, -origin.Y, -origin.Z)
            ;

            string texturemode = "tex";

            // The shadow pass reuses the active shadow shader, gives it one combined
            // model-view-projection matrix and a zero origin, and uses the tex2d texture mode.
            if (isShadowPass)
            {
                texturemode = "tex2d";
                prog = rapi.CurrentActiveShader;
                float[] matrix = Mat4f.Mul(ItemModelMat.Values, capi.Render.CurrentModelviewMatrix, ItemModelMat.Values);
                Mat4f.Mul(matrix, capi.Render.CurrentProjectionMatrix, matrix);
                prog.UniformMatrix("mvpMatrix", matrix);
                prog.Uniform("origin", new Vec3f());
            }
            else
            {
                prog = getReadyShader();

                prog.Uniform("dontWarpVertices", 0);
                prog.Uniform("addRenderFlags", 0);
                prog.Uniform("normalShaded", 1);
                prog.Uniform("tempGlowMode", stack.ItemAttributes?["tempGlowMode"].AsInt() ?? 0);
                prog.Uniform("rgbaTint", ColorUtil.WhiteArgbVec);
                prog.Uniform("alphaTest", renderInfo.AlphaTest);
                prog.Uniform("damageEffect", renderInfo.DamageEffect);

                prog.Uniform("overlayOpacity", renderInfo.OverlayOpacity);
                // The overlay texture is bound on unit 1 only when one exists and its opacity is
                // above 0.
                if (renderInfo.OverlayTexture != null && renderInfo.OverlayOpacity > 0)
                {
                    prog.BindTexture2D("tex2dOverlay", renderInfo.OverlayTexture.TextureId, 1);
                    prog.Uniform("overlayTextureSize", new Vec2f(renderInfo.OverlayTexture.Width, renderInfo.OverlayTexture.Height));
                    prog.Uniform("baseTextureSize", new Vec2f(renderInfo.TextureSize.Width, renderInfo.TextureSize.Height));
                    TextureAtlasPosition texPos = rapi.GetTextureAtlasPosition(stack);
                    prog.Uniform("baseUvOrigin", new Vec2f(texPos.x1, texPos.y1));
                }

                int temp = (int)stack.Collectible.GetTemperature(capi.World, stack);
                float[] glowColor = ColorUtil.GetIncandescenceColorAsColor4f(temp);
                // Glow starts above 500: 800 gives 100, 400 clamps to 0, 1400 gives 300 and clamps
                // to 255; extraGlow/255 also becomes the glow alpha.
                int extraGlow = GameMath.Clamp((temp - 500) / 3, 0, 255);

                CompositeTexture tex = (stack.Item?.FirstTexture ?? stack.Block?.FirstTextureInventory);
                BakedCompositeTexture baked = tex?.Baked;

                // White when the item has no baked texture.
                Vec4f avgcolor = baked == null ? new Vec4f(1, 1, 1, 1) : ColorUtil.ToRGBAVec4f(capi.BlockTextureAtlas.GetAverageColor(baked.TextureSubId));
                prog.Uniform("averageColor", avgcolor);
                prog.Uniform("extraGlow", extraGlow);

                prog.Uniform("rgbaAmbientIn", rapi.AmbientColor);
                prog.Uniform("rgbaLightIn", lightrgbs);
                prog.Uniform("rgbaGlowIn", new Vec4f(glowColor[0], glowColor[1], glowColor[2], extraGlow / 255f));
                prog.Uniform("rgbaFogIn", rapi.FogColor);
                prog.Uniform("fogMinIn", rapi.FogMin);
                prog.Uniform("fogDensityIn", rapi.FogDensity);
                prog.Uniform("normalShaded", renderInfo.NormalShaded ? 1 : 0);
                prog.UniformMatrix("projectionMatrix", rapi.CurrentProjectionMatrix);
                prog.UniformMatrix("viewMatrix", rapi.CameraMatrixOriginf);

                prog.UniformMatrix("modelMatrix", ItemModelMat.Values);

            }

            // Back-face culling is turned off only for items that request it, and turned back on
            // right after the draw.
            if (!renderInfo.CullFaces)
            {
                rapi.GlDisableCullFace();
            }

            rapi.RenderMultiTextureMesh(renderInfo.ModelRef, texturemode, 0);

            // tempGlowMode and later damageEffect are reset so the next draw with this shader does
            // not inherit them.
            if (!isShadowPass)
            {
                prog.Uniform("tempGlowMode", 0);
            }

            if (!renderInfo.CullFaces)
            {
                rapi.GlEnableCullFace();
            }

            // The shadow pass ends here and leaves its shader running; particles come only from
            // the normal pass.
            if (isShadowPass) return;

            prog.Uniform("damageEffect", 0f);

            prog.Stop();

            // Wind strength falls linearly with the rainfall-distance result: 0 gives 1, 2 gives
            // 0.6, 5 or more gives 0.
            float windAffected = Math.Max(0f, 1f - capi.World.BlockAccessor.GetDistanceToRainFall(entity.Pos.AsBlockPos, 4, 1) / 5f);

            AdvancedParticleProperties[] particles = stack.Collectible?.ParticleProperties;
            if (stack.Collectible != null && !capi.IsGamePaused)
            {
                // Top-middle point of the item, moved by the item's model matrix into
                // camera-relative space.
                Vec4f pos = ItemModelMat.TransformVector(new Vec4f(stack.Collectible.TopMiddlePos.X, stack.Collectible.TopMiddlePos.Y, stack.Collectible.TopMiddlePos.Z, 1));

                // With a hand-FOV projection set, the point is projected with it and mapped back
                // through the inverse normal-FOV and camera matrices.
                if (pMatrixHandFov != null)
                {
                    Vec4f viewSpacePos = new Matrixf().Set(pMatrixHandFov).Mul(rapi.CameraMatrixOriginf).TransformVector(pos);
                    pos = new Matrixf(rapi.CameraMatrixOriginf).Invert().Mul(new Matrixf(pMatrixNormalFov).Invert()).TransformVector(viewSpacePos);
                }

                EntityPlayer eplr = capi.World.Player.Entity;
                accum += dt;

                if (particles != null && particles.Length > 0 && accum > 0.05f)
                {
                    // A burst needs accum above 0.05 s; the modulo then leaves a remainder under
                    // 0.025, e.g. 0.06 leaves 0.01.
                    accum %= 0.025f;

                    foreach (var bps in particles)
                    {
                        bps.WindAffectednesAtPos = windAffected;
                        bps.WindAffectednes = windAffected;

                        // Adds the player's camera position to turn the camera-relative point into
                        // world coordinates.
                        bps.basePos.X = pos.X + eplr.CameraPos.X;
                        bps.basePos.Y = pos.Y + eplr.CameraPos.Y;
                        bps.basePos.Z = pos.Z + eplr.CameraPos.Z;

                        eagent.World.SpawnParticles(bps);
                    }
                }
            }
        }
    }
}
