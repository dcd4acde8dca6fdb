/*
 * Draws an animated-object spell creature's carried item on top of its normal shape. Each opaque
 * pass first renders the base entity shape. It then reads the given slot of the creature's pet
 * inventory behavior, and if that slot holds a real item and the model has the named attachment
 * point, it fetches third-person held-item render info and passes it to RenderSlotItem, which
 * builds the item matrix from the attachment pose and the item's transform, sets shadow or
 * standard shader uniforms, and draws the mesh. It then emits the item's particles from its top
 * point, with the shared accum timer limiting how often they spawn.
 */
using System;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.entitybehavior;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer.spell.animateobject;

public class ShapeEntityAnimatedObjectRM
    : EntityShapeRenderer
{
    public static string NAME { get; } = "ShapeEntityAnimatedObjectRM";

    /// <summary>
    /// Cast of the rendered entity; it is null when the entity is of another type.
    /// </summary>
    protected EntitySpellAnimateObjectRM AnimatedObject;
    /// <summary>
    /// Seconds gathered across frames toward the next particle burst in RenderSlotItem.
    /// </summary>
    private float accum = 0f;
    public ShapeEntityAnimatedObjectRM
        (Entity entity, ICoreClientAPI api)
        : base(entity, api)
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
        // The item is drawn after the base shape in the same pass, at the creature's PetSlot0
        // attachment point.
        RenderInventorySlotItem(dt, isShadowPass, AnimatedObject.ItemSlotPrimary, "PetSlot0");
    }
    /// <summary>
    /// Returns without drawing at each missing piece: no pet inventory behavior, an empty slot, a
    /// skill slot, or no pose for the named attachment point.
    /// </summary>
    protected virtual void RenderInventorySlotItem
        (float dt
        , bool isShadowPass
        , int slotIn
        , string attachmentpointnameIn)
    {
        if (!AnimatedObject.HasBehavior<EntityBehaviorPetInventoryRM>())
        {
            return;
        }

        EntityBehaviorPetInventoryRM ebc = AnimatedObject.GetBehavior<EntityBehaviorPetInventoryRM>();

        if (ebc == null)
        {
            return;
        }

        // petInv is indexed with slotIn before any null check on the slot, so slotIn must be a
        // valid index.
        if (ebc.petInv[slotIn].Empty)
        {
            return;
        }

        ItemSlot slot = ebc.petInv[slotIn];

        ItemStack stack = slot?.Itemstack;
        // Skill slots are never drawn as carried items.
        if (stack == null || slot is ItemSlotSkill)
        {
            return;
        }

        // A missing animator and an unknown attachment name both end up here as null.
        AttachmentPointAndPose apap = entity.AnimManager?.Animator?.GetAttachmentPointPose(attachmentpointnameIn);

        if (apap == null)
        {
            return;
        }

        ItemRenderInfo renderInfo = capi.Render.GetItemStackRenderInfo(slot, EnumItemRenderTarget.HandTp, dt);
        RenderSlotItem(dt, isShadowPass, stack, apap, renderInfo);
    }

    protected virtual void RenderSlotItem
        (float dt
        , bool isShadowPass
        , ItemStack stack
        , AttachmentPointAndPose apap
        , ItemRenderInfo renderInfo)
    {
        IRenderAPI rapi = capi.Render;
        AttachmentPoint ap = apap?.AttachPoint;
        IShaderProgram prevProg = null;

        // Nothing is drawn without a transform, a model or an attachment point.
        if (renderInfo?.Transform == null || renderInfo.ModelRef == null || ap == null) return;

        ModelTransform tf = renderInfo.Transform.EnsureDefaultValues();

        FastVec3f origin = tf.Origin;
        FastVec3f translation = tf.Translation;
        FastVec3f rotation = tf.Rotation;
        FastVec3f scale = tf.ScaleXYZ;

        // The order is entity model matrix, then animated attachment pose, then the item transform
        // applied around its origin. Attachment positions are in 1/16 block units, so a PosX of 8
        // adds 0.5 block. Angles are converted from degrees to radians.
        ItemModelMat.Set(ModelMat)
            .Mul(apap.AnimModelMatrix)
            .Translate(origin.X, origin.Y, origin.Z)
            .Scale(scale.X, scale.Y, scale.Z)
            .Translate(ap.PosX / 16.0 + translation.X, ap.PosY / 16.0 + translation.Y, ap.PosZ / 16.0 + translation.Z)
            .RotateX((float)(ap.RotationX + rotation.X) * (float)Math.PI / 180f)
            .RotateY((float)(ap.RotationY + rotation.Y) * (float)Math.PI / 180f)
            .RotateZ((float)(ap.RotationZ + rotation.Z) * (float)Math.PI / 180f)
            .Translate(0f - origin.X, 0f - origin.Y, 0f - origin.Z);

        string textureSampler = "tex";

        // The shadow pass reuses the active shader and gives it only a combined
        // model-view-projection matrix. That matrix is written into ItemModelMat.Values itself, so
        // ItemModelMat holds the full transform afterwards.
        if (isShadowPass)
        {
            textureSampler = "tex2d";
            prevProg = rapi.CurrentActiveShader;

            float[] result = Mat4f.Mul(ItemModelMat.Values, capi.Render.CurrentModelviewMatrix, ItemModelMat.Values);
            Mat4f.Mul(result, capi.Render.CurrentProjectionMatrix, result);
            prevProg.UniformMatrix("mvpMatrix", result);
            prevProg.Uniform("origin", new Vec3f(0f, 0f, 0f));
        }
        else
        {
            // prevProg holds the program to reset and stop once drawing is done.
            prevProg = getReadyShader();

            prevProg.Uniform("dontWarpVertices", 0);
            prevProg.Uniform("addRenderFlags", 0);
            prevProg.Uniform("normalShaded", 1);
            // The item attribute tempGlowMode, or 0 when it is absent.
            prevProg.Uniform("tempGlowMode", (stack.ItemAttributes?["tempGlowMode"].AsInt() ?? 0));
            prevProg.Uniform("rgbaTint", ColorUtil.WhiteArgbVec);
            prevProg.Uniform("alphaTest", renderInfo.AlphaTest);
            prevProg.Uniform("damageEffect", renderInfo.DamageEffect);
            prevProg.Uniform("overlayOpacity", renderInfo.OverlayOpacity);

            // The overlay texture is bound to unit 1 only when it exists and has visible opacity.
            if (renderInfo.OverlayTexture != null && renderInfo.OverlayOpacity > 0f)
            {
                prevProg.BindTexture2D("tex2dOverlay", renderInfo.OverlayTexture.TextureId, 1);
                prevProg.Uniform("overlayTextureSize", new Vec2f(renderInfo.OverlayTexture.Width, renderInfo.OverlayTexture.Height));
                prevProg.Uniform("baseTextureSize", new Vec2f(renderInfo.TextureSize.Width, renderInfo.TextureSize.Height));
                TextureAtlasPosition texPos = rapi.GetTextureAtlasPosition(stack);
                prevProg.Uniform("baseUvOrigin", new Vec2f(texPos.x1, texPos.y1));
            }

            // Glow starts above 500 degrees and reaches 255 at 1265. For example, 800 gives
            // (800-500)/3 = 100, so the rgbaGlowIn alpha is about 0.39.
            int temp = (int)stack.Collectible.GetTemperature(capi.World, stack);
            float[] array = ColorUtil.GetIncandescenceColorAsColor4f(temp);
            int glowLevel = GameMath.Clamp((temp - 500) / 3, 0, 255);
            // The atlas average color of the item's first texture, or of the block's inventory
            // texture; white when neither is baked.
            Vec4f color = (stack.Item?.FirstTexture ?? stack.Block?.FirstTextureInventory)?.Baked == null
                ? new Vec4f(1f, 1f, 1f, 1f)
                : ColorUtil.ToRGBAVec4f(capi.BlockTextureAtlas.GetAverageColor(stack.Item?.FirstTexture.Baked.TextureSubId ?? stack.Block.FirstTextureInventory.Baked.TextureSubId));

            prevProg.Uniform("averageColor", color);
            prevProg.Uniform("extraGlow", glowLevel);
            prevProg.Uniform("rgbaAmbientIn", rapi.AmbientColor);
            prevProg.Uniform("rgbaLightIn", lightrgbs);
            prevProg.Uniform("rgbaGlowIn", new Vec4f(array[0], array[1], array[2], (float)glowLevel / 255f));
            prevProg.Uniform("rgbaFogIn", rapi.FogColor);
            prevProg.Uniform("fogMinIn", rapi.FogMin);
            prevProg.Uniform("fogDensityIn", rapi.FogDensity);
            prevProg.Uniform("normalShaded", renderInfo.NormalShaded ? 1 : 0);
            prevProg.UniformMatrix("projectionMatrix", rapi.CurrentProjectionMatrix);
            prevProg.UniformMatrix("viewMatrix", rapi.CameraMatrixOriginf);
            prevProg.UniformMatrix("modelMatrix", ItemModelMat.Values);
        }

        // Face culling is turned off only for this draw and is turned back on right after.
        if (!renderInfo.CullFaces)
        {
            rapi.GlDisableCullFace();
        }

        rapi.RenderMultiTextureMesh(renderInfo.ModelRef, textureSampler);

        if (!isShadowPass)
        {
            // tempGlowMode is reset so this item's mode is not carried over to the next mesh drawn
            // with the program.
            prevProg.Uniform("tempGlowMode", 0);
        }

        if (!renderInfo.CullFaces)
        {
            rapi.GlEnableCullFace();
        }

        // The shadow pass ends here with no stop and no particles, because prevProg is the
        // caller's active shader.
        if (isShadowPass) return;

        prevProg.Uniform("damageEffect", 0f);
        prevProg.Stop();

        // Wind and particles
        float windLevel = Math.Max(0, 1 - capi.World.BlockAccessor.GetDistanceToRainFall(this.entity.Pos.AsBlockPos, 4, 1) / 5f);

        // windLevel above is 1 when rain reaches the entity's block and falls by 0.2 per block of
        // distance; for example, a distance of 2 gives 0.6.
        AdvancedParticleProperties[] particleProperties = stack.Collectible?.ParticleProperties;

        // No particles are spawned while the game is paused or for stacks without a collectible.
        if (stack.Collectible == null || capi.IsGamePaused) return;

        // Moving TopMiddlePos through the item matrix gives the emitter position relative to the
        // camera.
        var particlePos = ItemModelMat.TransformVector(new Vec4f(stack.Collectible.TopMiddlePos.X, stack.Collectible.TopMiddlePos.Y, stack.Collectible.TopMiddlePos.Z, 1));

        // When a hand field-of-view matrix is set, the point is projected with it and unprojected
        // with the normal one. This lines the particles up with the item as it is drawn.
        if (pMatrixHandFov != null)
        {
            var handPos = new Matrixf().Set(pMatrixHandFov).Mul(rapi.CameraMatrixOriginf).TransformVector(particlePos);
            particlePos = new Matrixf(rapi.CameraMatrixOriginf).Invert().Mul(new Matrixf(pMatrixNormalFov).Invert()).TransformVector(handPos);
        }

        EntityPlayer player = capi.World.Player.Entity;

        // A burst needs more than 0.05 s gathered. The remainder after % 0.025 carries over; for
        // example, 0.06 leaves 0.01.
        accum += dt;
        if (particleProperties != null && particleProperties.Length != 0 && accum > 0.05f)
        {
            accum %= 0.025f;

            foreach (var props in particleProperties)
            {
                // These property objects belong to the collectible, so these assignments stay on
                // them after the spawn.
                props.WindAffectednesAtPos = windLevel;
                props.WindAffectednes = windLevel;
                // Adding the player's camera position turns the camera-relative point into world
                // coordinates.
                props.basePos.X = particlePos.X + player.CameraPos.X;
                props.basePos.Y = particlePos.Y + player.CameraPos.Y;
                props.basePos.Z = particlePos.Z + player.CameraPos.Z;

                eagent.World.SpawnParticles(props);
            }
        }
    }
}
