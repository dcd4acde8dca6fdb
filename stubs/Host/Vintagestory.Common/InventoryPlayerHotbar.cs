// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.Common
{
    /// <summary>The player's hotbar: ten slots, a spare slot (10) and the off hand (11, an ItemSlotOffhand). A changed off-hand or active slot puts
    /// its item's "statModifier" attributes ({ stat: value }) on the player's stats, under "offhanditem" or "mainhanditem".</summary>
    public class InventoryPlayerHotbar : InventoryGeneric
    {
        public const int OffHandSlotId = 11;
        readonly List<string> mainhandStats = new List<string>(), offhandStats = new List<string>();

        public IPlayer Player { get; }

        public InventoryPlayerHotbar(IPlayer player, ICoreAPI api) : base(12, GlobalConstants.hotBarInvClassName, player.PlayerUID, api, (i, inv) => i == OffHandSlotId ? new ItemSlotOffhand(inv) : null) { Player = player; }

        public override void OnItemSlotModified(ItemSlot slot)
        {
            base.OnItemSlotModified(slot);
            if (slot == this[OffHandSlotId]) updateSlotStatMods(slot);
            else if (slot == Player.InventoryManager?.ActiveHotbarSlot) updateSlotStatMods(mainhandStats, slot, "mainhanditem");
        }

        /// <summary>The off hand's stat modifiers.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void updateSlotStatMods(ItemSlot slot) => updateSlotStatMods(offhandStats, slot, "offhanditem");

        /// <summary>Takes the stats in list off the hand category, then puts the slot item's modifiers on (and into list).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void updateSlotStatMods(List<string> list, ItemSlot slot, string handcategory)
        {
            var stats = Player.Entity?.Stats;
            if (stats == null) return;
            foreach (var stat in list) stats.Remove(stat, handcategory);
            list.Clear();
            if (slot.Itemstack?.ItemAttributes?["statModifier"].Token is not JObject mods) return;
            foreach (var prop in mods.Properties())
            {
                stats.Set(prop.Name, handcategory, (float)prop.Value, true);
                list.Add(prop.Name);
            }
        }
    }
}
