using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Champion_and_Elite_Mobs;

/// <summary>
/// Reaches host internals (health, AI tasks, temporal stability, render colour, sea level) and the
/// optional Combat Overhaul mod by name, so the mod needs neither at compile time. Every member
/// fails soft: false, null or nothing done when the member it looks for is absent.
/// </summary>
internal static class ChampionEliteReflection
{
    private const BindingFlags InstanceMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    private static readonly string[] CombatOverhaulModIds = { "combatoverhaul", "combatoverhaulforked" };

    /// <summary>Entities whose Combat Overhaul damage model calls the final-damage entry point.</summary>
    private static readonly ConditionalWeakTable<Entity, object> hookedEntities = new();
    private static bool damageEventsHooked;

    private static MemberInfo FindMember(Type type, string name)
        => (MemberInfo)type?.GetProperty(name, InstanceMembers) ?? type?.GetField(name, InstanceMembers);

    private static object GetValue(object target, string name)
        => FindMember(target?.GetType(), name) switch
        {
            PropertyInfo p when p.CanRead => p.GetValue(target),
            FieldInfo f => f.GetValue(target),
            _ => null,
        };

    private static bool SetValue(object target, string name, object value)
    {
        try
        {
            switch (FindMember(target?.GetType(), name))
            {
                case PropertyInfo p when p.CanWrite:
                    p.SetValue(target, Convert.ChangeType(value, p.PropertyType));
                    return true;
                case FieldInfo f:
                    f.SetValue(target, value is IConvertible && f.FieldType != typeof(object) ? Convert.ChangeType(value, f.FieldType) : value);
                    return true;
            }
        }
        catch (Exception) { }
        return false;
    }

    private static bool IsCombatOverhaulType(Type type) => type?.Assembly.GetName().Name?.StartsWith("CombatOverhaul", StringComparison.OrdinalIgnoreCase) == true;

    private static bool CombatOverhaulLoaded(ICoreAPI api) => api != null && CombatOverhaulModIds.Any(api.ModLoader.IsModEnabled);

