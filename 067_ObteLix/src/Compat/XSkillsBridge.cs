/*
 * Connects cooking to the XSkills mod through reflection alone, so no compile-time reference to
 * its assemblies is needed. Initialize checks the mod list, then probes the XLeveling mod system,
 * its IXLevelingAPI value, GetPlayerSkillSet, and the global cooking skill's ApplyAbilities, and
 * caches what it finds in static fields; IsAvailable turns true once GetPlayerSkillSet resolves.
 * GetCookingSpeedMultiplier and OnBakeComplete look a player up by uid and fall back to neutral
 * results (1.0, or doing nothing) when the bridge is unavailable or a reflective call throws.
 * Members on per-player skill and ability objects are resolved lazily on first use, and every
 * later call shares that cache.
 */
using System;
using System.Reflection;
using Vintagestory.API.Common;

namespace ObteLix.Compat;

public static class XSkillsBridge
{
    /// <summary>
    /// Set true only when a probe reaches its end, so until then each failed retry logs its warning
    /// again.
    /// </summary>
    private static bool _initialized;
    private static bool _available;
    /// <summary>
    /// The api that the cached probe results belong to; a different instance clears those results.
    /// </summary>
    private static ICoreAPI? _api;
    /// <summary>
    /// Once set, Initialize returns immediately until it is called with a different api.
    /// </summary>
    private static bool _xskillsNotInstalled;  // hard-disable flag: mod not installed
    /// <summary>
    /// XLeveling mod system instance, the target of the GetSkill lookup.
    /// </summary>
    private static object? _xlevelingSystem;
    /// <summary>
    /// Value of the system's IXLevelingAPI property, the target of GetPlayerSkillSet.
    /// </summary>
    private static object? _xlevelingApi;
    private static MethodInfo? _getPlayerSkillSet;
    /// <summary>
    /// Global cooking skill from GetSkill; when ApplyAbilities is also found on it, baking uses it
    /// instead of the fallback XP path.
    /// </summary>
    private static object? _cookingSkill;
    private static MethodInfo? _applyAbilities;

    /// <summary>
    /// Each lazy group sets its flag before its lookup, so a member that is missing is searched for
    /// once and then stays null.
    /// </summary>
    private static bool _skillSetInit;
    private static MethodInfo? _findSkill;

    private static bool _playerSkillInit;
    private static MethodInfo? _findAbility;
    private static MethodInfo? _addExperience;

    private static bool _abilityInit;
    private static PropertyInfo? _tierProp;
    private static MethodInfo? _skillDepFValue;
    private static MethodInfo? _fvalue;

    public static bool IsAvailable => _available;

