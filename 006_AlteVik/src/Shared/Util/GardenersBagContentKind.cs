/*
 * Four content kinds, with None as the default zero value.
 */
namespace AlteVik.Shared.Util;

public enum GardenersBagContentKind
{
    None,
    Grain,
    Flour,
    Fertilizer
}
