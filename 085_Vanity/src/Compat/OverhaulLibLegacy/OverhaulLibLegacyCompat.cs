/*
 * Maps Combat Overhaul armor slots onto the vanity equipment slots so that their visibility can be
 * toggled. Apply registers a slot resolver with the client system. For any other kind of slot, or
 * an armor slot with no damage zone, the resolver returns null. Otherwise it converts the zone
 * through the extension method, which folds eight zones into three armor slots.
 */
namespace Vanity.Compat.OverhaulLibLegacy;

using global::System;
using CombatOverhaul.DamageSystems;
using HarmonyLib;
using Vanity.Data;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

internal sealed class OverhaulLibLegacyCompat : IModCompat
{
    public static string ModId => "overhaulliblegacycompat";

    public void Apply(Harmony harmony)
    {
        VanitySystem.Client.AddEquipmentSlotResolver(this.ResolveEquipmentSlot);
    }

    private EquipmentSlot? ResolveEquipmentSlot(ItemSlot slot)
    {
        // Checking for None first keeps an unzoned armor slot away from the throwing default arm
        // of ToEquipmentSlot.
        if (slot is not CombatOverhaul.Armor.ArmorSlot armorSlot || armorSlot.DamageZone == DamageZone.None) return null;
        return armorSlot.DamageZone.ToEquipmentSlot();
    }
}

public static class DamageZoneExtensions
{
    /// <summary>
    /// Head, face and neck give ArmorHead; torso, arms and hands give ArmorBody; legs and feet give
    /// ArmorLegs. Any other value throws, None included.
    /// </summary>
    public static EquipmentSlot ToEquipmentSlot(this DamageZone damageZone) => damageZone switch
    {
        DamageZone.Head => EquipmentSlot.ArmorHead,
        DamageZone.Face => EquipmentSlot.ArmorHead,
        DamageZone.Neck => EquipmentSlot.ArmorHead,
        DamageZone.Torso => EquipmentSlot.ArmorBody,
        DamageZone.Arms => EquipmentSlot.ArmorBody,
        DamageZone.Hands => EquipmentSlot.ArmorBody,
        DamageZone.Legs => EquipmentSlot.ArmorLegs,
        DamageZone.Feet => EquipmentSlot.ArmorLegs,
        _ => throw new ArgumentOutOfRangeException(nameof(damageZone), damageZone, $"Cannot convert {nameof(DamageZone)} '{damageZone}' to {nameof(EquipmentSlot)}.")
    };
}