    public static void Initialize(ICoreAPI api)
    {
        // The comparison is by reference: a new api instance discards the probe results, so
        // calling Initialize again with it starts a fresh probe.
        if (!ReferenceEquals(_api, api))
        {
            _xskillsNotInstalled = false;
            _initialized         = false;
            _available           = false;
            _xlevelingSystem     = null;
            _xlevelingApi        = null;
            _getPlayerSkillSet   = null;
            _cookingSkill        = null;
            _applyAbilities      = null;
        }
        _api = api;

        // If XSkills definitively isn't installed for this api, never probe again.
        if (_xskillsNotInstalled) return;
        // XSkills was found — already resolved; nothing to do.
        if (_initialized && _available) return;

        // An exception here logs a warning and leaves _initialized unchanged, so the next call
        // probes again.
        try
        {
            // Fast gate: check the mod list before any GetModSystem probing,
            // so we don't spam "mod id[] not found" warnings when XSkills is absent.
            if (!api.ModLoader.IsModEnabled("xskills"))
            {
                _available          = false;
                _xskillsNotInstalled = true; // skip all further probes

                api.Logger.Notification("[ObteLix] XSkills not installed — bridge disabled.");
                return;
            }

            // Use reflection to GetModSystem so we don't need a compile-time XLib reference.
            try { _xlevelingSystem = api.ModLoader.GetModSystem("XLib.XLeveling.XLeveling"); }
            catch { /* not yet loaded — will retry on next call to Initialize() */ }

            if (_xlevelingSystem == null)
            {
                // Not an error yet — XLeveling may not have registered this side.
                if (!_initialized)
                    api.Logger.Warning("[ObteLix] XSkills bridge: XLeveling mod system not found — will retry.");
                // Don't set _initialized = true here: allow next call to re-probe.
                _available = false;
                return;
            }

            // Grab IXLevelingAPI property
            var xlApiProp = _xlevelingSystem.GetType()
                .GetProperty("IXLevelingAPI", BindingFlags.Public | BindingFlags.Instance);
            if (xlApiProp != null)
            {
                _xlevelingApi = xlApiProp.GetValue(_xlevelingSystem);
            }

            if (_xlevelingApi == null)
            {
                if (!_initialized)
                    api.Logger.Warning("[ObteLix] XSkills bridge: IXLevelingAPI not ready — will retry.");
                _available = false;
                return;
            }

            // Find GetPlayerSkillSet method
            foreach (var m in _xlevelingApi.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only the overload that takes exactly one IPlayer is accepted.
                if (m.Name != "GetPlayerSkillSet") continue;
                var parms = m.GetParameters();
                if (parms.Length != 1) continue;
                if (parms[0].ParameterType == typeof(IPlayer))
                {
                    _getPlayerSkillSet = m;
                    break;
                }
            }

            if (_getPlayerSkillSet == null)
            {
                api.Logger.Warning("[ObteLix] XSkills bridge: GetPlayerSkillSet not found on XLeveling.");
                _available = false;
                return;
            }

            // Find the Cooking skill instance via GetSkill("cooking")
            MethodInfo? getSkill = null;
            foreach (var m in _xlevelingSystem.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != "GetSkill") continue;
                var parms = m.GetParameters();
                // Any GetSkill whose first parameter is a string qualifies.
                if (parms.Length < 1) continue;
                if (parms[0].ParameterType == typeof(string))
                {
                    getSkill = m;
                    break;
                }
            }

            if (getSkill != null)
            {
                // When the overload takes a second parameter, false is passed for it.
                object[] args = getSkill.GetParameters().Length >= 2
                    ? new object[] { "cooking", false }
                    : new object[] { "cooking" };
                _cookingSkill = getSkill.Invoke(_xlevelingSystem, args);
            }

            if (_cookingSkill != null)
            {
                foreach (var m in _cookingSkill.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (m.Name != "ApplyAbilities") continue;
                    var parms = m.GetParameters();
                    // Needs at least three parameters that start with ItemSlot and IPlayer;
                    // AwardBakeXp fills the remaining ones by position.
                    if (parms.Length >= 3
                        && parms[0].ParameterType == typeof(ItemSlot)
                        && parms[1].ParameterType == typeof(IPlayer))
                    {
                        _applyAbilities = m;
                        break;
                    }
                }
            }

            // The cooking skill and ApplyAbilities are optional; without them the per-player
            // multiplier and the fallback XP path still work.
            _available = _getPlayerSkillSet != null;
            _initialized = true;

            if (_available)
            {
                api.Logger.Notification("[ObteLix] XSkills cooking integration enabled.");
            }
            else
            {
                api.Logger.Warning("[ObteLix] XSkills detected but GetPlayerSkillSet not resolved.");
            }
        }
        catch (Exception ex)
        {
            api.Logger.Warning("[ObteLix] XSkills bridge init failed: " + ex.Message);
            _available = false;
        }
    }

    /// <summary>
    /// Returns 1.0 when the bridge is unavailable, the uid is null or empty, or no player has that
    /// uid.
    /// </summary>
    public static float GetCookingSpeedMultiplier(string playerUid)
    {
        if (!_available || string.IsNullOrEmpty(playerUid)) return 1.0f;
        return GetCookingSpeedMultiplierForPlayer(_api?.World?.PlayerByUid(playerUid));
    }

    /// <summary>
    /// Combines the fast-food and well-done abilities of the player's cooking skill.
    /// Returns the final cook-time multiplier, e.g. 0.80 = 20% faster, 1.20 = 20% slower.
    /// </summary>
    private static float GetCookingSpeedMultiplierForPlayer(IPlayer? player)
    {
        if (!_available || player == null) return 1.0f;

        try
        {
            object? playerSkill = GetCookingPlayerSkill(player);
            if (playerSkill == null) return 1.0f;

            // Zero when the ability is missing or has no tier.
            float fastFood = ReadSkillDependentFValue(playerSkill, "fastfood");

            // Reads value index 3 of the welldone ability, or 0 when the ability is missing or
            // untrained.
            float wellDone = ReadFValue(playerSkill, "welldone", 3);

            // Fast food shortens and well done lengthens the time: fastFood 0.2 and wellDone 0.1
            // give 0.8 × 1.1 = 0.88.
            return (1f - fastFood) * (1f + wellDone);
        }
        catch
        {
            return 1.0f;
        }
    }

    public static void OnBakeComplete(string playerUid, ItemSlot resultSlot, float levelFrom, float levelTo)
    {
        // Does nothing when the bridge is unavailable, the uid is empty, or the slot or its stack
        // is null.
        if (!_available || string.IsNullOrEmpty(playerUid) || resultSlot?.Itemstack == null) return;

        IPlayer? player = _api?.World?.PlayerByUid(playerUid);
        if (player == null) return;

        AwardBakeXp(player, resultSlot, levelFrom, levelTo);
    }

    /// <summary>
    /// Applies the cooking skill's abilities to the baked result, or falls back to
    /// a gourmet quality bonus and cooking XP based on the food's satiety.
    /// </summary>
    private static void AwardBakeXp(IPlayer player, ItemSlot resultSlot, float levelFrom, float levelTo)
    {
        try
        {
            // If vanilla ApplyAbilities is available, let the mod handle everything.
            if (_applyAbilities != null && _cookingSkill != null)
            {
                // The argument array is sized to the resolved overload, and positions past the
                // third get fixed values only if that overload has them.
                var parms = _applyAbilities.GetParameters();
                var args  = new object?[parms.Length];
                args[0] = resultSlot;
                args[1] = player;
                args[2] = 0f;          // dynamicFval
                if (parms.Length > 3) args[3] = 1f;  // dynamicFval2
                if (parms.Length > 4) args[4] = null; // stack
                if (parms.Length > 5) args[5] = 1f;  // foodMul
                _applyAbilities.Invoke(_cookingSkill, args!);
                return;
            }

            // Fallback: award cooking XP based on baked food nutrition.
            var playerSkill = GetCookingPlayerSkill(player);
            if (playerSkill == null) return;

            // Gourmet ability: raise output quality.
            float gourmetBonus = ReadSkillDependentFValue(playerSkill, "gourmet");
            if (gourmetBonus > 0f)
            {
                // The quality attribute is overwritten rather than added to: a gourmet value of
                // 0.25 sets quality to 1.25.
                resultSlot.Itemstack.Attributes.SetFloat("quality", 1f + gourmetBonus);
            }

            // XP is satiety divided by the level span, with the span floored at 0.1: satiety 300
            // from level 50 to 150 gives 3, while a zero or negative span gives 300 / 0.1 = 3000.
            float amount = GetSatiety(resultSlot.Itemstack) / Math.Max(levelTo - levelFrom, 0.1f);
            if (amount > 0f)
            {
                AwardExperience(playerSkill, amount);
            }
        }
        catch
        {
            // Bridge failures are non-fatal.
        }
    }

    /// <summary>
    /// Returns the first public instance method with that name, whatever its parameters; callers
    /// adapt their argument lists to its parameter count.
    /// </summary>
    private static MethodInfo? FindMethod(Type t, string name)
    {
        foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            if (m.Name == name) return m;
        return null;
    }

    private static object? GetCookingPlayerSkill(IPlayer player)
    {
        // Null when GetPlayerSkillSet is unresolved or returns null for this player.
        var allPlayerSkills = _getPlayerSkillSet?.Invoke(_xlevelingApi, new object[] { player });
        if (allPlayerSkills == null) return null;

        LazyInitSkillSet(allPlayerSkills.GetType());
        if (_findSkill == null) return null;

        // When FindSkill takes a second parameter, false is passed for it.
        object?[] args = _findSkill.GetParameters().Length >= 2
            ? new object?[] { "cooking", false }
            : new object?[] { "cooking" };

        return _findSkill.Invoke(allPlayerSkills, args);
    }

    private static float ReadSkillDependentFValue(object playerSkill, string abilityName)
    {
        var ability = FindAbility(playerSkill, abilityName);
        if (ability == null) return 0f;
        LazyInitAbility(ability.GetType());
        // An ability with tier 0 or below, or a type with no Tier property, counts as untrained
        // and yields 0.
        if ((_tierProp != null ? (int)_tierProp.GetValue(ability)! : 0) <= 0) return 0f;
        // Passes index 0 as the single argument of SkillDependentFValue.
        return _skillDepFValue == null ? 0f : (float)_skillDepFValue.Invoke(ability, new object[] { 0 })!;
    }

    private static float ReadFValue(object playerSkill, string abilityName, int index)
    {
        var ability = FindAbility(playerSkill, abilityName);
        if (ability == null) return 0f;
        LazyInitAbility(ability.GetType());
        if ((_tierProp != null ? (int)_tierProp.GetValue(ability)! : 0) <= 0) return 0f;
        // FValue receives the requested index and 0f as its two arguments.
        return _fvalue == null ? 0f : (float)_fvalue.Invoke(ability, new object[] { index, 0f })!;
    }

    private static object? FindAbility(object playerSkill, string name)
    {
        LazyInitPlayerSkill(playerSkill.GetType());
        // Null when FindAbility could not be resolved on the skill type.
        return _findAbility?.Invoke(playerSkill, new object[] { name });
    }

    private static void AwardExperience(object playerSkill, float amount)
    {
        LazyInitPlayerSkill(playerSkill.GetType());
        if (_addExperience == null) return;
        // When AddExperience takes a second parameter, true is passed for it.
        object[] args = _addExperience.GetParameters().Length >= 2
            ? new object[] { amount, true }
            : new object[] { amount };
        _addExperience.Invoke(playerSkill, args);
    }

    private static float GetSatiety(ItemStack stack)
    {
        // Falls back in order: the collectible's satiety floored at 1, then a "satiety" float
        // attribute, then 1 when both are absent or the stack is null.
        if (stack == null) return 1f;
        var nutrition = stack.Collectible?.NutritionProps;
        if (nutrition != null) return Math.Max(nutrition.Satiety, 1f);
        return stack.Attributes?.TryGetFloat("satiety") ?? 1f;
    }

    private static void LazyInitSkillSet(Type t)
    {
        // Resolved from the first skill-set type seen; later calls reuse the cached method even if
        // they pass another type.
        if (_skillSetInit) return;
        _skillSetInit = true;
        _findSkill = FindMethod(t, "FindSkill");
    }

    private static void LazyInitPlayerSkill(Type t)
    {
        // Both player-skill methods are cached together from the first type passed in.
        if (_playerSkillInit) return;
        _playerSkillInit = true;
        _findAbility   = FindMethod(t, "FindAbility");
        _addExperience = FindMethod(t, "AddExperience");
    }

    private static void LazyInitAbility(Type t)
    {
        // The ability's Tier property and value methods are cached from the first ability type
        // seen.
        if (_abilityInit) return;
        _abilityInit      = true;
        _tierProp         = t.GetProperty("Tier");
        _skillDepFValue   = FindMethod(t, "SkillDependentFValue");
        _fvalue           = FindMethod(t, "FValue");
    }
}
