// Stand-in for the host game's API.
namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>Connected mechanical power blocks turning together at one speed.</summary>
    public class MechanicalNetwork
    {
        public float Speed { get; set; }
        /// <summary>The speed the client shows.</summary>
        public float clientSpeed;
    }
}
