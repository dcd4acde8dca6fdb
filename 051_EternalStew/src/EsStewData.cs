/*
 * Holds the state of one stew: its servings, its satiety and health mass, its broth litres, its
 * heating and timing values and its served ingredient stacks. This state is persisted as a subtree
 * under "esStew" in an item stack's attributes. FromItem and ReadFromTree load it, taking each
 * field from the tree when its key exists and otherwise keeping the current value, then repair the
 * derived flags. SaveToItem and WriteToTree write it back. ApplyServedBowl removes mass, broth and
 * servings for eaten food, and ApplyPerishedServings and ApplyCoolingPerish reuse it to discard
 * whole servings as spoiled.
 */
using System;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;

namespace EternalStew;

/// <summary>Mass-and-liquid model data stored on bowl/meal ItemStacks under the esStew subtree.</summary>
public class EsStewData
{
    public const string AttributeKey = "esStew";
    private const string ServingContentsKey = "servingContents";
    private const string PortionKey = "es_portion";
    private const string InternalKey = "es_internal";
    private const string SatietyKey = "es_satiety";
    private const string HealthKey = "es_health";

    public string StewCode { get; set; } = "eternalstew.basic";
    public int ServingsRemaining { get; set; }
    /// <summary>
    /// Satiety for all remaining servings together; PerServingSatiety divides it by the count, e.g.
    /// 12 over 4 servings gives 3 per serving.
    /// </summary>
    public float TotalSatietyMass { get; set; }
    public float TotalHealthMass { get; set; }
    public float BaseLiquidLitres { get; set; }
    /// <summary>
    /// Fraction of a serving consumed but not yet taken off ServingsRemaining; ApplyServedBowl
    /// turns each whole unit into one fewer serving.
    /// </summary>
    public float PartialServingAccum { get; set; }
    public float PartialSatietyMass { get; set; }
    public float PartialHealthMass { get; set; }

    public float SimmerTimeSeconds { get; set; }
    public float RequiredSimmerTimeSeconds { get; set; } = 10f;
    public float WarmAgeHours { get; set; }
    public float CoolingHours { get; set; }
    public float BurnTimeSeconds { get; set; }
    public float CurrentTempF { get; set; }
    public float TargetTempF { get; set; }
    public bool IsHot { get; set; }
    public bool IsLit { get; set; }
    public bool HasBaseLiquid { get; set; }
    public bool IsRotten { get; set; }
    public EsStewState State { get; set; } = EsStewState.Empty;
    public bool HasCookedOnce { get; set; }
    public ItemStack[] ServingContents { get; set; } = Array.Empty<ItemStack>();

    /// <summary>
    /// Cooling hours not yet converted into spoiled servings by ApplyCoolingPerish.
    /// </summary>
    public float CoolingPerishHoursAccum { get; set; }

    public bool HasServings => ServingsRemaining > 0;
    /// <summary>
    /// With no servings left, this returns 0 rather than dividing by zero.
    /// </summary>
    public float PerServingSatiety => HasServings ? TotalSatietyMass / ServingsRemaining : 0f;
    public float PerServingHealth => HasServings ? TotalHealthMass / ServingsRemaining : 0f;
    public bool IsCooking => State == EsStewState.Simmering;
    public bool IsKeptWarm => State == EsStewState.KeptWarm;
    public bool IsCooling => State == EsStewState.Cooling;

    /// <summary>
    /// In every liquid check here, broth at or below this amount counts as none.
    /// </summary>
    public const float LiquidEpsilon = 0.0001f;

    /// <summary>
    /// Serving stacks go through EsStewServingMath.CloneStacks instead of the array being assigned
    /// to the copy.
    /// </summary>
    public EsStewData Clone()
    {
        return new EsStewData
        {
            StewCode = StewCode,
            ServingsRemaining = ServingsRemaining,
            TotalSatietyMass = TotalSatietyMass,
            TotalHealthMass = TotalHealthMass,
            BaseLiquidLitres = BaseLiquidLitres,
            PartialServingAccum = PartialServingAccum,
            PartialSatietyMass = PartialSatietyMass,
            PartialHealthMass = PartialHealthMass,
            SimmerTimeSeconds = SimmerTimeSeconds,
            RequiredSimmerTimeSeconds = RequiredSimmerTimeSeconds,
            WarmAgeHours = WarmAgeHours,
            CoolingHours = CoolingHours,
            BurnTimeSeconds = BurnTimeSeconds,
            CurrentTempF = CurrentTempF,
            TargetTempF = TargetTempF,
            IsHot = IsHot,
            IsLit = IsLit,
            HasBaseLiquid = HasBaseLiquid,
            IsRotten = IsRotten,
            State = State,
            HasCookedOnce = HasCookedOnce,
            ServingContents = EsStewServingMath.CloneStacks(ServingContents),
            CoolingPerishHoursAccum = CoolingPerishHoursAccum
        };
    }

