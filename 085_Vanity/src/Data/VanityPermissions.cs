/*
 * Holds the server-side rules for which equipment slots a player may hide. They are loaded from a
 * mod config file. When that file is missing or unreadable, defaults with every slot allowed are
 * used and written back. Allow-all and deny-all maps can also be built directly.
 */
namespace Vanity.Data;

using ProtoBuf;
using global::System.Collections.Generic;
using Vintagestory.API.Common;

/// <summary>
/// With SkipConstructor, protobuf deserialization runs no constructor, so the dictionary comes only
/// from the serialized member.
/// </summary>
[ProtoContract(SkipConstructor = true)]
public sealed class VanityPermissions : VanitySlotMap
{
    private VanityPermissions(bool defaultVisibility = true) : base(defaultVisibility)
    {
    }

    private VanityPermissions(ICoreAPI api, string fileName) : base(api, fileName)
    {
    }

    private VanityPermissions(ICoreAPI api, string fileName, Dictionary<EquipmentSlot, bool> slotVisibility) : base(api, fileName, slotVisibility)
    {
    }

    /// <summary>
    /// A slot the loaded dictionary lacks, for example one a config file leaves out, is allowed as
    /// in the defaults.
    /// </summary>
    public bool CanSetSlotVisibility(EquipmentSlot slot) => !this.slotVisibility.TryGetValue(slot, out var allowed) || allowed;

    public static VanityPermissions FromFile(ICoreAPI api, string fileName)
    {
        // A missing, null or failing load yields defaults with every slot true, and Store
        // overwrites the file with them.
        if (!FromFile(api, fileName, out var slotVisibility))
        {
            var permissions = new VanityPermissions(api, fileName);
            permissions.Store();
            return permissions;
        }

        return new VanityPermissions(api, fileName, slotVisibility!);
    }

    public static VanityPermissions AllowAll() => new(true);

    /// <summary>
    /// Every slot is false, so CanSetSlotVisibility returns false for all of them. No api or file
    /// name is bound.
    /// </summary>
    public static VanityPermissions DenyAll() => new(false);
}
