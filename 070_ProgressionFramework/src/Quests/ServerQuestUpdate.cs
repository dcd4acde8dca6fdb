/*
 * Protobuf message carrying one code and optional raw state bytes.
 */
using ProtoBuf;

namespace ProgressionFramework.Quests
{
    [ProtoContract]
    public class ServerQuestUpdate
    {
        [ProtoMember(1)]
        public string Code { get; set; } = "";

        [ProtoMember(2)]
        public byte[]? StateBytes { get; set; }
    }
}
