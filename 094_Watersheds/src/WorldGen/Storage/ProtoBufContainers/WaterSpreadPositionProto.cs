/*
 * A protobuf message for one pending water spread: an X, Y and Z position, a water level and a
 * ChunkY value. It also carries a Version that both constructors set to 5.
 */
using ProtoBuf;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class WaterSpreadPositionProto
    {
        [ProtoMember(1)]
        public int Version { get; set; }

        [ProtoMember(2)]
        public int X { get; set; }

        [ProtoMember(3)]
        public int Y { get; set; }

        [ProtoMember(4)]
        public int Z { get; set; }

        [ProtoMember(5)]
        public int WaterLevel { get; set; }

        [ProtoMember(6)]
        public int ChunkY { get; set; }

        /// <summary>
        /// protobuf-net calls this constructor before filling the properties from the stream.
        /// </summary>
        public WaterSpreadPositionProto()
        {
            Version = 5;
        }

        public WaterSpreadPositionProto(int x, int y, int z, int waterLevel, int chunkY)
        {
            Version = 5;
            X = x;
            Y = y;
            Z = z;
            WaterLevel = waterLevel;
            ChunkY = chunkY;
        }
    }
}
