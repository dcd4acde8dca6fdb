using System;

namespace CombatOverhaul.DamageSystems
{
    /// <summary>The body zones a hit or an armour piece covers (flags).</summary>
    [Flags]
    public enum DamageZone
    {
        None = 0,
        Head = 1,
        Face = 2,
        Neck = 4,
        Torso = 8,
        Arms = 16,
        Hands = 32,
        Legs = 64,
        Feet = 128
    }
}
