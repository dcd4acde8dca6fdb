using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace ExpandedBeekeeping;

public partial class BlockHiveFrame
{
    /// <summary>
    /// A sneaking click with a knife on a filled frame starts the hold-to-harvest: the frame's
    /// position is kept on the player (hfPosX/Y/Z) so the steps only go on while it stays targeted.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel == null || !ShouldHarvest(world, byPlayer, blockSel.Position)) return base.OnBlockInteractStart(world, byPlayer, blockSel);

        var attrs = byPlayer.Entity.Attributes;
        attrs.SetInt("hfPosX", blockSel.Position.X);
        attrs.SetInt("hfPosY", blockSel.Position.Y);
        attrs.SetInt("hfPosZ", blockSel.Position.Z);
        attrs.RemoveAttribute(AttrClientHarvestSwapped);
        return true;
    }

    /// <summary>
    /// Server side of a finished harvest: the frame turns empty (keeping its angle) and the player
    /// gets the yield of its state: honeycomb for honey, beeswax for wax and brood, in the
    /// configured amounts. What does not fit in the inventory drops at the frame.
    /// </summary>
    private void DoHarvest(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
    {
        var block = world.BlockAccessor.GetBlock(pos);
        string state = block?.Variant?["state"];
        (string code, int amount) harvest = state switch
        {
            "honey" => ("honeycomb", Cfg.HoneyHarvestAmount),
            "wax" => ("beeswax", Cfg.WaxHarvestAmount),
            "brood" => ("beeswax", Cfg.BroodHarvestAmount),
            _ => (null, 0)
        };
        if (harvest.code == null) return;

        var empty = world.GetBlock(block.CodeWithVariant("state", "empty"));
        if (empty == null) return;

        float keptAngle = world.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveFrame beOld ? beOld.MeshAngle : 0f;
        world.BlockAccessor.SetBlock(empty.BlockId, pos);
        if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityHiveFrame beNew)
        {
            beNew.MeshAngle = keptAngle;
            beNew.MarkDirty(true);
        }
        world.BlockAccessor.MarkBlockDirty(pos);

        CollectibleObject item = world.GetItem(new AssetLocation("game", harvest.code));
        if (item == null || harvest.amount <= 0) return;
        var stack = new ItemStack(item, harvest.amount);
        if (!byPlayer.InventoryManager.TryGiveItemstack(stack, true))
            world.SpawnItemEntity(stack, pos.ToVec3d().Add(0.5, 0.5, 0.5));
    }
}
