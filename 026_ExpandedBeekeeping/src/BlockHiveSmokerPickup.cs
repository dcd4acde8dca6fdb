using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace ExpandedBeekeeping;

public partial class BlockHiveSmoker
{
    /// <summary>
    /// Picks the placed smoker up with an empty hand (not sneaking; sneaking is for fuel and
    /// ignition). The stack is the smoker of the same metal in its current state and carries the
    /// state, burn end and rotation, so placing it again restores them and a lit one keeps burning.
    /// </summary>
    private bool TryPickup(IWorldAccessor world, IPlayer byPlayer, BlockPos pos)
    {
        if (byPlayer.Entity?.Controls?.ShiftKey == true) return false;
        if (world.BlockAccessor.GetBlockEntity(pos) is not BlockEntityHiveSmoker be) return false;
        var slot = byPlayer.InventoryManager?.ActiveHotbarSlot;
        if (slot == null || !slot.Empty) return false;

        int state = be.GetState();
        string stateCode = state == 2 ? "lit" : state == 1 ? "filled" : "empty";
        Block block = GetBlockSameMetal(world, GetMetalFromStackOrSelf(null), stateCode) ?? this;
        var stack = new ItemStack(block);
        stack.Attributes.SetInt(AttrState, state);
        stack.Attributes.SetDouble(AttrBurnEndHours, be.GetBurnEndTotalHours());
        stack.Attributes.SetInt(AttrRotY, be.GetRotY());

        // The client only reports the click as handled; the server moves the smoker.
        if (world.Side == EnumAppSide.Server)
        {
            slot.Itemstack = stack;
            slot.MarkDirty();
            world.BlockAccessor.SetBlock(0, pos);
        }
        return true;
    }
}
