/*
 * Holds a chef's counter display, lets the counter's position change how fast its stored items
 * transition, and draws each stored item in place. Initialize first runs the base setup, then ties
 * the container to the block position and to a callback that marks the block entity dirty with a
 * redraw. Last, it routes the inventory's transition speed query to ChefsCounterPerishUtil.
 * OnTesselation builds the slot meshes once. It then adds each filled slot's cached mesh with that
 * slot's transform.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter;

public sealed class BEBehaviorChefsCounterDisplay : BEBehaviorDisplay
{
    public BEBehaviorChefsCounterDisplay(BlockEntity blockentity)
        : base(blockentity)
    {
    }

    public override string ClassCode => "chefscounterdisplay";

    public override void Initialize(ICoreAPI api, JsonObject properties)
    {
        base.Initialize(api, properties);
        // The dirty callback passes true, so every container change also redraws the block.
        container.Init(api, () => Pos, () => Blockentity.MarkDirty(true));
        AlteVik.Shared.Util.InventoryLifecycleHelper.AttachTransitionSpeed(
            inventory,
            Inventory_OnAcquireTransitionSpeed);
    }

    /// <summary>
    /// Passes the base multiplier through with this block's position, so the same stack can
    /// transition at different rates on different counters.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
    {
        return ChefsCounterPerishUtil.GetTransitionSpeedMultiplier(
            Api,
            Pos,
            transType,
            stack,
            baseMul);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        if (!meshesGenerated)
        {
            generateMeshes();
        }

        // Until matrices exist no slot has a placement, so nothing is added.
        if (TfMatrices == null)
        {
            return false;
        }

        foreach ((string slotId, ItemSlot slot) in inventory.SlotsByslotId)
        {
            // Matrices are keyed by slot id; a slot with no matrix, no stack, or a stack whose
            // collectible has no code is skipped rather than drawn at the origin.
            if (slot.Empty || slot.Itemstack?.Collectible?.Code == null || !TfMatrices.TryGetValue(slotId, out float[]? matrix) || matrix == null)
            {
                continue;
            }

            mesher.AddMeshData(getCachedMesh(slot), matrix);
        }

        // Returns false in every path, so the block's own mesh is still drawn beneath the items.
        return false;
    }
}
