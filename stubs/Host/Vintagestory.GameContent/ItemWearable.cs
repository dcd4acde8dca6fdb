// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A piece of clothing or armour a player can wear.</summary>
    public class ItemWearable : Item
    {
        /// <summary>The armour's protection, read from its "protectionModifiers" attribute.</summary>
        public ProtectionModifiers ProtectionModifiers => Attributes?["protectionModifiers"].AsObject<ProtectionModifiers>(null);
    }
}
