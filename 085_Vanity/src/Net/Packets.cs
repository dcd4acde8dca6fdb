/*
 * Protobuf messages carrying server permissions, a player's whole vanity state, or a single slot
 * change for one player. Every public property is serialized implicitly.
 */
namespace Vanity.Net;

using ProtoBuf;
using Vanity.Data;

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
internal sealed class VanityPermissionsPacket
{
    public VanityPermissions Permissions { get; set; }
}

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
internal sealed class VanityStatePacket
{
    public string PlayerUID { get; set; }

    public VanityState State { get; set; }
}

[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
internal sealed class VanitySlotPacket
{
    public string PlayerUID { get; set; }
    public EquipmentSlot Slot { get; set; }

    public bool Visible { get; set; }
}
