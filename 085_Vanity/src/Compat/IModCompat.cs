/*
 * Contract for an optional mod integration, with a static mod id and a Harmony activation hook.
 */
namespace Vanity.Compat;

using HarmonyLib;

internal interface IModCompat
{
    static abstract string ModId { get; }

    public void Apply(Harmony harmony);
}
