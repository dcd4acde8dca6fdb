/*
 * Protobuf packet that carries a coin press animation's on/off state and playback speed.
 */
using ProtoBuf;

namespace Coinage.Packets
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    internal class CoinpressAnimPacket
    {
        public bool AnimationActive;
        public float AnimationSpeed;
    }
}
