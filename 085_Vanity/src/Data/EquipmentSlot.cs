/*
 * Equipment positions the vanity command accepts by name, without regard to case.
 */
namespace Vanity.Data;

public enum EquipmentSlot
{
    ArmorHead,
    ArmorBody,
    ArmorLegs,
    Head,
    Shoulder,
    UpperBody,
    UpperBodyOver,
    LowerBody,
    Foot,
    Neck,
    Emblem,
    Face,
    Arm,
    Hand,
    Waist,
    Back,
}
