using System;
using ProtoBuf;

namespace Coinage.Database.Entities;

/// <summary>
/// A player-made coin design: its name, its maker and a 16x16 bit map, one ushort per row (see <see cref="Extensions.BitwiseExtensions"/>).
/// Stored in the "cointypes" table (VoxelMap as a BLOB) and sent to clients.
/// </summary>
[ProtoContract]
internal class CoinType : EntityBase
{
    [ProtoMember(1)]
    public string Name { get; set; }

    [ProtoMember(2)]
    public string CreatedBy { get; set; }

    [ProtoMember(3)]
    public ushort[] VoxelMap { get; set; }

    // Called by DbConnectionExtensions when binding and reading the VoxelMap column.
    private byte[] SerializeVoxelMap(ushort[] map)
    {
        if (map == null) return [];
        var bytes = new byte[map.Length * 2];
        Buffer.BlockCopy(map, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    private ushort[] DeserializeVoxelMap(byte[] bytes)
    {
        var map = new ushort[bytes.Length / 2];
        Buffer.BlockCopy(bytes, 0, map, 0, map.Length * 2);
        return map;
    }
}
