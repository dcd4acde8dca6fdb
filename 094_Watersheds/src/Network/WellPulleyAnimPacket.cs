/*
 * Carries a well pulley's animation state, bucket height, well depth, interact-hold flag and first
 * water found, keyed by the well's block position, as a ProtoBuf message where each property is a
 * numbered field. The position travels as three integers, filled by SetBlockPos and read back by
 * GetBlockPos.
 */
using Vintagestory.API.MathTools;
using Watersheds.BlockEntities;

namespace Watersheds.Network
{
    [ProtoBuf.ProtoContract]
    public class WellPulleyAnimPacket
    {
        [ProtoBuf.ProtoMember(1)]
        public WellPulleyAnimState AnimationState { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public float CurrentBucketHeight { get; set; }

        [ProtoBuf.ProtoMember(3)]
        public int WellDepth { get; set; }

        [ProtoBuf.ProtoMember(4)]
        public bool IsHoldingInteract { get; set; }

        /// <summary>
        /// Defaults to -1 rather than 0 when never assigned.
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        public int FirstWaterBlockDepth { get; set; } = -1;

        [ProtoBuf.ProtoMember(6)]
        public bool IsFirstWaterSaltwater { get; set; }

        /// <summary>
        /// The coordinates are plain integer members, so the packet never stores a BlockPos itself.
        /// </summary>
        [ProtoBuf.ProtoMember(7)]
        public int PosX { get; set; }

        [ProtoBuf.ProtoMember(8)]
        public int PosY { get; set; }

        [ProtoBuf.ProtoMember(9)]
        public int PosZ { get; set; }

        public BlockPos GetBlockPos()
        {
            // Builds a new BlockPos on each call, so changing the result leaves the packet
            // unchanged.
            return new BlockPos(PosX, PosY, PosZ);
        }

        public void SetBlockPos(BlockPos pos)
        {
            PosX = pos.X;
            PosY = pos.Y;
            PosZ = pos.Z;
        }
    }
}
