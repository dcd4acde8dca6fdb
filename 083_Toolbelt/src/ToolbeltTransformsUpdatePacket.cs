/*
 * Protobuf network message carrying an encoded transform snapshot as bytes.
 */
using ProtoBuf;
using Vintagestory.API.Server;

namespace Toolbelt;

[ProtoContract]
public sealed class ToolbeltTransformsUpdatePacket : INetworkMessage
{
    [ProtoMember(1)]
    public byte[] Data { get; set; } = System.Array.Empty<byte>();
}
