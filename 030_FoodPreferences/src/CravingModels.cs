/*
 * Immutable value records for cravings: a candidate food, an active craving with creation and
 * expiry times plus its item stack, and a timed reward.
 */
using System;
using Vintagestory.API.Common;

namespace FoodPreferences;

/// <summary>
/// Internal, unlike the other two records.
/// </summary>
internal readonly record struct FoodCravingCandidate(
    string Code,
    FoodCravingGroup Group,
    FoodPreferenceTier Tier,
    string Name);

public readonly record struct FoodCravingEntry(
    string Code,
    string Name,
    FoodCravingGroup FoodGroup,
    FoodPreferenceTier Tier,
    double CreatedTotalHours,
    double ExpiresTotalHours,
    ItemStack Stack);

public readonly record struct FoodCravingRewardInfo(
    FoodCravingRewardType Type,
    double StartedTotalHours,
    double ExpiresTotalHours,
    double DurationHours,
    bool AppliedOnce,
    bool EffectsApplied);
