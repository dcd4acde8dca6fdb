using ProtoBuf;

namespace InstantPickUp
{
    // used internally; minimal. Just a class to pass info to the server from client.


    [ProtoContract]
    public sealed class ToggleMsg
    {
        /// <summary>
        /// Request is never read; the message only signals that a toggle was asked for.
        /// </summary>
        [ProtoMember(1)]
        public bool Request { get; set; } = true;
    }
}