    /// <summary>Subscribes the static damage entry points to Combat Overhaul's static damage events of matching shape.</summary>
    public static void TryHookCombatOverhaulDamageEvents(ICoreAPI api)
    {
        if (damageEventsHooked || !CombatOverhaulLoaded(api)) return;
        MethodInfo modifiers = typeof(ChampionEliteBehavior).GetMethod(nameof(ChampionEliteBehavior.ApplyCombatOverhaulDamageModifiers), BindingFlags.NonPublic | BindingFlags.Static);
        MethodInfo bonus = typeof(ChampionEliteBehavior).GetMethod(nameof(ChampionEliteBehavior.ApplyCombatOverhaulFinalDamageBonus), BindingFlags.NonPublic | BindingFlags.Static);
        foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().Where(a => IsCombatOverhaulType(a.GetTypes().FirstOrDefault())).SelectMany(a => a.GetTypes()))
        {
            foreach (EventInfo ev in type.GetEvents(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                foreach (MethodInfo handler in new[] { modifiers, bonus })
                {
                    Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, handler, false);
                    if (d == null) continue;
                    ev.AddEventHandler(null, d);
                    damageEventsHooked = true;
                    api.Logger.Notification("[championandelitemobs] hooked Combat Overhaul damage event {0}.{1}", type.Name, ev.Name);
                }
            }
        }
    }

    /// <summary>Hooks the entity's Combat Overhaul damage-model events of shape (DamageSource, ref float) to the final-damage entry point.</summary>
    public static void TryHookCombatOverhaulDamageModelCallbacks(Entity entity)
    {
        if (entity == null || hookedEntities.TryGetValue(entity, out _) || !CombatOverhaulLoaded(entity.Api)) return;
        foreach (EntityBehavior behavior in entity.SidedProperties.Behaviors.Where(b => IsCombatOverhaulType(b.GetType())))
        {
            foreach (EventInfo ev in behavior.GetType().GetEvents(InstanceMembers))
            {
                var bridge = new FinalDamageBridge(entity);
                Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, bridge, nameof(FinalDamageBridge.Invoke), false, false);
                if (d == null) continue;
                ev.AddEventHandler(behavior, d);
                hookedEntities.AddOrUpdate(entity, bridge);
            }
        }
    }

    private sealed class FinalDamageBridge
    {
        private readonly Entity target;
        public FinalDamageBridge(Entity target) { this.target = target; }
        public void Invoke(DamageSource damageSource, ref float damage) => ChampionEliteBehavior.ApplyCombatOverhaulFinalDamageModifiers(target, damageSource, ref damage);
    }

    public static bool HasCombatOverhaulPostDamageHook(Entity entity) => entity != null && hookedEntities.TryGetValue(entity, out _);

    /// <summary>Combat Overhaul scales hits on hooked targets itself, so the vanilla path must not scale them again.</summary>
    public static bool ShouldBypassVanillaDamageAffixPath(DamageSource damageSource, Entity target) => HasCombatOverhaulPostDamageHook(target);

    /// <summary>Sets the tint on the entity's renderer (Properties.Client.Renderer) or the entity itself, wherever a RenderColor member exists.</summary>
    public static bool TrySetRenderColor(Entity entity, Vec4f color)
    {
        if (entity == null || color == null) return false;
        object renderer = GetValue(entity.Properties?.Client, "Renderer");
        return SetValue(renderer, "RenderColor", color) || SetValue(entity, "RenderColor", color);
    }

    /// <summary>Shows Defiant resistance and outgoing damage in Combat Overhaul's entity UI when its behaviour has such members.</summary>
    public static void TryApplyCombatOverhaulAffixUiOverrides(Entity entity, float resistance, float outgoingMultiplier)
    {
        if (entity == null) return;
        foreach (EntityBehavior behavior in entity.SidedProperties.Behaviors.Where(b => IsCombatOverhaulType(b.GetType())))
        {
            SetValue(behavior, "Resistance", resistance);
            SetValue(behavior, "DamageMultiplier", outgoingMultiplier);
        }
    }

    private static IList AiTasks(Entity entity)
    {
        EntityBehavior taskAi = entity?.GetBehavior("taskai");
        return GetValue(GetValue(taskAi, "TaskManager"), "AllTasks") as IList;
    }

    /// <summary>Makes the entity's flee task run without end: it flees from players as soon as one is in range; true when there was one.</summary>
    public static bool TryForceTreasureDrifterAlwaysFlee(Entity entity)
    {
        IList tasks = AiTasks(entity);
        object flee = tasks?.Cast<object>().FirstOrDefault(t => t.GetType().Name.Contains("Flee"));
        if (flee == null) return false;
        SetValue(flee, "Priority", 99f);
        SetValue(flee, "priority", 99f);
        return true;
    }

    /// <summary>Takes melee, seek and ranged attack tasks out of the entity's AI.</summary>
    public static void TryDisableTreasureDrifterCombatTasks(Entity entity)
    {
        IList tasks = AiTasks(entity);
        if (tasks == null) return;
        object manager = GetValue(entity.GetBehavior("taskai"), "TaskManager");
        MethodInfo remove = manager.GetType().GetMethod("RemoveTask");
        foreach (object task in tasks.Cast<object>().Where(t => t.GetType().Name is var n && (n.Contains("MeleeAttack") || n.Contains("SeekEntity") || n.Contains("Ranged"))).ToList())
            remove?.Invoke(manager, new[] { task });
    }

    /// <summary>Widens the melee task's reach: attack range times the multiplier plus the extra range.</summary>
    public static void TryApplyGiantismMeleeTaskRangeOverrides(Entity entity, float reachMultiplier, float extraRange)
    {
        foreach (object task in AiTasks(entity)?.Cast<object>().Where(t => t.GetType().Name.Contains("MeleeAttack")) ?? Enumerable.Empty<object>())
        {
            foreach (string name in new[] { "attackRange", "maxDist" })
            {
                if (GetValue(task, name) is float range) SetValue(task, name, range * reachMultiplier + extraRange);
            }
        }
    }

    public static bool TryGetHealth(Entity entity, out float current, out float max)
    {
        object health = entity?.GetBehavior("health");
        if (GetValue(health, "Health") is float h && GetValue(health, "MaxHealth") is float m)
        {
            current = h;
            max = m;
            return true;
        }
        current = max = 0f;
        return false;
    }

    /// <summary>Raises (or lowers) max and current health by delta.</summary>
    public static bool TryOffsetHealth(Entity entity, float delta)
    {
        if (!TryGetHealth(entity, out float current, out float max)) return false;
        object health = entity.GetBehavior("health");
        float newMax = Math.Max(1f, max + delta);
        return SetValue(health, "MaxHealth", newMax) & SetValue(health, "Health", GameMath.Clamp(current + delta, 0f, newMax));
    }

    /// <summary>Changes current health only (a damage-over-time tick); a drop to 0 kills through ReceiveDamage.</summary>
    public static bool TryOffsetCurrentHealth(EntityAgent entity, float delta)
    {
        if (!TryGetHealth(entity, out float current, out float max)) return false;
        float newHealth = GameMath.Clamp(current + delta, 0f, max);
        if (newHealth <= 0f) return false;
        return SetValue(entity.GetBehavior("health"), "Health", newHealth);
    }

    /// <summary>Sets the damage source's enum member to the first of the names its enum type has.</summary>
    public static bool TrySetDamageSourceEnumByName(DamageSource damageSource, string memberName, params string[] names)
    {
        Type enumType = FindMember(damageSource?.GetType(), memberName) switch { PropertyInfo p => p.PropertyType, FieldInfo f => f.FieldType, _ => null };
        if (enumType == null || !enumType.IsEnum) return false;
        string name = names.FirstOrDefault(n => Enum.IsDefined(enumType, n));
        return name != null && SetValue(damageSource, memberName, Enum.Parse(enumType, name));
    }

    /// <summary>The entity that fired a projectile (FiredBy, or FiredById looked up in the world); null for other entities.</summary>
    public static Entity TryGetProjectileOwner(Entity entity)
    {
        if (entity == null) return null;
        if (GetValue(entity, "FiredBy") is Entity owner) return owner;
        return GetValue(entity, "FiredById") is long id && id != 0 ? entity.World?.GetEntityById(id) : null;
    }

    /// <summary>Lowers the target's temporal stability (0..1) by the amount.</summary>
    public static void TryApplyTemporalStabilityDamage(Entity target, double amount)
    {
        object stability = target?.GetBehavior("temporalstability");
        if (GetValue(stability, "OwnStability") is double own) SetValue(stability, "OwnStability", Math.Clamp(own - amount, 0d, 1d));
    }

    public static bool TryGetWorldSeaLevel(IWorldAccessor world, out double seaLevel)
    {
        seaLevel = 0;
        try
        {
            if (GetValue(world, "SeaLevel") is int level)
            {
                seaLevel = level;
                return true;
            }
        }
        catch (Exception) { }
        return false;
    }
}
