/*
 * Configures the shared bench block entity as a two-drawer bench with 12 slots, 6 sections per
 * drawer and a 0.75 drawer travel. It supplies texture templates, animation codes and element
 * names for those drawers. Food tooltips and spoil-rate multipliers are handed to the food storage
 * helper, and tooltip slot lookup is handed to the BlockBasicBench block. Meshes for drawer
 * contents are cached under a key that includes the resolved transform tag. Each mesh is shaped by
 * a transform from the item's attributes, or by a default flat-item pose when the item has none.
 */
using System.Collections.Generic;
using System.Text;
using AlteVik.Features.Workbench;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AlteVik.Features.BasicBench;

public sealed class BlockEntityBasicBench : BlockEntityBenchBase
{
    /// <summary>
    /// The keys are texture names in the bench shape. The wood templates keep the {material}
    /// placeholder for the base class to fill, and "lead1.png" always maps to the same iron plate.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> BasicBenchMaterialTextureTemplates =
        new Dictionary<string, string>(System.StringComparer.Ordinal)
        {
            ["2"] = "game:block/wood/debarked/{material}",
            ["texture"] = "game:block/wood/debarked/{material}",
            ["oak1.png"] = "game:block/wood/debarked/{material}",
            ["lead1.png"] = "game:block/metal/plate/iron"
        };
    /// <summary>
    /// These arrays are read by index per drawer, so the two must stay in the same order with one
    /// entry for each of the DrawerCount drawers.
    /// </summary>
    private static readonly string[] BasicBenchDrawerOpenAnimationCodes =
    {
        "drawer2open",
        "drawer3open"
    };
    private static readonly string[] BasicBenchDrawerElementNames =
    {
        "drawer 2",
        "drawer 3"
    };

    public BlockEntityBasicBench() : base(2, 12, 12, "basicbench")
    {
    }

    protected override int DrawerCount => 2;
    protected override int DrawerSlotOffset => 0;
    protected override int DrawerSlotCount => 12;
    protected override int DrawerSectionsPerDrawer => 6;
    protected override int SlotCount => 12;
    protected override float MaxDrawerTravel => 0.75f;
    protected override string BenchCode => "basicbench";
    protected override IReadOnlyDictionary<string, string> MaterialTextureTemplates =>
        BasicBenchMaterialTextureTemplates;
    protected override string[] DrawerOpenAnimationCodes =>
        BasicBenchDrawerOpenAnimationCodes;
    protected override string[] DrawerElementNames => BasicBenchDrawerElementNames;

    public DisplayMeshBounds GetDrawerAlignmentBounds(int slotIndex)
    {
        // Empty bounds are returned for an inventory that does not exist yet or for a slot outside
        // 0..11.
        if (inventory == null || slotIndex < 0 || slotIndex >= SlotCount)
        {
            return DisplayMeshBounds.Empty;
        }

        DisplayMeshBounds bounds = GetUploadedDrawerMeshBounds(slotIndex);
        ItemSlot slot = inventory[slotIndex];
        ModelTransform transform = GetAppliedTransform(slot);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, transform);
    }

    protected override DrawerItemRendererBase CreateDrawerItemRenderer(ICoreClientAPI clientApi)
    {
        return new BasicBenchDrawerItemRenderer(clientApi, this);
    }

    protected override void AppendOccupiedSlotInfo(int slotIndex, ItemSlot slot, StringBuilder sb)
    {
        FoodStorageUtil.TryAppendTooltip(Api, Pos, slot, sb);
    }

    protected override bool TryResolveTooltipSlotIndex(
        BlockSelection selection,
        out int slotIndex)
    {
        // Preset so the out value is defined when the block is not a BlockBasicBench and the
        // second call is skipped.
        slotIndex = -1;
        return Block is BlockBasicBench basicBench &&
               basicBench.TryResolveTooltipSlotIndex(selection, Pos, this, out slotIndex);
    }

    protected override float GetTransitionSpeedMultiplier(
        EnumTransitionType transType,
        ItemStack stack,
        float baseMul)
    {
        return FoodStorageUtil.GetTransitionSpeedMultiplier(Api, Pos, transType, stack, baseMul);
    }

    protected override MeshData? GetOrCreateMesh(ItemSlot slot, int slotIndex)
    {
        string cacheKey = GetMeshCacheKey(slot, slotIndex);
        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            meshCache,
            slot,
            slotIndex,
            cacheKey,
            "displayed item shape",
            null,
            ApplyDefaultTransforms,
            null);
    }

    private string GetMeshCacheKey(ItemSlot slot, int slotIndex)
    {
        ItemStack? stack = slot.Itemstack;
        string itemId = DisplayMeshFactory.GetContainedOrCollectibleCacheKey(
            slot,
            $"slot-{slotIndex}");
        // The transform tag is part of the key, so the same item gets a separate cached mesh
        // whenever its transform source differs. An empty slot gives a key such as
        // "basicbench:<id>:drawer:none".
        string transformKey = stack == null
            ? "none"
            : DrawerTransformResolver.GetShelfFallbackCacheTag(
                slot,
                "onBasicBenchDrawerTransform",
                "onTailorBenchDrawerTransform");

        return $"basicbench:{itemId}:drawer:{transformKey}";
    }

    private void ApplyDefaultTransforms(ItemSlot slot, MeshData mesh)
    {
        ItemStack? stack = slot.Itemstack;
        if (stack == null)
        {
            return;
        }

        // An attribute transform, found under the basic-bench name first and then the tailor-bench
        // name, replaces the default pose entirely.
        ModelTransform? appliedTransform = GetAppliedTransform(slot);
        if (appliedTransform != null)
        {
            DrawerTransformResolver.ApplyMeshTransformWithoutRenderComponents(mesh, appliedTransform);
            return;
        }

        // Only plain items with no shape or a voxelized texture get the default pose. It rotates a
        // quarter turn on the first axis, scales to a third, and lowers by 0.46875 block. Blocks
        // and shaped items keep their mesh unchanged.
        if (stack.Class == EnumItemClass.Item &&
            (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private ModelTransform? GetAppliedTransform(ItemSlot slot)
    {
        if (slot.Itemstack == null)
        {
            return null;
        }

        return DrawerTransformResolver.ResolveWithShelfFallback(
            slot,
            "onBasicBenchDrawerTransform",
            "onTailorBenchDrawerTransform");
    }
}
