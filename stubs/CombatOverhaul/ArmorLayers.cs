// Replaces the outside combat plug-in Combat Overhaul: the layers armour is worn in (flags).
using System;

namespace CombatOverhaul.DamageSystems
{
    [Flags]
    public enum ArmorLayers
    {
        None = 0,
        Skin = 1,
        Middle = 2,
        Outer = 4
    }
}
