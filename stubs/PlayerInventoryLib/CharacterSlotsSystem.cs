// Replaces the PlayerInventoryLib plug-in (not served): registry of the extra character slots and their groups.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.Common;

namespace PlayerInventoryLib
{
    /// <summary>Takes slot and group registrations until assets are finalized; then it is Ready, the slot list is fixed
    /// and players' "character" inventory is the CharacterInventory built from it.</summary>
    public class CharacterSlotsSystem : ModSystem
    {
        public readonly Dictionary<string, CharacterSlotConfig> Slots = new Dictionary<string, CharacterSlotConfig>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, CharacterSlotGroupGuiConfig> Groups = new Dictionary<string, CharacterSlotGroupGuiConfig>();
        public bool Ready { get; private set; }

        public override void AssetsFinalize(ICoreAPI api)
        {
            Ready = true;
            // A mod that registered its own character inventory class (060's armour inventory) keeps it.
            if (api.ClassRegistry is ClassRegistry registry && !registry.InventoryClassToTypeMapping.ContainsKey(GlobalConstants.characterInvClassName))
                registry.RegisterInventoryClass(GlobalConstants.characterInvClassName, typeof(CharacterInventory));
        }

        public void RegisterPlayerInventorySlot(string slotId, CharacterSlotConfig config)
        {
            if (Ready) throw new InvalidOperationException("Slots must be registered before the slots system is ready");
            if (Slots.ContainsKey(slotId)) throw new DuplicatedSlotIdException(slotId);
            Slots[slotId] = config;
        }

        public void RegisterSlotGroup(string groupId, CharacterSlotGroupGuiConfig config) => Groups[groupId] = config;
    }

    public class DuplicatedSlotIdException : Exception
    {
        public DuplicatedSlotIdException(string slotId) : base("Slot id already registered: " + slotId) { }
    }

    public class CharacterSlotConfig
    {
        public float Priority { get; set; }
        public bool Disabled { get; set; }
        public bool HiddenWhenDisabled { get; set; }
        public string Group { get; set; }
        public string Icon { get; set; }
    }

    public class CharacterSlotGroupGuiConfig
    {
        public string Text { get; set; }
        public bool HideWhenNoSlotsShown { get; set; }
        public float Priority { get; set; }
    }
}
