using Vintagestory.API.Common;

namespace LoggingMod;

public partial class NailBindInteraction
{
    /// <summary>
    /// The active hotbar stack must be a valid material in at least the required count, and when a
    /// tool is required the off hand must hold it.
    /// </summary>
    private bool IsEligible(IPlayer byPlayer)
    {
        ItemStack stack = byPlayer?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
        if (stack == null || !_isValidMaterial(stack.Collectible?.Code?.Path)) return false;
        if (stack.StackSize < _requiredCount) return false;
        if (_requiredOffhandTool == null) return true;
        return byPlayer.Entity?.LeftHandItemSlot?.Itemstack?.Collectible?.Tool == _requiredOffhandTool;
    }
}
