// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>How a creature moves when it looks for a path.</summary>
    public enum EnumAICreatureType { Default, LandCreature, Humanoid, HeightLimit, Climber }
}
