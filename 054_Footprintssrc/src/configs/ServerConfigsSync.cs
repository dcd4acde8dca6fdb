using System.Collections.Generic;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Server;

namespace Footprints.src.configs {
  // This class contains the part of the code that sends changed configs to the client.
  // All configs are currently stored in the client mode but have to be present on the server since the world needs to know its configs.
  internal class ServerConfigsSync {
    /// <summary>
    /// The client must register a channel with the same name, or the sync messages are not
    /// delivered.
    /// </summary>
    public static readonly string ServerConfigsSyncChannel = "footprintsServerConfigSync"; // The network channel used for syncing.

    // This is network protocol.
    [ProtoContract]
    public class NetworkApiConfigServerSync {
      [ProtoMember(1)]
      public bool BroadcastServerConfigs;
      [ProtoMember(2)]
      public int PlayerFootprintLifespan;
      [ProtoMember(3)]
      public int AnimalFootprintLifespan;
      /// <summary>
      /// protobuf-net sends an empty list as nothing, so it arrives as null. Receivers must handle
      /// null.
      /// </summary>
      [ProtoMember(4)]
      public List<string> SurfaceMaterials;
    }

    // the channel the server uses to communicate with the clients
    public static IServerNetworkChannel? serverChannel;
  }
}
