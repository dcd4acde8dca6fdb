// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Turns an entity's head on top of its animations.</summary>
    public interface IHeadController
    {
        float PitchOffset { get; set; }
        float YawOffset { get; set; }
    }
}
