/*
 * Renders a top-opened liquid container as one mesh: the empty container shape plus a content
 * shape scaled in height by the fill level. OnBeforeRender serves held and inventory rendering and
 * caches one uploaded mesh per content hash in the client object cache. GenMesh serves contained
 * rendering and passes the block position for climate tinting. Both go through GenMeshScaled,
 * which tesselates the container once per block instance and loads the liquid and opaque content
 * shapes lazily into their own fields.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// A liquid container whose contents are rendered scaled to its fill level, relative to the block's capacity.
/// </summary>
public class BlockGlassware : BlockLiquidContainerTopOpened, IContainedMeshSource {
    /// <summary>
    /// Built on the first GenMeshScaled call for this block instance and cloned on every later
    /// call.
    /// </summary>
    private MeshData ownContainerMesh;
    private Shape ownLiquidShape;
    private Shape ownOpaqueShape;

    /// <summary>
    /// Y of the inset liquid's scale pivot, from the block's "liquidScalePivotY" attribute. Defaults to 0 when the
    /// attribute is absent.
    /// </summary>
    private float LiquidFloorY => Attributes?["liquidScalePivotY"].AsFloat(0f) ?? 0f;

    public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
    {
        // Shared by all glassware under meshRefsCacheKey and maps a content stack's cache hash to
        // its uploaded mesh, so each distinct content is tesselated and uploaded once.
        Dictionary<int, MultiTextureMeshRef> meshrefs;
        object meshrefsObj;
        if (capi.ObjectCache.TryGetValue(meshRefsCacheKey, out meshrefsObj))
        {
            meshrefs = meshrefsObj as Dictionary<int, MultiTextureMeshRef>;
        }
        else
        {
            capi.ObjectCache[meshRefsCacheKey] = meshrefs = new Dictionary<int, MultiTextureMeshRef>();
        }

        ItemStack stack = GetContent(itemstack);
        // An empty container returns here, before ModelRef is assigned, so the render info's model
        // is left as it was.
        if (stack == null) return;

        int hashcode = GetStackCacheHashCode(stack);
        MultiTextureMeshRef meshRef;
        if (!meshrefs.TryGetValue(hashcode, out meshRef))
        {
            MeshData meshdata = GenMeshScaled(capi, stack);
            meshrefs[hashcode] = meshRef = capi.Render.UploadMultiTextureMesh(meshdata);
        }

        renderinfo.ModelRef = meshRef;
    }

    public MeshData GenMesh(ItemSlot slot, ITextureAtlasAPI targetAtlas, BlockPos forBlockPos)
    {
        ItemStack contents = GetContent(slot.Itemstack);
        // The block position lets the climate colour map tint the contents by world location
        // rather than by fixed values.
        return GenMeshScaled(api as ICoreClientAPI, contents, forBlockPos);
    }

    private MeshData GenMeshScaled(ICoreClientAPI capi, ItemStack contentStack, BlockPos forBlockPos = null)
    {
        if (ownContainerMesh == null)
        {
            Shape emptyShape = Vintagestory.API.Common.Shape.TryGet(capi, emptyShapeLoc.WithPathAppendixOnce(".json").WithPathPrefixOnce("shapes/"));
            if (emptyShape == null)
            {
                capi.World.Logger.Error("Empty shape {0} not found. Glass container {1} will be invisible.", emptyShapeLoc, Code);
                return new MeshData(true);
            }
            capi.Tesselator.TesselateShape(this, emptyShape, out ownContainerMesh, new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ));
        }

        MeshData containerMesh = ownContainerMesh.Clone();
        if (contentStack == null) return containerMesh;

        WaterTightContainableProps props = GetContainableProps(contentStack);
        if (props == null)
        {
            capi.World.Logger.Error("Contents ('{0}') has no liquid properties, contents of glass container {1} will be invisible.", contentStack.GetName(), Code);
            return containerMesh;
        }

        ContainerTextureSource contentSource = new ContainerTextureSource(capi, contentStack, props.Texture);
        // A failed lookup stores null, so the load is attempted again, and logged again, on each
        // later call.
        Shape shape = props.IsOpaque ? ownOpaqueShape : ownLiquidShape;
        AssetLocation shapeloc = props.IsOpaque ? contentShapeLoc : liquidContentShapeLoc;
        if (shape == null)
        {
            shape = Vintagestory.API.Common.Shape.TryGet(capi, shapeloc.WithPathAppendixOnce(".json").WithPathPrefixOnce("shapes/"));
            if (props.IsOpaque)
            {
                ownOpaqueShape = shape;
            }
            else
            {
                ownLiquidShape = shape;
            }
        }
        if (shape == null)
        {
            capi.World.Logger.Error("Content shape {0} not found. Contents of glass container {1} will be invisible.", shapeloc, Code);
            return containerMesh;
        }

        capi.Tesselator.TesselateShape(GetType().Name, shape, out MeshData contentMesh, contentSource, new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ), props.GlowLevel);

        // Fill is the litres held divided by the capacity, clamped to 0..1. For example, 50 items
        // at 100 items per litre in a 1-litre container give 0.5, and an overfilled stack stays at
        // full height.
        float fill = GameMath.Clamp((contentStack.StackSize / props.ItemsPerLitre) / CapacityLitres, 0, 1);
        // Scale only the fluid's height, around the pivot; x and z stay unscaled
        contentMesh.Scale(new Vec3f(0, LiquidFloorY, 0), 1, fill, 1);

        if (props.ClimateColorMap != null)
        {
            int col;

            if (forBlockPos != null)
            {
                col = capi.World.ApplyColorMapOnRgba(props.ClimateColorMap, null, -1, forBlockPos.X, forBlockPos.Y, forBlockPos.Z, false);
            }
            else
            {
                // Held and inventory meshes have no position, so fixed climate values are used
                // instead.
                col = capi.World.ApplyColorMapOnRgba(props.ClimateColorMap, null, -1, 196, 128, false);
            }

            var rgbaArr = ColorUtil.ToBGRABytes(col);
            // Each colour byte is scaled by the matching map channel over 255, so 200 against a
            // channel of 128 becomes 100. The index i % 4 cycles through the four channels of each
            // vertex.
            for (int i = 0; i < contentMesh.Rgba.Length; i++)
                contentMesh.Rgba[i] = (byte)(contentMesh.Rgba[i] * rgbaArr[i % 4] / 255);
        }

        for (int i = 0; i < contentMesh.FlagsCount; i++)
        {
            // Clears bit 12 on the content vertices only; the container mesh is appended
            // afterwards and keeps its own flags.
            contentMesh.Flags[i] &= ~(1 << 12);
        }

        contentMesh.AddMeshData(containerMesh);

        return contentMesh;
    }
}
