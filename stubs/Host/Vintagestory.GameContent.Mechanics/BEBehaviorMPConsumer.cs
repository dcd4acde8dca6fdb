// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>A block driven by a mechanical network: told when it joins or leaves one, turning at the network's speed.</summary>
    public class BEBehaviorMPConsumer : BEBehaviorMPBase
    {
        public System.Action OnConnected;
        public System.Action OnDisconnected;

        public BEBehaviorMPConsumer(BlockEntity blockentity) : base(blockentity) { }

        /// <summary>The speed the block turns at: the network's, geared.</summary>
        public float TrueSpeed => (Network?.Speed ?? 0) * GearedRatio;

        /// <summary>The angle the block has turned to (the stand-in's networks don't turn over time).</summary>
        public float AngleRad { get; set; }

        public override void JoinNetwork(MechanicalNetwork network)
        {
            var had = Network != null;
            base.JoinNetwork(network);
            if (network != null && !had) OnConnected?.Invoke();
            else if (network == null && had) OnDisconnected?.Invoke();
        }
    }
}
