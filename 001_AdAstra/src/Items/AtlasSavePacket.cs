using ProtoBuf;

namespace AdAstra.Items;

/// <summary>
/// An atlas the client has saved: which hand or hotbar slot holds it and its stored JSON, for the server to
/// write into its own copy of the stack.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class AtlasSavePacket
{
    public bool LeftHand;
    public string AtlasJson = string.Empty;
    public int HotbarSlot;
}