    /// <summary>
    /// Restores the same defaults a newly constructed instance has.
    /// </summary>
    public void Reset()
    {
        StewCode = "eternalstew.basic";
        ServingsRemaining = 0;
        TotalSatietyMass = 0f;
        TotalHealthMass = 0f;
        BaseLiquidLitres = 0f;
        PartialServingAccum = 0f;
        PartialSatietyMass = 0f;
        PartialHealthMass = 0f;
        SimmerTimeSeconds = 0f;
        RequiredSimmerTimeSeconds = 10f;
        WarmAgeHours = 0f;
        CoolingHours = 0f;
        BurnTimeSeconds = 0f;
        CurrentTempF = 0f;
        TargetTempF = 0f;
        IsHot = false;
        IsLit = false;
        HasBaseLiquid = false;
        IsRotten = false;
        State = EsStewState.Empty;
        HasCookedOnce = false;
        ServingContents = Array.Empty<ItemStack>();
        CoolingPerishHoursAccum = 0f;
    }

    /// <summary>
    /// A null stack yields default data; otherwise a missing "esStew" subtree is created and
    /// attached to the stack, so reading can add an empty subtree.
    /// </summary>
    public static EsStewData FromItem(ItemStack stack, ICoreAPI api)
    {
        var data = new EsStewData();
        if (stack == null) return data;

        var tree = stack.Attributes.GetTreeAttribute(AttributeKey) as TreeAttribute
                   ?? new TreeAttribute();
        if (stack.Attributes.GetTreeAttribute(AttributeKey) == null)
            stack.Attributes[AttributeKey] = tree;

        // When api is null, a null world is passed on to the stack deserialization.
        data.ReadFromTree(tree, api?.World);
        return data;
    }

    public void SaveToItem(ItemStack stack)
    {
        if (stack == null) return;
        // The existing subtree is reused, so keys that WriteToTree does not set stay on the stack.
        var tree = stack.Attributes.GetTreeAttribute(AttributeKey) as TreeAttribute
                   ?? new TreeAttribute();
        WriteToTree(tree);
        stack.Attributes[AttributeKey] = tree;
    }

    public void ReadFromTree(ITreeAttribute tree, IWorldAccessor world)
    {
        // A null tree resets the data to defaults instead of keeping the current values.
        if (tree == null)
        {
            Reset();
            return;
        }

        StewCode = tree.GetString("stewCode", StewCode);
        // Some values try a key ending in "2" first and fall back to the unsuffixed key, e.g.
        // "servingsRemaining2", then "servingsRemaining"; WriteToTree writes only the suffixed
        // forms.
        ServingsRemaining = tree.GetInt("servingsRemaining2", tree.GetInt("servingsRemaining", ServingsRemaining));
        TotalSatietyMass = tree.GetFloat("totalSatietyMass", TotalSatietyMass);
        TotalHealthMass = tree.GetFloat("totalHealthMass", TotalHealthMass);
        PartialServingAccum = tree.GetFloat("partialServingAccum2", PartialServingAccum);
        PartialSatietyMass = tree.GetFloat("partialSatietyMass2", PartialSatietyMass);
        PartialHealthMass = tree.GetFloat("partialHealthMass2", PartialHealthMass);
        BaseLiquidLitres = tree.GetFloat("baseLiquidLitres2", BaseLiquidLitres);
        SimmerTimeSeconds = tree.GetFloat("simmerTime", SimmerTimeSeconds);
        RequiredSimmerTimeSeconds = tree.GetFloat("requiredSimmerTime", RequiredSimmerTimeSeconds);
        WarmAgeHours = tree.GetFloat("warmAgeHours2", WarmAgeHours);
        CoolingHours = tree.GetFloat("coolingHours2", CoolingHours);
        BurnTimeSeconds = tree.GetFloat("burnTimeRemaining2", tree.GetFloat("burnTimeRemaining", BurnTimeSeconds));
        CurrentTempF = tree.GetFloat("currentTemp2", CurrentTempF);
        TargetTempF = tree.GetFloat("targetTemp2", TargetTempF);
        IsHot = tree.GetBool("isHot2", tree.GetBool("isHot", IsHot));
        IsLit = tree.GetBool("isLit2", IsLit);
        HasBaseLiquid = tree.GetBool("hasBaseLiquid2", HasBaseLiquid);
        IsRotten = tree.GetBool("isRotten2", IsRotten);
        // The stored integer is clamped to 0..5 before the cast, so an out-of-range value becomes
        // the nearest end of that range.
        State = (EsStewState)GameMath.Clamp(tree.GetInt("state2", (int)State), 0, 5);

        ServingContents = EsStewServingMath.DeserializeServingStacks(
            tree.GetTreeAttribute(ServingContentsKey), world);
        HasCookedOnce = tree.GetBool("hasCookedOnce", HasCookedOnce);
        CoolingPerishHoursAccum = tree.GetFloat("coolingPerishAccum", CoolingPerishHoursAccum);

        // Broth above LiquidEpsilon forces HasBaseLiquid true, and zero servings drops any
        // leftover totals, so loaded data stays consistent.
        if (!HasBaseLiquid && BaseLiquidLitres > LiquidEpsilon)
            HasBaseLiquid = true;
        if (!HasServings)
        {
            TotalSatietyMass = 0f;
            TotalHealthMass = 0f;
        }
        // After a read, ServingContents is never null.
        if (ServingContents == null)
            ServingContents = Array.Empty<ItemStack>();
    }

