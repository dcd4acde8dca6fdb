using System;
using System.Linq;
using Vintagestory.API.Common;

namespace CombatOverhaul.Armor;

/// <summary>A slot for one kind of gear (e.g. "backgear"); a stack is that gear when its collectible's "gearType" attribute names it.</summary>
public class GearSlot : ItemSlot
{
    public string GearType { get; }

    public GearSlot(InventoryBase inventory, string gearType) : base(inventory)
    {
        GearType = gearType;
    }

    public override bool CanHold(ItemSlot sourceSlot) => IsGearType(sourceSlot?.Itemstack, GearType) && base.CanHold(sourceSlot);

    /// <summary>"gearType" may be one name or a list of names; case is ignored.</summary>
    public static bool IsGearType(ItemStack? stack, string gearType)
    {
        var attribute = stack?.Collectible?.Attributes?["gearType"];
        if (attribute == null || !attribute.Exists) return false;
        string[] types = attribute.AsArray<string>() ?? [attribute.AsString()];
        return types.Any(type => string.Equals(type, gearType, StringComparison.OrdinalIgnoreCase));
    }
}
