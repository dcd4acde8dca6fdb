/*
 * Wraps a list of pending water spread positions so protobuf can store it, with AddPendingSpread
 * and Clear acting on that list.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class PendingWaterSpreadsContainer
    {
        [ProtoMember(1)]
        public int Version { get; set; }

        [ProtoMember(2)]
        private List<WaterSpreadPositionProto> _pendingWaterSpreads = new();

        public PendingWaterSpreadsContainer()
        {
            Version = 5;
        }

        public List<WaterSpreadPositionProto> PendingWaterSpreads
        {
            // Neither the getter nor the setter lets the field stay null: null is replaced by a
            // new empty list, so AddPendingSpread and Clear always have a list to work on.
            get => _pendingWaterSpreads ?? (_pendingWaterSpreads = new List<WaterSpreadPositionProto>());
            set => _pendingWaterSpreads = value ?? new List<WaterSpreadPositionProto>();
        }

        public void AddPendingSpread(WaterSpreadPositionProto spread)
        {
            PendingWaterSpreads.Add(spread);
        }

        public void Clear()
        {
            PendingWaterSpreads.Clear();
        }
    }
}
