// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    /// <summary>A player as the stand-in client sees it.</summary>
    public class ClientPlayer : IClientPlayer
    {
        public string PlayerUID { get; set; }
        public string PlayerName { get; set; }
        EntityPlayer entity;
        /// <summary>The player's entity; its controls are the ones WorldData.EntityControls reads, as on the host.</summary>
        public EntityPlayer Entity { get => entity; set { entity = value; if (value != null) World.EntityControls = value.Controls; } }
        public int ClientId { get; set; }
        public string[] Privileges { get; set; } = new string[0];
        public bool HasPrivilege(string privilegeCode) => System.Array.IndexOf(Privileges, privilegeCode) >= 0;
        public WorldPlayerData World { get; } = new WorldPlayerData();
        public IWorldPlayerData WorldData => World;
        public PlayerInventoryManager Inventory { get; set; }
        public IPlayerInventoryManager InventoryManager => Inventory;
        public string RoleCode { get; set; }
        public BlockSelection CurrentBlockSelection { get; set; }
        public PlayerGroupMembership[] Groups { get; set; } = new PlayerGroupMembership[0];
        public EntitySelection CurrentEntitySelection { get; set; }
        public float CameraPitch { get; set; }
        public float CameraYaw { get; set; }
        public EnumCameraMode CameraMode { get; set; }
        public readonly List<string> Notifications = new List<string>();
        /// <summary>
        /// The message is only kept in Notifications and shown nowhere, unlike the host client,
        /// which prints it in the chat.
        /// </summary>
        public void ShowChatNotification(string message) => Notifications.Add(message);
        /// <summary>
        /// An empty body: no first-person animation starts here, unlike the host client.
        /// </summary>
        public void TriggerFpAnimation(EnumHandInteract anim) { }
    }
}
