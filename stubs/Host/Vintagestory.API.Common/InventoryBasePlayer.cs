// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An inventory owned by one player; its instance id is the player's uid.</summary>
    public abstract class InventoryBasePlayer : InventoryBase
    {
        protected InventoryBasePlayer(string className, string playerUID, ICoreAPI api) : base(className, playerUID, api) { }
        protected InventoryBasePlayer(string inventoryID, ICoreAPI api) : base(inventoryID, api) { }
        /// <summary>The owning player (by the instance id, the player's uid); null while the inventory has no world.</summary>
        public IPlayer Player => Api?.World?.PlayerByUid(instanceID);
    }
}
