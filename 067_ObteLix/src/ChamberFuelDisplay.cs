/*
 * Builds the fuel section of hover text: either "No fuel", or the fuel stack followed by a
 * burn-time estimate split into hours, minutes and seconds.
 */
using System;
using System.Text;

using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace ObteLix
{
    // Appends fuel quantity and estimated burn time to a block's info hover text.
    // Usable by any firepit-derived block entity that needs this information.
    internal class ChamberFuelDisplay
    {
        private readonly ICoreAPI api;

        public ChamberFuelDisplay(ICoreAPI api) => this.api = api;

        public void AppendTo(StringBuilder dsc, ItemSlot fuelSlot, bool burning,
                             float burnMod, float remainingBurnTime)
        {
            int count = fuelSlot.StackSize;

            if (count <= 0 && !burning)
            {
                dsc.AppendLine(Lang.Get("No fuel"));
                return;
            }

            if (count > 0)
                dsc.AppendLine(Lang.Get("Fuel: {0}x {1}", count, fuelSlot.Itemstack.GetName()));

            // With an empty slot while burning there are no combustible props, so only the count
            // line is skipped and no estimate is shown.
            CombustibleProperties cp = fuelSlot.Itemstack?.Collectible?.CombustibleProps;
            if (cp == null) return;

            // Example: BurnDuration 40, modifier 1, 3 items, burning with 12.5 s left: 12.5 + 120
            // = 132.5, rounded up to 133, shown as "2m 13s".
            float perItem = cp.BurnDuration * burnMod;
            int totalSeconds = (int)Math.Ceiling(burning
                ? remainingBurnTime + (count * perItem)
                : count * perItem);

            int hours   = totalSeconds / 3600;
            int minutes = totalSeconds % 3600 / 60;
            int seconds = totalSeconds % 60;

            if (hours > 0)
                dsc.AppendLine(Lang.Get("Estimated burn time: {0}h {1}m {2}s", hours, minutes, seconds));
            else if (minutes > 0)
                dsc.AppendLine(Lang.Get("Estimated burn time: {0}m {1}s", minutes, seconds));
            else
                dsc.AppendLine(Lang.Get("Estimated burn time: {0}s", seconds));
        }
    }
}
