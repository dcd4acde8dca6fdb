/*
 * Per-tick callback given an item slot, the player and a main-hand flag.
 */
using Vintagestory.API.Common;

namespace InputsLib;

public interface IOnGameTick
{
    public void OnGameTick(ItemSlot slot, EntityPlayer player, bool mainHand);
}
