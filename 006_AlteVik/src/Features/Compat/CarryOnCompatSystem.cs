/*
 * On the server, and only when the "carryon" mod is enabled, this attaches CarryOn's carry
 * behaviors to blocks in the "altevik" domain whose code path matches an entry in a prefix table.
 * The behavior types are found by reflection. It first tries a list of full type names, then scans
 * loaded assemblies whose name contains "CarryOn" for a type with the matching simple name. Each
 * matching block gets a Carryable behavior set up from that entry's JSON. If that type is found,
 * it also gets a CarryableInteract behavior with empty properties. Blocks that already have a
 * behavior are skipped, and a single log line sums up the result.
 */
namespace AlteVik.Features.Compat;

using System;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

internal static class CarryOnCompatSystem {
    /// <summary>
    /// These full names are tried in order through AccessTools.TypeByName, and the first that
    /// passes IsBlockBehaviorType is used. The slower assembly scan runs only if none of them
    /// resolves.
    /// </summary>
    private static readonly string[] CarryableBehaviorTypeNames = {
        "CarryOn.Common.Behaviors.BlockBehaviorCarryable",
        "CarryOn.Common.BlockBehaviorCarryable"
    };

    private static readonly string[] CarryableInteractBehaviorTypeNames = {
        "CarryOn.Common.Behaviors.BlockBehaviorCarryableInteract",
        "CarryOn.Common.BlockBehaviorCarryableInteract"
    };

    /// <summary>
    /// Entries are checked in array order and the first match wins. The trailing hyphen stops
    /// "powderjar-" from matching "powderjardouble-..." paths, because the tenth character differs.
    /// "blockpalet" has no hyphen, so it matches any path that starts with those letters. Each JSON
    /// string is parsed only when a behavior is actually added, so a malformed one fails inside
    /// TryAddBehavior, where the error is logged.
    /// </summary>
    private static readonly CarryableMapping[] Mappings = {
        new("littlethings-", "{translation:[0,0,0.2],rotation:[0,-90,0],slots:{Hands:{}}}"),
        new("powderjar-", "{interactDelay:0.4,scale:0.7,slots:{Hands:{animation:\"carryon:holdlight\",walkSpeedModifier:-0.15}}}"),
        new("powderjardouble-", "{interactDelay:0.5,scale:0.6,slots:{Hands:{animation:\"carryon:holdlight\",walkSpeedModifier:-0.2}}}"),
        new("storagedrawers-", "{interactDelay:0.9,transformTemplates:[\"carry-chest\"],translation:[0.0625,0,0],rotation:[0,180,0],scale:0.68,slots:{Hands:{animation:\"carryon:holdheavy\",walkSpeedModifier:-0.35}}}"),
        new("tooldisplay-", "{transformGroups:{hands:[{translation:[-0.1,0.1,0.0],rotation:[0.0,-90.0,-30.0]}]},slots:{Hands:{}}}"),
        new("bakerydisplayladder-", "{translation:[0,0,0.2],rotation:[0,-90,0],scale:0.75,slots:{Hands:{}}}"),
        new("necklacedisplay-", "{renderRootFirst:false,transformTemplates:[\"carry-displaycase\"],transformGroupResolver:\"displaycase\",translation:[0.0625,0,0],rotation:[0,180,0],slots:{Hands:{}}}"),
        new("producebin-", "{transformTemplates:[\"carry-crate\"],translation:[-0.0625,0,0],slots:{Hands:{walkSpeedModifier:-0.2}}}"),
        new("gemshelf-", "{translation:[0,0,0.2],rotation:[0,-90,0],slots:{Hands:{}}}"),
        new("chunkdisplay-", "{renderRootFirst:false,transformTemplates:[\"carry-displaycase\"],transformGroupResolver:\"displaycase\",translation:[0.0625,0,0],rotation:[0,180,0],slots:{Hands:{}}}"),
        new("stonestorage-", "{interactDelay:0.9,transformTemplates:[\"carry-chest\"],translation:[0.0625,0,0],rotation:[0,180,0],scale:0.68,slots:{Hands:{animation:\"carryon:holdheavy\",walkSpeedModifier:-0.35}}}"),
        new("ingotdisplay-", "{renderRootFirst:false,transformTemplates:[\"carry-displaycase\"],transformGroupResolver:\"displaycase\",translation:[0.0625,0,0],rotation:[0,180,0],slots:{Hands:{}}}"),
        new("walldisplaycase-", "{renderRootFirst:false,transformTemplates:[\"carry-displaycase\"],transformGroupResolver:\"displaycase\",translation:[0.0625,0,0],rotation:[0,180,0],slots:{Hands:{}}}"),
        new("firewoodholder-", "{translation:[-0.0625,0,0],slots:{Hands:{walkSpeedModifier:-0.25}}}"),
        new("blockpalet", "{translation:[-0.0625,0,0],scale:0.7,slots:{Hands:{walkSpeedModifier:-0.3}}}"),
        new("safe-", "{interactDelay:1.0,translation:[0.0625,0,0],rotation:[0,180,0],scale:0.7,slots:{Hands:{walkSpeedModifier:-0.4}}}")
    };

