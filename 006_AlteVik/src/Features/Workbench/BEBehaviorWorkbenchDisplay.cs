/*
 * Display behaviour for a workbench block entity. It ties the container to the block's position
 * and dirty marking, drops all stored items when the block breaks on the server, and during
 * tesselation adds each filled slot's cached mesh with that slot's matrix.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.Workbench;

public sealed class BEBehaviorWorkbenchDisplay : BEBehaviorDisplay
{
    public BEBehaviorWorkbenchDisplay(BlockEntity blockentity) : base(blockentity) { }

    public override string ClassCode => "workbenchdisplay";

    public override void Initialize(ICoreAPI api, JsonObject properties)
    {
        base.Initialize(api, properties);
        // Passing true to MarkDirty also asks clients to redraw, so changes to the contents become
        // visible.
        container.Init(api, () => Pos, () => { Blockentity.MarkDirty(true); });
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Items are dropped only on the server, so the client spawns no copies.
        if (Api?.Side != EnumAppSide.Server) return;
        ((InventoryBase)inventory).DropAll(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        if (!meshesGenerated) generateMeshes();
        if (TfMatrices == null) return false;

        foreach (var (key, slot) in inventory.SlotsByslotId)
        {
            if (slot.Empty || slot.Itemstack?.Collectible?.Code == null) continue;
            // Slots that have no matrix in TfMatrices are skipped instead of being drawn
            // untransformed.
            if (!TfMatrices.TryGetValue(key, out var matrix) || matrix == null) continue;

            mesher.AddMeshData(getCachedMesh(slot), matrix);
        }

        // Returning false lets the block's own mesh still be drawn alongside the items.
        return false;
    }
}
