// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Where a gear shape's element is attached on the entity's shape.</summary>
    public class StepParentElementTo
    {
        public string ElementName;
    }
}
