/*
 * Activates each known mod integration during construction, but only for mods the loader reports
 * as enabled.
 */
namespace Vanity.Compat;

using global::System;
using HarmonyLib;
using Vanity.Compat.Backpacks;
using Vanity.Compat.OverhaulLibLegacy;
using Vanity.Compat.PlayerModelLib;
using Vintagestory.API.Common;

internal sealed class VanityClientCompat
{
    private readonly IModLoader modLoader;
    private readonly Harmony harmony;

    public VanityClientCompat(IModLoader modLoader, Harmony harmony)
    {
        this.modLoader = modLoader;
        this.harmony = harmony;

        this.Apply<BackpacksCompat>();
        this.Apply<PlayerModelLibCompat>();
        this.Apply<OverhaulLibLegacyCompat>();
    }

    private void Apply<T>() where T : IModCompat
    {
        // ModId is a static abstract member, so it is read by reflection on the type instead of
        // through an instance. If no such public static property exists, the null-forgiving chain
        // throws here.
        var modId = (string)typeof(T).GetProperty(nameof(IModCompat.ModId))!.GetValue(null)!;
        if (this.modLoader.IsModEnabled(modId))
        {
            // The integration type needs a parameterless constructor, and it is instantiated only
            // after the enabled check passes.
            Activator.CreateInstance<T>().Apply(this.harmony);
        }
    }
}
