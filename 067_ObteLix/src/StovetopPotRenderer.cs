/*
 * Client renderer that draws a pot on a stovetop block and plays a looping cooking sound. One
 * constructor prepares an empty pot and its lid; the other prepares a cooked container holding its
 * meal. In both, containers outside the vanilla and metalpots cooking classes are drawn from their
 * own block shape instead. OnRenderFrame chooses one mesh path from the mode flags and disposes
 * itself once the block entity at its position is no longer a stovetop. OnUpdate supplies the
 * temperature that drives the lid wobble and the sound volume, and Dispose frees the meshes and
 * the sound this renderer created.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObteLix;

public class StovetopPotRenderer : IRenderer, IDisposable
{
    private readonly ICoreClientAPI capi;
    private readonly BlockPos pos;

    private MultiTextureMeshRef? potRef;
    private MultiTextureMeshRef? lidRef;
    private MultiTextureMeshRef? potWithFoodRef;
    private MultiTextureMeshRef? genericRef;
    /// <summary>
    /// Set only when this renderer uploaded the generic mesh itself, and checked by Dispose before
    /// freeing it.
    /// </summary>
    private bool genericRefOwned = false;
    /// <summary>
    /// Vertical offset for generic containers: zero for the matched cauldrons, POT_Y_OFFSET for
    /// everything else.
    /// </summary>
    private float genericYOffset;

    // Cooking sound for stovetop pot
    private ILoadedSound? cookingSound;
    /// <summary>
    /// Holds the last value from OnUpdate. It starts at 0, so the lid does not wobble until an
    /// update arrives.
    /// </summary>
    private float temperature;

    private readonly bool isOutputMode;
    private readonly bool isGenericMode;
    /// <summary>
    /// Once set, OnRenderFrame returns immediately.
    /// </summary>
    private bool disposed;

    public double RenderOrder => 0.5;
    public int RenderRange => 20;

    /// <summary>
    /// One matrix is reused for every draw; Identity resets it before each use.
    /// </summary>
    private readonly Matrixf ModelMat = new Matrixf();

    // 3D shape renderer for raw (empty) pot + lid
    public StovetopPotRenderer(ICoreClientAPI capi, BlockPos pos, ItemStack potStack)
    {
        this.capi = capi;
        this.pos = pos;
        this.isOutputMode = false;

        // A stack without a block leaves every mesh null, so OnRenderFrame draws nothing.
        if (potStack?.Block == null) return;

        // Anything other than a vanilla or metalpots cooking container is rendered from its own block shape
        var potNamespace = potStack.Collectible.Code?.Domain;
        // Only BlockCookingContainer items from the game or metalpots domains take the pot-and-lid
        // path below.
        if (!(potStack.Collectible is BlockCookingContainer &&
            (potNamespace == "game" || potNamespace == "metalpots")))
        {
            isGenericMode = true;

            // AC cauldrons position themselves through their block shape, so they get no extra offset.
            var cookCode = potStack.Collectible.Code;
            bool isAcCauldron = cookCode != null
                && cookCode.Domain == "aculinaryartillery"
                && cookCode.Path.StartsWith("cauldron-")
                && !cookCode.Path.StartsWith("cauldronmini-");
            genericYOffset = isAcCauldron ? 0f : POT_Y_OFFSET;

            try
            {
                var block = potStack.Block;
                // Builds the asset path from the block's base shape, adding the shapes/ prefix and
                // the .json suffix once each.
                var shapePath = block.Shape.Base.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
                var asset = capi.Assets.TryGet(shapePath);
                if (asset != null)
                {
                    var shape = asset.ToObject<Shape>();
                    capi.Tesselator.TesselateShape(block, shape, out var meshData);
                    if (meshData != null)
                    {
                        genericRef = capi.Render.UploadMultiTextureMesh(meshData);
                        genericRefOwned = true;
                    }
                }
            }
            catch
            {
                // Mesh creation failed, genericRef stays null
            }
            // Generic mode never builds pot or lid meshes.
            return;
        }

        isGenericMode = false;

        if (potStack?.Block == null) return;

        try
        {
            // Use cooked shape for hot stews/soups if available
            CollectibleObject shapeSource = potStack.Collectible;
            // If no cooked variant exists, or building its code throws, the pot's own collectible
            // stays the texture source.
            try
            {
                var cookedCode = potStack.Collectible.CodeWithVariant("type", "cooked");
                var cookedBlock = capi.World.GetBlock(cookedCode);
                if (cookedBlock != null)
                    shapeSource = cookedBlock;
            }
            catch { }

            // Regular clay pot vs. metalpots pot
            bool isMetalPot = potStack.Collectible.Code?.Domain == "metalpots";
            string potShapePath, lidShapePath;
            // Metalpots pots use the opened shape with a trivet and a lid from their own domain;
            // all others use the vanilla clay pot shapes.
            if (isMetalPot)
            {
                potShapePath = "metalpots:shapes/block/metal/metalpot-opened-empty-withtrivet.json";
                lidShapePath = "metalpots:shapes/block/metal/metalpot-part-lid.json";
            }
            else
            {
                potShapePath = "shapes/block/clay/pot-opened-empty.json";
                lidShapePath = "shapes/block/clay/pot-part-lid.json";
            }

            // metalpots shapes are loaded via assets directly
            var potShape = isMetalPot
                ? capi.Assets.TryGet(new AssetLocation(potShapePath))?.ToObject<Shape>()
                : Shape.TryGet(capi, potShapePath);
            if (potShape != null)
            {
                // The geometry comes from the fixed shape path, while shapeSource supplies the
                // block whose textures are used.
                capi.Tesselator.TesselateShape(shapeSource, potShape, out var potMeshData);
                if (potMeshData != null)
                {
                    potRef = capi.Render.UploadMultiTextureMesh(potMeshData);
                }
            }

            var lidShape = isMetalPot
                ? capi.Assets.TryGet(new AssetLocation(lidShapePath))?.ToObject<Shape>()
                : Shape.TryGet(capi, lidShapePath);
            if (lidShape != null)
            {
                capi.Tesselator.TesselateShape(shapeSource, lidShape, out var lidMeshData);
                if (lidMeshData != null)
                {
                    lidRef = capi.Render.UploadMultiTextureMesh(lidMeshData);
                }
            }
        }
        catch
        {
            // Mesh creation failed
        }
    }

    // 3D renderer for a cooked container with its food contents
    public StovetopPotRenderer(ICoreClientAPI capi, BlockPos pos, ItemStack cookedStack, bool skipOpaque)
    {
        this.capi = capi;
        this.pos = pos;
        this.isOutputMode = true;

        // As in the other constructor, a stack without a block leaves nothing to draw.
        if (cookedStack?.Block == null) return;

        // Anything other than a vanilla or metalpots cooked container is rendered from its own block shape
        var cookedNamespace = cookedStack.Collectible.Code?.Domain;
        // This check uses BlockCookedContainerBase, not the BlockCookingContainer used for raw
        // pots.
        if (!(cookedStack.Collectible is BlockCookedContainerBase &&
            (cookedNamespace == "game" || cookedNamespace == "metalpots")))
        {
            isGenericMode = true;

            // Same reasoning as raw generic container: AC cauldrons get no extra offset.
            var genCode = cookedStack.Collectible.Code;
            bool isAcCauldron = genCode != null
                && genCode.Domain == "aculinaryartillery"
                && genCode.Path.StartsWith("cauldron-")
                && !genCode.Path.StartsWith("cauldronmini-");
            genericYOffset = isAcCauldron ? 0f : POT_Y_OFFSET;

            try
            {
                var block = cookedStack.Block;
                var shapePath = block.Shape.Base.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
                var asset = capi.Assets.TryGet(shapePath);
                if (asset != null)
                {
                    var shape = asset.ToObject<Shape>();
                    capi.Tesselator.TesselateShape(block, shape, out var meshData);
                    if (meshData != null)
                    {
                        genericRef = capi.Render.UploadMultiTextureMesh(meshData);
                        genericRefOwned = true;
                    }
                }
            }
            catch
            {
                // Mesh creation failed, genericRef stays null
            }
            return;
        }

        isGenericMode = false;

        if (cookedStack?.Block == null) return;

        try
        {
            // Get proper container variant for food contents rendering
            var containerCode = cookedStack.Collectible.CodeWithVariant("type", "cooked");
            var bowlBlock = capi.World.GetBlock(containerCode) as BlockCookedContainer;
            // If the cooked variant is missing or is not a BlockCookedContainer, potWithFoodRef
            // stays null and nothing is drawn.
            if (bowlBlock == null) return;

            // The meal mesh comes from the shared MealMeshCache, which is why Dispose only drops
            // this reference instead of freeing it.
            var mealMeshCache = capi.ModLoader.GetModSystem<MealMeshCache>();

            var recipe = bowlBlock.GetCookingRecipe(capi.World, cookedStack);
            var contents = bowlBlock?.GetNonEmptyContents(capi.World, cookedStack);

            // Nudge the food layer up a bit inside the container.
            potWithFoodRef = mealMeshCache.GetOrCreateMealInContainerMeshRef(
                bowlBlock, recipe, contents, new Vec3f(0f, 5f / 32f, 0f));
        }
        catch
        {
            // Any failure leaves the output renderer with nothing to draw.
            potWithFoodRef = null;
        }
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (disposed) return;
        // When no mesh was built, the method skips all render state changes.
        if (potRef == null && potWithFoodRef == null && genericRef == null) return;

        // Check if block entity still exists before rendering
        var blockEntity = capi.World.BlockAccessor.GetBlockEntity(pos);
        // Self-disposal here frees the meshes and stops the sound once the stovetop is removed or
        // replaced.
        if (blockEntity is not BlockEntityObteLixStovetop)
        {
            Dispose();
            return;
        }

        var rpi = capi.Render;
        var cameraPos = capi.World.Player.Entity.CameraPos;

        rpi.GlDisableCullFace();
        rpi.GlToggleBlend(true, EnumBlendMode.Standard);

        var prog = rpi.PreparedStandardShader(pos.X, pos.Y, pos.Z);
        prog.DontWarpVertices = 0;
        prog.AddRenderFlags = 0;
        prog.RgbaAmbientIn = rpi.AmbientColor;
        prog.RgbaFogIn = rpi.FogColor;
        prog.FogMinIn = rpi.FogMin;
        prog.FogDensityIn = rpi.FogDensity;
        prog.RgbaTint = ColorUtil.WhiteArgbVec;
        prog.NormalShaded = 1;
        prog.ExtraGodray = 0;
        prog.SsaoAttn = 0;
        // Fragments with an alpha below 0.05 are discarded.
        prog.AlphaTest = 0.05f;
        prog.OverlayOpacity = 0f;

        try
        {
            // Exactly one branch draws per frame, checked in order: a generic container first,
            // then the cooked output, then the empty pot with its lid.
            if (isGenericMode && genericRef != null)
            {
                // Generic container rendered from its own block shape
                prog.ModelMatrix = ModelMat
                    .Identity()
                    .Translate(pos.X - cameraPos.X, pos.Y - cameraPos.Y, pos.Z - cameraPos.Z)
                    .Translate(0, genericYOffset, 0)
                    .Values;

                // Positions are already camera-relative in the model matrix, so the origin-based
                // camera matrix serves as the view matrix.
                prog.ViewMatrix = rpi.CameraMatrixOriginf;
                prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
                rpi.RenderMultiTextureMesh(genericRef, "tex");
            }
            else if (isOutputMode && potWithFoodRef != null)
            {
                // Container with food rendering
                prog.ModelMatrix = ModelMat
                    .Identity()
                    .Translate(pos.X - cameraPos.X + 0.001, pos.Y - cameraPos.Y, pos.Z - cameraPos.Z - 0.001)
                    .Translate(0, POT_Y_OFFSET, 0)
                    .Values;

                prog.ViewMatrix = rpi.CameraMatrixOriginf;
                prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
                rpi.RenderMultiTextureMesh(potWithFoodRef, "tex");
            }
            else if (potRef != null)
            {
                // Regular pot rendering
                prog.ModelMatrix = ModelMat
                    .Identity()
                    .Translate(pos.X - cameraPos.X + 0.001, pos.Y - cameraPos.Y, pos.Z - cameraPos.Z - 0.001)
                    .Translate(0, POT_Y_OFFSET, 0)
                    .Values;

                prog.ViewMatrix = rpi.CameraMatrixOriginf;
                prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
                rpi.RenderMultiTextureMesh(potRef, "tex");

                // Render lid if present
                if (lidRef != null)
                {
                    // For example, a temperature of 75 gives 0.5. At 50 or below the tilt is zero,
                    // and from 100 upward it is at full strength.
                    float x = Math.Clamp((temperature - 50) / 50, 0, 1); // 0-1 scale for lid movement
                    float t = capi.World.ElapsedMilliseconds;
                    // The pivot circles at a radius of 5/16 block, completing one revolution every
                    // 300 × 2π, which is about 1885 ms.
                    float xMove = (float)Math.Sin(t / 300) * 5 / 16;
                    float zMove = (float)Math.Cos(t / 300) * 5 / 16;

                    // The tilt oscillates with sin(t/50), a period of about 314 ms, and peaks at
                    // x/60 radians, which is under one degree.
                    prog.ModelMatrix = ModelMat
                        .Identity()
                        .Translate(pos.X - cameraPos.X, pos.Y - cameraPos.Y, pos.Z - cameraPos.Z)
                        .Translate(0, LID_Y_OFFSET, 0) // Base lid position
                        .Translate(-xMove, 0, -zMove) // Move to center for rotation
                        .RotateX(x * (float)Math.Sin(t / 50) / 60) // Boil rotation
                        .RotateZ(x * (float)Math.Sin(t / 50) / 60)
                        .Translate(xMove, 0, zMove) // Move back
                        .Values;

                    prog.ViewMatrix = rpi.CameraMatrixOriginf;
                    prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
                    rpi.RenderMultiTextureMesh(lidRef, "tex");
                }
            }
        }
        catch (ArgumentException)
        {
            // Mesh data was disposed externally (mod conflict) - disable rendering
            potWithFoodRef = null;
            potRef = null;
            lidRef = null;
        }

        // Also reached after a caught ArgumentException, ending the shader program prepared above.
        prog.Stop();
    }

    private const float POT_Y_OFFSET = 0.021875f;  // Pot height on erhitzer
    private const float LID_Y_OFFSET = 0.365625f;  // Lid height on erhitzer

    public void OnUpdate(float temp)
    {
        // Stored for the lid wobble in OnRenderFrame.
        temperature = temp;

        // Play cooking sound when temperature is high enough
        float volume = Math.Clamp((temp - 50) / 50, 0, 1); // 0-1 scale based on temperature
        // For example, 60 gives (60 - 50) / 50 = 0.2. A value of 50 or below gives 0, which stops
        // the sound, and 100 or above gives 1.
        SetCookingSoundVolume(volume);
    }

    private void SetCookingSoundVolume(float volume)
    {
        // A sound is created only on the first positive volume and is kept until the volume falls
        // to 0 or the renderer is disposed.
        if (volume > 0)
        {
            if (cookingSound == null)
            {
                // Start cooking sound
                cookingSound = capi.World.LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("sounds/effect/cooking.ogg"),
                    ShouldLoop = true,
                    Position = pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    Volume = volume,
                    Range = 10f,
                    ReferenceDistance = 3f
                });
                // The sound is centred on the block, a quarter block up. If LoadSound returned
                // null, cookingSound stays null and the next positive volume tries again.
                cookingSound?.Start();
            }
            else
            {
                cookingSound.SetVolume(volume);
            }
        }
        else
        {
            // Stop cooking sound
            if (cookingSound != null)
            {
                cookingSound.Stop();
                cookingSound.Dispose();
                cookingSound = null;
            }
        }
    }

    public void Dispose()
    {
        // Set first so that any later frame returns early instead of drawing freed meshes.
        disposed = true;

        potRef?.Dispose();
        lidRef?.Dispose();
        // potWithFoodRef is cached in MealMeshCache - don't dispose it here
        potWithFoodRef = null;
        // The generic mesh is freed only when this renderer uploaded it.
        if (genericRefOwned) genericRef?.Dispose();
        genericRef = null;

        // Dispose cooking sound
        if (cookingSound != null)
        {
            cookingSound.Stop();
            cookingSound.Dispose();
            cookingSound = null;
        }
    }
}
