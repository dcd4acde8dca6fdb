/*
 * Holds and renders the single item hanging from a wall hook. TryPut moves one item from the
 * player's slot into slot 0, and TryTake gives back the whole stack; both then rebuild meshes and
 * call MarkDirty(true). Rendering uses one facing-rotated matrix with a fixed offset. Items
 * carrying an onWallHookTransform attribute get a custom mesh that is cloned, transformed and
 * cached under a key extended by the attribute's signature. When the block is broken on the
 * server, the contents drop at the block's centre.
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

public sealed class BlockEntityWallHook : BlockEntityDisplay
{
    private const float DefaultScale = 0.7f;

    /// <summary>
    /// The offset is applied inside the facing rotation. At zero facing rotation the item's centre
    /// sits at x 0.53125 and z 0.25, with its base at y 0.0625.
    /// </summary>
    private static readonly Vec3f HangingPlanterOffset = new Vec3f(0.03125f, 0.0625f, -0.25f);

    private InventoryGeneric inventory;

    public override InventoryBase Inventory => inventory;

    public override string InventoryClassName => "wallhook";

    public override string AttributeTransformCode => "onWallHookTransform";

    public override int DisplayedItems => 1;

    public BlockEntityWallHook()
    {
        // One slot, using the same id that the factory in EnsureInventory uses.
        inventory = new InventoryGeneric(1, "wallhook-0", null, null);
    }

    public override void Initialize(ICoreAPI api)
    {
        EnsureInventory();
        base.Initialize(api);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The inventory must exist before base.FromTreeAttributes loads the saved slot into it,
        // and the redraw follows the load.
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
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
        // Spawn every stacked item back into the world so no hook quantity is lost.
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    public bool TryPut(ItemSlot sourceSlot)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        // The method refuses when the hook already holds a stack, so a hung item is never
        // replaced.
        if (sourceSlot.Empty || sourceSlot.Itemstack == null || inventory[0].Itemstack != null)
        {
            return false;
        }

        if (!WallMountDisplayLogic.CanAccept(Block, sourceSlot.Itemstack))
        {
            return false;
        }

        // Only one item moves: from a held stack of 3, the hand keeps 2.
        var taken = sourceSlot.TakeOut(1);
        if (taken == null || taken.StackSize <= 0)
        {
            return false;
        }

        inventory[0].Itemstack = taken;
        sourceSlot.MarkDirty();
        inventory[0].MarkDirty();
        // updateMeshes rebuilds every displayed mesh, which here means only slot 0.
        updateMeshes();
        MarkDirty(true);
        return true;
    }

    public bool TryTake(IPlayer byPlayer)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (inventory[0].Empty)
        {
            return false;
        }

        // The whole stack comes off the hook. If the player cannot take it, it is spawned at the
        // block's centre, and the method returns true either way.
        var stack = inventory[0].TakeOutWhole();
        if (stack == null)
        {
            return false;
        }

        if (!byPlayer.InventoryManager.TryGiveItemstack(stack))
        {
            Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }

        inventory[0].MarkDirty();
        updateMeshes();
        MarkDirty(true);
        return true;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        if (inventory == null || inventory[0].Empty)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine(inventory[0].Itemstack?.GetName() ?? Lang.Get("Empty"));
    }

    protected override float[][] genTransformationMatrices()
    {
        // Builds a single matrix, matching DisplayedItems. The steps apply to the mesh in reverse
        // order: centre it on x and z, scale by 0.7, turn 180°, shift by HangingPlanterOffset,
        // rotate to the facing, then move it to the block centre.
        return new float[][]
        {
            new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(WallMountDisplayLogic.GetFacingRotationDeg(Block))
                .Translate(HangingPlanterOffset.X, HangingPlanterOffset.Y, HangingPlanterOffset.Z)
                .RotateYDeg(180f)
                .Scale(DefaultScale, DefaultScale, DefaultScale)
                .Translate(-0.5f, 0f, -0.5f)
                .Values
        };
    }

    protected override string getMeshCacheKey(ItemSlot slot)
    {
        // The key is extended by the onWallHookTransform signature, so stacks with different
        // transforms get separate cached meshes.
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
        // Stacks with no collectible, or with no transform attribute, take the base mesh path.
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

        // Shapes are tried in this order: the displayedShape attribute, then an
        // IContainedMeshSource, then the default mesh. Tessellated shapes are shared through
        // ObjectCacheUtil, keyed by the shape's string form.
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

        // The mesh is cloned so the transform never alters a shared cached or source mesh.
        mesh = (mesh ?? getDefaultMesh(stack)).Clone();

        WallMountDisplayLogic.ApplyDisplayTransform(stack, mesh, AttributeTransformCode);

        MeshCache[getMeshCacheKey(slot)] = mesh;
        return mesh;
    }

    private void EnsureInventory()
    {
        // Gives InventoryLifecycleHelper a factory for an API-bound inventory with the same size
        // and id as the one built in the constructor.
        InventoryLifecycleHelper.Ensure(ref inventory, () => new InventoryGeneric(1, "wallhook-0", Api), null);
    }
}
