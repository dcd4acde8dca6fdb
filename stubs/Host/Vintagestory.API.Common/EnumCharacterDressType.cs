// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Where a wearable goes; the value is its slot index in the character inventory.</summary>
    public enum EnumCharacterDressType
    {
        Unknown = -1, Foot, Hand, Shoulder, UpperBody, LowerBody, UpperBodyOver, Neck, Head, Face, Emblem, Arm, Waist, ArmorHead, ArmorBody, ArmorLegs
    }
}
