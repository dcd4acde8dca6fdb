/*
 * Names ritual sigil fuels; incomplete is 0, followed by a basic torch and then mana torches and
 * lanterns.
 */
namespace dravolor.src.system.enums
{
    public enum ERitualSigilFuel
    {
        incomplete,
        torchbasic,
        lightmanatorch,
        neutralmanatorch,
        darkmanatorch,
        lightmanalantern,
        neutralmanalantern,
        darkmanalantern
    }
}
