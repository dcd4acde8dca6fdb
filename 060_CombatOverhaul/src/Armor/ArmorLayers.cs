using System;

namespace CombatOverhaul.Armor
{
    /// <summary>The layers armour is worn in (flags).</summary>
    [Flags]
    public enum ArmorLayers
    {
        None = 0,
        Skin = 1,
        Middle = 2,
        Outer = 4
    }
}
