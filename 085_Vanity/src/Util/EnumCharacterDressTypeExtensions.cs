/*
 * Maps the game's character dress types one-to-one onto the mod's equipment slots, so that a
 * character inventory slot can be tied to a vanity slot.
 */
using System;
using Vanity.Data;
using Vintagestory.API.Common;

namespace Vanity.Util {

    public static class EnumCharacterDressTypeExtensions {

        /// <summary>
        /// Each listed dress type maps to the slot of the same name. Any other value, including
        /// Unknown, throws ArgumentOutOfRangeException, which is why ResolveEquipmentSlot filters
        /// out Unknown before calling this.
        /// </summary>
        public static EquipmentSlot ToEquipmentSlot (this EnumCharacterDressType dressType) => dressType switch {
            EnumCharacterDressType.Head => EquipmentSlot.Head,
            EnumCharacterDressType.Shoulder => EquipmentSlot.Shoulder,
            EnumCharacterDressType.UpperBody => EquipmentSlot.UpperBody,
            EnumCharacterDressType.UpperBodyOver => EquipmentSlot.UpperBodyOver,
            EnumCharacterDressType.LowerBody => EquipmentSlot.LowerBody,
            EnumCharacterDressType.Foot => EquipmentSlot.Foot,
            EnumCharacterDressType.Neck => EquipmentSlot.Neck,
            EnumCharacterDressType.Emblem => EquipmentSlot.Emblem,
            EnumCharacterDressType.Face => EquipmentSlot.Face,
            EnumCharacterDressType.Arm => EquipmentSlot.Arm,
            EnumCharacterDressType.Hand => EquipmentSlot.Hand,
            EnumCharacterDressType.Waist => EquipmentSlot.Waist,
            EnumCharacterDressType.ArmorHead => EquipmentSlot.ArmorHead,
            EnumCharacterDressType.ArmorBody => EquipmentSlot.ArmorBody,
            EnumCharacterDressType.ArmorLegs => EquipmentSlot.ArmorLegs,
            _ => throw new ArgumentOutOfRangeException(nameof(dressType), dressType, $"Cannot convert EnumCharacterDressType '{dressType}' to EquipmentSlot.")
        };
    }
}
