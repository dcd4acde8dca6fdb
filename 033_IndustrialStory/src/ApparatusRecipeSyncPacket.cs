/*
 * Protobuf message carrying two string arrays, Domains and Jsons, serialized as fields 1 and 2.
 */
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace IndustrialStory
{
    [ProtoContract]
    public class ApparatusRecipeSyncPacket
    {
        [ProtoMember(1)]
        public string[] Domains;

        [ProtoMember(2)]
        public string[] Jsons;
    }
}