    public static void ApplyCarryables(ICoreAPI api) {
        // Client-side calls return here, so behaviors are added only on the server, and only when
        // CarryOn is loaded.
        if (api.Side != EnumAppSide.Server || !api.ModLoader.IsModEnabled("carryon")) {
            return;
        }

        Type? carryableType = ResolveBehaviorType(CarryableBehaviorTypeNames, "BlockBehaviorCarryable");
        Type? carryableInteractType = ResolveBehaviorType(CarryableInteractBehaviorTypeNames, "BlockBehaviorCarryableInteract");
        // Only the Carryable type is required. A missing CarryableInteract type still lets
        // Carryable be added, and that case is reported at the end.
        if (carryableType == null) {
            api.Logger.Warning("[AlteVik.Code] CarryOn compatibility skipped: Carryable behavior type was not found. CarryOn/CarryOnLib may have changed its API.");
            return;
        }

        int carryableBlocks = 0;
        int carryableChanged = 0;
        int interactChanged = 0;
        // A null block or null code makes the domain check yield null, which is not equal to
        // "altevik", so those entries are skipped.
        foreach (Block block in api.World.Blocks) {
            if (block?.Code?.Domain != "altevik") {
                continue;
            }

            CarryableMapping? mapping = FindMapping(block.Code.Path);
            if (mapping == null) {
                continue;
            }

            // This counts matched blocks whether or not anything is added. The "already present"
            // message uses it.
            carryableBlocks++;
            // HasBehavior is checked first so that a second run over the same blocks does not add
            // duplicates. A failed add is not counted.
            if (!HasBehavior(block, carryableType) && TryAddBehavior(block, carryableType, mapping.PropertiesJson, api)) {
                carryableChanged++;
            }

            if (carryableInteractType != null
                && !HasBehavior(block, carryableInteractType)
                && TryAddBehavior(block, carryableInteractType, "{}", api)) {
                interactChanged++;
            }
        }

        // Any addition logs both counts. If nothing was added but blocks matched and the interact
        // type exists, the "already present" note is logged. If nothing was added and the interact
        // type is missing, a warning is logged. If nothing matched at all while the interact type
        // exists, nothing is logged.
        if (carryableChanged > 0 || interactChanged > 0) {
            api.Logger.Notification("[AlteVik.Code] CarryOn compatibility enabled for {0} carryable and {1} interaction block variants.", carryableChanged, interactChanged);
        } else if (carryableBlocks > 0 && carryableInteractType != null) {
            api.Logger.Notification("[AlteVik.Code] CarryOn compatibility already present for {0} block variants.", carryableBlocks);
        } else if (carryableInteractType == null) {
            api.Logger.Warning("[AlteVik.Code] CarryOn compatibility could not add CarryableInteract: behavior type was not found.");
        }
    }

