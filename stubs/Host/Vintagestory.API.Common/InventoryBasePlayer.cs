// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An inventory owned by one player; its instance id is the player's uid.</summary>
    public abstract class InventoryBasePlayer : InventoryBase
    {
        protected InventoryBasePlayer(string className, string playerUID, ICoreAPI api) : base(className, playerUID, api) { this.playerUID = playerUID; }
        protected InventoryBasePlayer(string inventoryID, ICoreAPI api) : base(inventoryID, api) { }
        /// <summary>The owner's uid (the instance id unless set otherwise).</summary>
        protected string playerUID;
        /// <summary>The owning player (by playerUID, else the instance id); null while the inventory has no world.</summary>
        public IPlayer Player => Api?.World?.PlayerByUid(playerUID ?? instanceID);
    }
}
