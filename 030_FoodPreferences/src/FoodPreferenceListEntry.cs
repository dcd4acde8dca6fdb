/*
 * Immutable record pairing a food code with its preference tier, item stack and display name.
 */
using System.Diagnostics.CodeAnalysis;
using Vintagestory.API.Common;

namespace FoodPreferences;

[SuppressMessage("Design", "CA1515:Consider making public types internal", Justification = "Code analysis note: In the context of Vintagestory mods, 'public' access is required for API interactions, Harmony patches, and configuration serialization.")]
public sealed record FoodPreferenceListEntry(string Code, FoodPreferenceTier Tier, ItemStack Stack, string Name);
