// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>An item transform the transform editor can edit: its title and the item attribute it is kept in.</summary>
    public class TransformConfig
    {
        public string Title;
        public string AttributeName;
    }
}