    /// <summary>
    /// The match ignores case, so a path like "safe-north" or "Safe-North" returns the "safe-"
    /// entry. A path matching no prefix returns null.
    /// </summary>
    private static CarryableMapping? FindMapping(string path) {
        foreach (CarryableMapping mapping in Mappings) {
            if (string.Equals(path, mapping.CodePrefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(mapping.CodePrefix, StringComparison.OrdinalIgnoreCase)) {
                return mapping;
            }
        }

        return null;
    }

    private static Type? ResolveBehaviorType(string[] preferredTypeNames, string fallbackTypeName) {
        foreach (string typeName in preferredTypeNames) {
            Type? type = HarmonyLib.AccessTools.TypeByName(typeName);
            if (IsBlockBehaviorType(type)) {
                return type;
            }
        }

        // This fallback scan looks only in assemblies whose name contains "CarryOn", ignoring
        // case. Within them it compares each type's simple name, also ignoring case.
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
            string assemblyName = assembly.GetName().Name ?? string.Empty;
            if (!assemblyName.Contains("CarryOn", StringComparison.OrdinalIgnoreCase)) {
                continue;
            }

            foreach (Type type in GetLoadableTypes(assembly)) {
                if (string.Equals(type.Name, fallbackTypeName, StringComparison.OrdinalIgnoreCase)
                    && IsBlockBehaviorType(type)) {
                    return type;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The type must be concrete, derive from BlockBehavior, and have a non-static constructor that
    /// takes a Block. TryAddBehavior invokes exactly that constructor.
    /// </summary>
    private static bool IsBlockBehaviorType(Type? type) {
        return type != null
            && !type.IsAbstract
            && typeof(BlockBehavior).IsAssignableFrom(type)
            && HarmonyLib.AccessTools.Constructor(type, new[] { typeof(Block) }, false) != null;
    }

    /// <summary>
    /// When some types in an assembly fail to load, ReflectionTypeLoadException still carries the
    /// ones that loaded, with nulls in place of the failures, and those nulls are filtered out. Any
    /// other failure gives an empty array, so one bad assembly does not stop the scan.
    /// </summary>
    private static Type[] GetLoadableTypes(Assembly assembly) {
        try {
            return assembly.GetTypes();
        } catch (ReflectionTypeLoadException exception) {
            return exception.Types
                .Where(type => type != null)
                .Cast<Type>()
                .ToArray();
        } catch {
            return Array.Empty<Type>();
        }
    }

    /// <summary>
    /// Both arrays are checked because TryAddBehavior appends the same instance to each of them.
    /// </summary>
    private static bool HasBehavior(Block block, Type behaviorType) {
        if (block.BlockBehaviors?.Any(behaviorType.IsInstanceOfType) == true) {
            return true;
        }

        return block.CollectibleBehaviors?.Any(behaviorType.IsInstanceOfType) == true;
    }

    /// <summary>
    /// This builds the behavior through its Block constructor, runs Initialize with the parsed
    /// JSON, and then replaces both behavior arrays with copies that have the new behavior
    /// appended. A null array is treated as empty. Any exception is logged with the block code and
    /// returns false, so the loop in ApplyCarryables moves on to the next block.
    /// </summary>
    private static bool TryAddBehavior(Block block, Type behaviorType, string propertiesJson, ICoreAPI api) {
        try {
            ConstructorInfo? constructor = HarmonyLib.AccessTools.Constructor(behaviorType, new[] { typeof(Block) }, false);
            if (constructor == null) {
                return false;
            }

            if (constructor.Invoke(new object[] { block }) is not BlockBehavior behavior) {
                return false;
            }

            JsonObject properties = JsonObject.FromJson(propertiesJson);
            // Initialize runs before either array is replaced, so a throw here leaves the block's
            // behavior lists as they were.
            behavior.Initialize(properties);
            block.BlockBehaviors = (block.BlockBehaviors ?? Array.Empty<BlockBehavior>()).Append(behavior).ToArray();
            block.CollectibleBehaviors = (block.CollectibleBehaviors ?? Array.Empty<CollectibleBehavior>()).Append(behavior).ToArray();
            return true;
        } catch (Exception ex) {
            api.Logger.Warning("[AlteVik.Code] CarryOn compatibility skipped for {0}: {1}", block.Code, ex.Message);
            return false;
        }
    }

    private sealed record CarryableMapping(string CodePrefix, string PropertiesJson);
}
