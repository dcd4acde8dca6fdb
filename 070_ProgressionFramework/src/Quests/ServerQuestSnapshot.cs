/*
 * Protobuf message holding several states as raw bytes, keyed by string.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace ProgressionFramework.Quests
{
    [ProtoContract]
    public class ServerQuestSnapshot
    {
        [ProtoMember(1)]
        public Dictionary<string, byte[]> States { get; set; } = new();
    }
}
