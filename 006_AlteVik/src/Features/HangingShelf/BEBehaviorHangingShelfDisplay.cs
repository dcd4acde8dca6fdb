/*
 * Adds a block-entity behaviour that stores items in a display inventory, draws each stored item
 * at a per-slot transform and drops the items when the block breaks. Initialize connects the
 * inventory's container to this block's position and to a callback that marks the entity dirty
 * with a client redraw. OnTesselation builds meshes lazily, then adds one cached item mesh per
 * filled slot that has a transform matrix.
 */
using AlteVik.Features.HangingShelf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.HangingShelf;

/// <summary>
/// Shared display rendering and inventory storage for hanging shelves.
/// </summary>
public sealed class BEBehaviorHangingShelfDisplay : BEBehaviorDisplay
{
    public BEBehaviorHangingShelfDisplay(BlockEntity blockentity)
        : base(blockentity)
    {
    }

    public override string ClassCode => "hangingshelfdisplay";

    public override void Initialize(ICoreAPI api, JsonObject properties)
    {
        base.Initialize(api, properties);

        // Runs after base initialization and passes the container a position provider plus a
        // callback that marks the block entity dirty and asks clients to redraw.
        container.Init(api, () => Pos, MarkDirtyAndRedraw);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Clients return early, so items are dropped only by the server, centred on the block.
        if (Api?.Side != EnumAppSide.Server)
        {
            return;
        }

        inventory.DropAll(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
    }

    public override bool OnTesselation(
        ITerrainMeshPool mesher,
        ITesselatorAPI tessThreadTesselator)
    {
        if (!meshesGenerated)
        {
            generateMeshes();
        }

        // With no transforms nothing is added. Returning false, here and below, leaves the default
        // block tesselation in place.
        if (TfMatrices == null)
        {
            return false;
        }

        foreach ((string slotId, ItemSlot itemSlot) in inventory.SlotsByslotId)
        {
            // Empty slots, stacks without a collectible code and slots with no matrix are skipped,
            // so a partly configured layout still renders the rest.
            if (itemSlot.Empty ||
                itemSlot.Itemstack?.Collectible?.Code == null ||
                !TfMatrices.TryGetValue(slotId, out float[] matrix) ||
                matrix == null)
            {
                continue;
            }

            mesher.AddMeshData(getCachedMesh(itemSlot), matrix, 1);
        }

        return false;
    }

    private BlockPos PositionProvider()
    {
        return Pos;
    }

    private void MarkDirtyAndRedraw()
    {
        Blockentity.MarkDirty(redrawOnClient: true);
    }
}
