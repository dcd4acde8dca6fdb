// Replaces the PlayerInventoryLib plug-in (not served): the character inventory, the host's dress slots and the registered slots.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace PlayerInventoryLib
{
    /// <summary>The host's slot per dress type (at that index), then one slot per enabled registered slot, in priority order.</summary>
    public class CharacterInventory : InventoryBase
    {
        readonly ItemSlot[] slots;

        public CharacterInventory(CharacterSlotsSystem system, string playerUID, ICoreAPI api) : base(GlobalConstants.characterInvClassName, playerUID, api)
        {
            slots = Enum.GetValues<EnumCharacterDressType>().Where(t => t >= 0).Select(t => (ItemSlot)new ItemSlotCharacter(t, this))
                .Concat(system.Slots.Where(s => !s.Value.Disabled).OrderBy(s => s.Value.Priority).Select(s => new PlayerInventorySlot(this, s.Key, s.Value))).ToArray();
        }

        /// <summary>The form the class registry creates as a player's "character" inventory, by inventory id.</summary>
        public CharacterInventory(string inventoryId, ICoreAPI api) : this(api.ModLoader.GetModSystem<CharacterSlotsSystem>(), inventoryId.Substring(inventoryId.IndexOf('-') + 1), api) { }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slots[slotId]; set => throw new NotSupportedException(); }
        public override void FromTreeAttributes(ITreeAttribute tree) => SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);

        public PlayerInventorySlot GetSlot(string slotId) => slots.OfType<PlayerInventorySlot>().FirstOrDefault(s => string.Equals(s.SlotId, slotId, StringComparison.OrdinalIgnoreCase));
    }

    public class PlayerInventorySlot : ItemSlot
    {
        public string SlotId { get; }
        public CharacterSlotConfig Config { get; }

        public PlayerInventorySlot(InventoryBase inventory, string slotId, CharacterSlotConfig config) : base(inventory)
        {
            SlotId = slotId;
            Config = config;
        }

        /// <summary>Whether the stack may go into this slot; other mods patch this to restrict their slots.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FitsSlot(ItemStack stack) => !Config.Disabled;

        public override bool CanHold(ItemSlot sourceSlot) => sourceSlot?.Itemstack == null || FitsSlot(sourceSlot.Itemstack);
    }
}