    public void WriteToTree(ITreeAttribute tree)
    {
        if (tree == null) return;
        tree.SetString("stewCode", StewCode ?? string.Empty);
        tree.SetInt("servingsRemaining2", ServingsRemaining);
        tree.SetFloat("totalSatietyMass", TotalSatietyMass);
        tree.SetFloat("totalHealthMass", TotalHealthMass);
        tree.SetFloat("partialServingAccum2", PartialServingAccum);
        tree.SetFloat("partialSatietyMass2", PartialSatietyMass);
        tree.SetFloat("partialHealthMass2", PartialHealthMass);
        tree.SetFloat("baseLiquidLitres2", BaseLiquidLitres);
        tree.SetFloat("simmerTime", SimmerTimeSeconds);
        tree.SetFloat("requiredSimmerTime", RequiredSimmerTimeSeconds);
        tree.SetFloat("warmAgeHours2", WarmAgeHours);
        tree.SetFloat("coolingHours2", CoolingHours);
        tree.SetFloat("burnTimeRemaining2", BurnTimeSeconds);
        tree.SetFloat("currentTemp2", CurrentTempF);
        tree.SetFloat("targetTemp2", TargetTempF);
        tree.SetBool("isHot2", IsHot);
        tree.SetBool("isLit2", IsLit);
        // The flag is written as true whenever broth exceeds LiquidEpsilon, even if HasBaseLiquid
        // is false.
        tree.SetBool("hasBaseLiquid2", HasBaseLiquid || BaseLiquidLitres > LiquidEpsilon);
        tree.SetBool("isRotten2", IsRotten);
        tree.SetInt("state2", (int)State);
        tree.SetBool("hasCookedOnce", HasCookedOnce);
        tree.SetFloat("coolingPerishAccum", CoolingPerishHoursAccum);

        // Serving stacks go into a fresh subtree that replaces the old one, so stacks removed
        // since the last save do not linger.
        var content = new TreeAttribute();
        EsStewServingMath.WriteServingStacks(content, ServingContents);
        tree[ServingContentsKey] = content;
    }

