/*
 * Registers one network channel with four protobuf message types, then builds either the server or
 * the client system depending on which side starts. Start runs on both sides, so each side
 * registers the same channel and message types in the same order before its side-specific start
 * method creates its system.
 */
using ChunkLod.MidLod;
using OpenTK.Graphics.OpenGL;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace ChunkLod;

public class ChunkLodModSystem : ModSystem
{
    private ChunkLod.Client.ChunkLodSystem client;
    private ChunkLodServer chunkLodServer;

    public ChunkLod.Client.ChunkLodSystem Client => client;
        
    public const string MOD_CHANNEL_NAME = "farseer";

    public override void Start(ICoreAPI api)
    {
        api.Network
            .RegisterChannel(MOD_CHANNEL_NAME)
            .RegisterMessageType<ChunkLodPacket>()
            .RegisterMessageType<ChunkLodBatch>()
            .RegisterMessageType<ChunkLodUnload>()
            .RegisterMessageType<ChunkLodConfigPacket>();
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        chunkLodServer = new ChunkLodServer(this, api);
    }

    public override void StartClientSide(ICoreClientAPI api)
    {
        client = new ChunkLod.Client.ChunkLodSystem(this, api);
    }

    public override void Dispose()
    {
        // Only the side that started has its system assigned; the other field stays null, hence
        // the null-conditional calls.
        client?.Dispose();
        chunkLodServer?.Dispose();
    }

}

/// <summary>
/// ProtoMember numbers identify fields on the wire, so changing one breaks decoding against peers
/// that still use the old number.
/// </summary>
[ProtoContract]
public class ChunkLodPacket
{
    [ProtoMember(1)] public int ChunkX;
    [ProtoMember(2)] public int ChunkZ;
    // Coarse height grid, sent packed over the wire.
    [ProtoMember(3, IsPacked = true, IsRequired = false)] public ushort[] QuadHeights;
    [ProtoMember(5)] public byte  ColorR;
    [ProtoMember(6)] public byte  ColorG;
    [ProtoMember(7)] public byte  ColorB;
}

[ProtoContract]
public class ChunkLodBatch
{
    [ProtoMember(1)] public ChunkLodPacket[] Chunks;
}

[ProtoContract]
public class ChunkLodUnload
{
    /// <summary>
    /// These are parallel arrays: the client pairs ChunkXs[i] with ChunkZs[i] and ignores entries
    /// past the shorter array.
    /// </summary>
    [ProtoMember(1)] public int[] ChunkXs;
    [ProtoMember(2)] public int[] ChunkZs;
}


[ProtoContract]
public class ChunkLodConfigPacket
{
    [ProtoMember(1)] public bool Enabled;
    [ProtoMember(2)] public int MaxViewDistance;
}
