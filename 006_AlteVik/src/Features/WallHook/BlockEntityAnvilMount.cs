/*
 * Holds the item shown on the anvil mount and renders it on the plate. The inventory has two
 * slots, but only slot 0 is displayed or used by TryPut and TryTake. NormalizeLegacySlots moves a
 * stack from slot 1 into an empty slot 0 during initialization, after loading, after each take and
 * before block info is built. TryPut and TryTake are called from the interaction handler in
 * BlockAnvilMount, and each ends with updateMesh and MarkDirty(true) so the display and clients
 * refresh.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using AlteVik.Shared.Util;

namespace AlteVik.Features.WallHook;

public sealed class BlockEntityAnvilMount : BlockEntityDisplay
{
    /// <summary>
    /// This is the uniform scale applied after positioning, so the item renders at 70% of its
    /// normal size.
    /// </summary>
    private const float DefaultScale = 0.7f;

    // This offset shifts the rendered item back onto the north mount plate.
    private static readonly Vec3f[] HangingOffsets =
    {
        new Vec3f(0f, 0.18f, -0.4375f)
    };

    private InventoryGeneric inventory;

    public override InventoryBase Inventory => inventory;

    public override string InventoryClassName => "anvilmount";

    public override string AttributeTransformCode => "onWallHookTransform";

    public override int DisplayedItems => 1;

    public BlockEntityAnvilMount()
    {
        // Two slots, using the same id that the factory in EnsureInventory uses.
        inventory = new InventoryGeneric(2, "anvilmount-0", null, null);
    }

    public override void Initialize(ICoreAPI api)
    {
        // Slot order is fixed before base.Initialize runs, so the base class already sees a stack
        // that was in slot 1 sitting in slot 0.
        EnsureInventory();
        NormalizeLegacySlots();
        base.Initialize(api);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The inventory must exist before base.FromTreeAttributes reads the saved slots into it.
        // Normalizing happens after the load and before the redraw, so the redraw shows the moved
        // stack.
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
        NormalizeLegacySlots();
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Contents are dropped only on the server, at the block's centre, before the base removes
        // the entity.
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        // Spawn every stacked item back into the world so no quantity is lost.
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    public bool TryPut(ItemSlot sourceSlot, int slotIndex)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        // Only slot 0 can be written; BlockAnvilMount passes 0 for any hit.
        if (slotIndex != 0)
        {
            return false;
        }

        // An occupied slot 0 is refused rather than swapped.
        if (sourceSlot.Empty || sourceSlot.Itemstack == null || !inventory[slotIndex].Empty)
        {
            return false;
        }

        if (!WallMountDisplayLogic.CanAccept(Block, sourceSlot.Itemstack))
        {
            return false;
        }

        // Exactly one item moves: from a held stack of 5, the hand keeps 4 and the mount holds 1.
        var taken = sourceSlot.TakeOut(1);
        if (taken == null || taken.StackSize <= 0)
        {
            return false;
        }

        inventory[slotIndex].Itemstack = taken;
        sourceSlot.MarkDirty();
        inventory[slotIndex].MarkDirty();
        updateMesh(slotIndex);
        MarkDirty(true);
        return true;
    }

    public bool TryTake(IPlayer byPlayer, int slotIndex)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (slotIndex != 0 || inventory[slotIndex].Empty)
        {
            return false;
        }

        // The whole stack leaves slot 0. If the player cannot take it, it is spawned at the
        // block's centre, so the method returns true either way.
        var stack = inventory[slotIndex].TakeOutWhole();
        if (stack == null)
        {
            return false;
        }

        if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
        {
            Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        // If slot 1 still holds a stack, it moves into slot 0 now, so the next take reaches it and
        // the rebuilt mesh shows it.
        NormalizeLegacySlots();
        inventory[slotIndex].MarkDirty();
        updateMesh(slotIndex);
        MarkDirty(true);
        return true;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // Normalizing first lets the tooltip name the item even when it was sitting in slot 1.
        NormalizeLegacySlots();
        if (inventory == null || inventory[0].Empty)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine(inventory[0].Itemstack?.GetName() ?? Lang.Get("Empty"));
    }

    /// <summary>
    /// Builds one matrix per HangingOffsets entry. The steps apply to the mesh in reverse order:
    /// centre it on x and z, scale by 0.7, turn 180°, shift by the offset, rotate to the facing,
    /// then move it to the block centre. Because the offset sits inside the facing rotation, it
    /// follows the mount to every wall. At zero facing rotation the item's centre lands at z 0.5 −
    /// 0.4375 = 0.0625, with its base raised 0.18.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        float facingRotationDeg = WallMountDisplayLogic.GetFacingRotationDeg(Block);
        float[][] matrices = new float[HangingOffsets.Length][];
        for (int i = 0; i < HangingOffsets.Length; i++)
        {
            Vec3f offset = HangingOffsets[i];
            matrices[i] = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(facingRotationDeg)
                .Translate(offset.X, offset.Y, offset.Z)
                .RotateYDeg(180f)
                .Scale(DefaultScale, DefaultScale, DefaultScale)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        return matrices;
    }

    protected override string getMeshCacheKey(ItemSlot slot)
    {
        // Stacks carrying an onWallHookTransform attribute get its signature appended to the key,
        // so differently transformed stacks of one item do not share a mesh.
        string baseKey = base.getMeshCacheKey(slot);

        var stack = slot.Itemstack;
        if (stack == null) return baseKey;

        string attrSig = WallMountDisplayLogic.GetItemAttributeTransformSignature(
            stack,
            AttributeTransformCode);

        if (!string.IsNullOrWhiteSpace(attrSig))
        {
            return baseKey + "-wallmount-" + attrSig;
        }

        return baseKey;
    }

    protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        var stack = slot.Itemstack;
        // Stacks with no collectible, or with no onWallHookTransform attribute, use the base mesh
        // path.
        if (stack?.Collectible == null)
        {
            return base.getOrCreateMesh(slot, index);
        }

        var transform = WallMountDisplayLogic.GetItemAttributeTransform(stack, AttributeTransformCode);
        if (transform == null)
        {
            return base.getOrCreateMesh(slot, index);
        }

        var mesh = getMesh(slot);
        if (mesh != null) return mesh;

        // Shapes are tried in this order: the collectible's displayedShape attribute, then an
        // IContainedMeshSource, then the default mesh.
        var customShape = stack.Collectible.Attributes?["displayedShape"].AsObject<CompositeShape>(null, stack.Collectible.Code.Domain);
        if (customShape != null)
        {
            string meshKey = "displayedShape-" + customShape?.ToString();
            mesh = ObjectCacheUtil.GetOrCreate(capi, meshKey, () =>
                capi.TesselatorManager.CreateMesh(
                    "displayed item shape",
                    customShape,
                    (shape, name) => new ContainedTextureSource(capi, capi.BlockTextureAtlas, shape.Textures, "For displayed item " + stack.Collectible.Code),
                    null));
        }
        else
        {
            var meshSource = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>();
            if (meshSource != null)
            {
                mesh = meshSource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
            }
        }

        // The mesh is cloned so that ApplyDisplayTransform changes only this copy, not the mesh
        // held by ObjectCacheUtil or returned by the mesh source.
        mesh = (mesh ?? getDefaultMesh(stack)).Clone();

        WallMountDisplayLogic.ApplyDisplayTransform(stack, mesh, AttributeTransformCode);

        // The mesh is stored under the extended key, which lets the getMesh check above return it
        // on later calls.
        MeshCache[getMeshCacheKey(slot)] = mesh;
        return mesh;
    }

    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(ref inventory, () => new InventoryGeneric(2, "anvilmount-0", Api), null);
    }

    private void NormalizeLegacySlots()
    {
        if (inventory == null || inventory.Count < 2)
        {
            return;
        }

        // Acts only when slot 0 is empty and slot 1 is filled; when both slots are filled, nothing
        // moves.
        if (!inventory[0].Empty || inventory[1].Empty)
        {
            return;
        }

        inventory[0].Itemstack = inventory[1].TakeOutWhole();
        inventory[0].MarkDirty();
        inventory[1].MarkDirty();
    }
}
