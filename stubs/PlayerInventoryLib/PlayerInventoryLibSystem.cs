// Replaces the PlayerInventoryLib plug-in (not served): keeps the registered slot icons.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace PlayerInventoryLib
{
    public class PlayerInventoryLibSystem : ModSystem
    {
        public readonly List<AssetLocation> SlotIcons = new List<AssetLocation>();

        public void RegisterSlotIcon(AssetLocation icon)
        {
            if (!SlotIcons.Contains(icon)) SlotIcons.Add(icon);
        }
    }
}
