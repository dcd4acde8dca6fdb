// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>One owned creature: its entity id and ownership group.</summary>
    public class EntityOwnership
    {
        public long EntityId;
        public string Group;
    }
}