    /// <summary>
    /// Applies one bowl's worth of mass removal and solid-consumption servings removal.
    /// </summary>
    public void ApplyServedBowl(
        float satietyRemoved,
        float healthRemoved,
        float servingsConsumed,
        float brothCostPerServingLitres = EsStewBalance.BrothCostPerServingLitres)
    {
        // Negative inputs count as zero, and neither total can drop below zero.
        var sv = Math.Max(0f, servingsConsumed);
        TotalSatietyMass = Math.Max(0f, TotalSatietyMass - Math.Max(0f, satietyRemoved));
        TotalHealthMass = Math.Max(0f, TotalHealthMass - Math.Max(0f, healthRemoved));

        // Broth cost scales with servings, e.g. 2 servings at 0.15625 litres cost 0.3125 litres.
        var brothCost = Math.Max(0f, brothCostPerServingLitres) * sv;
        var brothAfter = BaseLiquidLitres - brothCost;
        // Broth is floored at BrothFloorLitres, or at its current level when already below it, e.g.
        // 0.6 litres minus 0.15625 for one serving gives 0.5, not 0.44375.
        BaseLiquidLitres = Math.Max(Math.Min(BaseLiquidLitres, EsStewBalance.BrothFloorLitres), Math.Max(0f, brothAfter));

        // Fractional servings accumulate: eating 0.5 twice leaves the count unchanged after the
        // first call; the second call reaches 1.0, removes one serving and resets the accumulator
        // to 0.
        PartialServingAccum += sv;
        while (PartialServingAccum >= 1f && ServingsRemaining > 0)
        {
            ServingsRemaining--;
            PartialServingAccum -= 1f;
        }

        // When the last serving goes, the contents are cleared and the state falls to KeptWarm if
        // broth remains, otherwise to Empty.
        if (ServingsRemaining <= 0)
        {
            ServingsRemaining = 0;
            PartialServingAccum = 0f;
            ServingContents = Array.Empty<ItemStack>();
            State = BaseLiquidLitres > EsStewData.LiquidEpsilon
                ? EsStewState.KeptWarm
                : EsStewState.Empty;
            HasBaseLiquid = BaseLiquidLitres > EsStewData.LiquidEpsilon;

            // State was just set to Empty exactly when broth is at or below LiquidEpsilon, so this
            // resets the timers only for a pot that is not hot and has no broth.
            if (!IsHot && (BaseLiquidLitres <= EsStewData.LiquidEpsilon || State == EsStewState.Empty))
            {
                WarmAgeHours = 0f;
                CoolingHours = 0f;
            }
        }
        else
        {
            // While servings remain, HasBaseLiquid stays true whatever the broth level.
            HasBaseLiquid = BaseLiquidLitres > EsStewData.LiquidEpsilon || ServingsRemaining > 0;
        }
    }

    /// <summary>
    /// Removes whole servings as spoiled, together with their share of satiety and health mass.
    /// </summary>
    public bool ApplyPerishedServings(int servings)
    {
        if (servings <= 0 || ServingsRemaining <= 0) return false;
        bool changed = false;
        for (var i = 0; i < servings && ServingsRemaining > 0; i++)
        {
            // Each removed serving takes an equal share of the current totals, e.g. 12 satiety
            // over 3 servings removes 4, then 8 over 2 removes 4, then the last 4, so removing
            // every serving empties the totals.
            var sat = ServingsRemaining > 0 ? TotalSatietyMass / ServingsRemaining : 0f;
            var hp = ServingsRemaining > 0 ? TotalHealthMass / ServingsRemaining : 0f;
            // A broth cost of zero leaves BaseLiquidLitres unchanged, because the floor expression
            // then reduces to the current level.
            ApplyServedBowl(sat, hp, 1f, 0);
            changed = true;
        }
        return changed;
    }

    public bool ApplyCoolingPerish(float hours, float hoursPerServing)
    {
        // Nothing accumulates while there are no servings or while the rate is at or near zero.
        if (hours <= 0f || hoursPerServing <= 0.000001f || ServingsRemaining <= 0) return false;
        CoolingPerishHoursAccum += hours;
        // Whole servings due, e.g. 5 hours at 2 hours per serving gives 2 servings and carries 1
        // hour over.
        int completed = (int)(CoolingPerishHoursAccum / hoursPerServing);
        if (completed <= 0) return false;
        CoolingPerishHoursAccum -= completed * hoursPerServing;
        // The clamp comes after the subtraction, so hours owed for more servings than remain are
        // dropped rather than carried over.
        completed = GameMath.Clamp(completed, 0, ServingsRemaining);
        if (!ApplyPerishedServings(completed)) return false;
        // IsRotten is set only when at least one serving was actually removed.
        IsRotten = true;
        return true;
    }

    /// <summary>
    /// Clears any carried-over cooling hours, so the next perish count starts from zero.
    /// </summary>
    public void ResetPerishAccumulator() => CoolingPerishHoursAccum = 0f;
}
