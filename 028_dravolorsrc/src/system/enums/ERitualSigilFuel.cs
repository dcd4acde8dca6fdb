/*
 * Lists the ritual sigil fuel kinds. incomplete is 0 and the default, then torchbasic is 1. The
 * three manatorch entries take 2 to 4 and the three manalantern entries take 5 to 7, each in the
 * order light, neutral, dark.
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
        darkmanalantern,
    } // Close enum ERitualSigilFuel
} // Close namespace dravolor.src.system.enums
