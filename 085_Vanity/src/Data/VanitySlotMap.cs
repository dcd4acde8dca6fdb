/*
 * Shared base for boolean maps keyed by equipment slot. These maps travel as protobuf subtypes 100
 * and 101 and are saved as JSON mod config. A map built from a file keeps the api and file name so
 * that Store can write it back. FromFile turns any load failure into a false return instead of an
 * exception, and the subclasses then create and store defaults.
 */
namespace Vanity.Data;

using ProtoBuf;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using Vintagestory.API.Common;

[ProtoContract]
[ProtoInclude(100, typeof(VanityState))]
[ProtoInclude(101, typeof(VanityPermissions))]
public abstract class VanitySlotMap
{
    /// <summary>
    /// Only this field is serialized. The api and file name are not, so a deserialized map has
    /// nowhere to Store to.
    /// </summary>
    [ProtoMember(1)]
    protected readonly Dictionary<EquipmentSlot, bool> slotVisibility;
    private readonly ICoreAPI? api;
    private readonly string? fileName;

    protected VanitySlotMap(bool defaultVisibility = true)
    {
        // Creates one entry per EquipmentSlot value, each set to defaultVisibility.
        slotVisibility = Enum.GetValues<EquipmentSlot>().ToDictionary(type => type, _ => defaultVisibility);
    }

    protected VanitySlotMap(ICoreAPI api, string fileName) : this(true)
    {
        this.api = api;
        this.fileName = fileName;
    }

    /// <summary>
    /// The loaded dictionary is used as is, so any slot the file omits stays absent, and both
    /// subclass readers treat an absent slot as true.
    /// </summary>
    protected VanitySlotMap(ICoreAPI api, string fileName, Dictionary<EquipmentSlot, bool> slotVisibility)
    {
        this.api = api;
        this.fileName = fileName;
        this.slotVisibility = slotVisibility;
    }

    public void Store()
    {
        // Needs a map built with an api and a file name. Maps from AllowAll, DenyAll, the
        // parameterless constructors or deserialization carry neither.
        this.api!.StoreModConfig(this.slotVisibility, this.fileName);
    }

    protected static bool FromFile(ICoreAPI api, string fileName, out Dictionary<EquipmentSlot, bool>? slotVisibility)
    {
        try
        {
            slotVisibility = api.LoadModConfig<Dictionary<EquipmentSlot, bool>>(fileName);
            // A null result counts as failure, the same as an exception.
            return slotVisibility != null;
        }
        catch (Newtonsoft.Json.JsonSerializationException e)
        {
            // When the path is known it is quoted with a leading space; otherwise it is left
            // empty, so the message reads correctly in both cases.
            api.Logger.Warning("Failed to load config '{0}' due to syntax error {1} at line {2}, position {3}. Overwriting the file with default values.", fileName, e.Path != null ? $" '{e.Path}'" : string.Empty, e.LineNumber, e.LinePosition);
        }
        catch
        {
            api.Logger.Warning("Failed to load config '{0}'. Overwriting the file with default values.", fileName);
        }

        slotVisibility = null;
        return false;
    }
}
