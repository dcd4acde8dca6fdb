/*
 * Supplies a shared, static JSON file name for the partial class RMModConfigSpells.
 */
using System;


namespace dravolor.src;

public partial class RMModConfigSpells
{
    /// <summary>
    /// Public and not readonly, so any code can reassign this name at runtime.
    /// </summary>
    public static String filename = "DravoLorSpellConfig.json";
}
