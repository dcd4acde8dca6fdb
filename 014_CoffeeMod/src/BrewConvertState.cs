/*
 * Names three brewing stages, declared in order Inactive, Brewing, Brewed.
 */
namespace CoffeeMod
{
    internal enum BrewConvertState
    {
        Inactive,
        Brewing,
        Brewed
    }
}
