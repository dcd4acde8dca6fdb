using ProtoBuf;
using Vintagestory.API.MathTools;

namespace Packets
{
    /// <summary>
    /// Packet for igniting/firestarting a block or combustible.
    /// </summary>
    [ProtoContract]
    public class SetFirePacket
    {
        /// <summary>
        /// Field numbers are the wire format. Client and server must agree on them, and changing a
        /// number breaks mixed versions.
        /// </summary>
        [ProtoMember(1)]
        public int PosX { get; set; }

        [ProtoMember(2)]
        public int PosY { get; set; }

        [ProtoMember(3)]
        public int PosZ { get; set; }

        /// <summary>
        /// The spyglass sender never sets this, so it arrives as false.
        /// </summary>
        [ProtoMember(4)]
        public bool IsQuartz { get; set; }

        /// <summary>
        /// Optional: The ItemSlot's Attributes data from the client.
        /// Because ProtoBuf can’t directly serialize ITreeAttribute,
        /// we store the bytes and re-deserialize on the server.
        /// </summary>
        [ProtoMember(5)]
        public byte[]? AttributesData { get; set; }

        /// <summary>
        /// Set by the client when its flint broke; the position is then the player's, not a target.
        /// </summary>
        [ProtoMember(6)]
        public bool FlintBroke { get; set; }
    }

    /// <summary>
    /// Packet for sending entity animations.
    /// </summary>
    [ProtoContract]
    public class AnimationPacket
    {
        [ProtoMember(1)]
        public string PlayerUID { get; set; } = "";

        [ProtoMember(2)]
        public string AnimationCode { get; set; } = "";

        [ProtoMember(3)]
        public bool IsStarting { get; set; } = false;
    }

    /// <summary>
    /// Packet for sending configuration data from server to client.
    /// </summary>
    [ProtoContract]
    public class ConfigPacket
    {
        /// <summary>
        /// A public field rather than a property; protobuf-net serializes it through ProtoMember.
        /// </summary>
        [ProtoMember(1)]
        public string Json = "";
    }
}
