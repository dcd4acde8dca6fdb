/*
 * Gives the companion a slotted inventory that is opened by right click and can be locked to its
 * guarded player with a padlock. The inventory is saved into the watched attribute harvestableInv
 * on every server-side slot change and read back on Initialize. On the client, a right click opens
 * a dialog and sends OpenInventory; closing it sends CloseInventory. The server answers both by
 * flipping isStorageOpenServer on the companion, which starts and stops the storage AI task. The
 * lock state sits in a watched attribute, so clients see it in the info text, and it is cleared
 * when the companion dies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using CraftableCompanion;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Common;
using Vintagestory.GameContent;

namespace CraftableCompanion
{
    /// <summary>
    /// Gives the companion a storage inventory that is opened with a right click
    /// and can be locked to its owner with a padlock.
    /// </summary>
    public class EntityBehaviorCraftableOpenableContainer : EntityBehavior
    {
        /// <summary>
        /// Created in Initialize; every other member assumes Initialize has already run.
        /// </summary>
        protected InventoryGeneric inv;
        /// <summary>
        /// Client-only dialog; while it is non-null, further right clicks open nothing new.
        /// </summary>
        protected GuiDialogCreatureContents dlg;

        public EntityBehaviorCraftableOpenableContainer(Entity entity) : base(entity)
        {
        }

        /// <summary>
        /// Stored in WatchedAttributes so the flag is synced to clients and saved with the entity;
        /// it defaults to false when missing.
        /// </summary>
        public bool IsLockedToOwner
        {
            get { return entity.WatchedAttributes.GetBool("isLockedToOwner", false); }
            set { entity.WatchedAttributes.SetBool("isLockedToOwner", value); }
        }

        #region Events

        private void Inv_SlotModified(int slotid)
        {
            // Re-serializes the whole inventory rather than the one slot, so harvestableInv always
            // holds a complete copy for Initialize to load.
            TreeAttribute tree = new TreeAttribute();
            inv.ToTreeAttributes(tree);
            entity.WatchedAttributes["harvestableInv"] = tree;
            entity.WatchedAttributes.MarkPathDirty("harvestableInv");
        }

        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            // Slot count defaults to 12 when quantitySlots is absent; an entity with id 42 gets
            // the inventory id "contents-42".
            inv = new InventoryGeneric(typeAttributes["quantitySlots"].AsInt(12), ("contents-" + entity.EntityId), entity.Api, null);
            TreeAttribute tree = entity.WatchedAttributes["harvestableInv"] as TreeAttribute;
            // A new companion has no saved tree and starts empty.
            if (tree != null) {inv.FromTreeAttributes(tree);}
            inv.PutLocked = false;

            // Only the server subscribes, so only server changes are written back into the watched
            // attribute and synced out.
            if (entity.World.Side == EnumAppSide.Server)
            {
                inv.SlotModified += Inv_SlotModified;
            }

            base.Initialize(properties, typeAttributes);
        }

        #region Interaction

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            // Only players can interact; their UID is compared with guardedPlayerUid below for the
            // lock and for toggling it.
            if (!(byEntity is EntityPlayer playerAttacker)) return;
            var attackerUID = playerAttacker.PlayerUID;
            var guardOwnerUID = this.entity.WatchedAttributes.GetString("guardedPlayerUid", null);

            // With a backpack slot, this only goes on when sprinting and either holding something
            // or when the companion is dead; any other click with such a slot is ignored here.
            if (itemslot.Inventory is InventoryPlayerBackpacks && (!byEntity.Controls.Sprint || (itemslot.Empty && entity.Alive))) return;

            // You can apply the padlock to your locks!
            if (!itemslot.Empty && itemslot.Itemstack != null && itemslot.Itemstack.Collectible.Code.Path.Contains("padlock-"))
            {
                var playerWielder = (byEntity as EntityPlayer)?.Player;
                if (playerWielder == null) return;
                // The cooldown stops one click from toggling the lock several times.
                if (CooldownHelper.IsOnCooldown(playerWielder)) return;
                // Only the guarded player can toggle the lock, but any padlock click is consumed,
                // so others can't open storage with a padlock in hand.
                if (guardOwnerUID == attackerUID)
                {
                    IsLockedToOwner = !IsLockedToOwner;
                    this.entity.World.PlaySoundAt(new AssetLocation("craftablecompanion:sounds/locktoggle"), this.entity, null, true , 32f);
                }
                handled = EnumHandling.PreventDefault;
                return;
            }

            // The user must be close by (squared distance of at most 6).
            bool server = (byEntity.World.Side == EnumAppSide.Server && byEntity.Pos.SquareDistanceTo(this.entity.Pos) <= 6.0f);
            // Same distance check as the line above, split by side so both sides reach the same
            // branch.
            bool client = (byEntity.World.Side == EnumAppSide.Client && byEntity.Pos.SquareDistanceTo(this.entity.Pos) <= 6.0f);

            // Sneak is excluded, so shift-right-click falls through to other handlers.
            if ((server || client) && byEntity.Controls.RightMouseDown && !byEntity.Controls.Sneak)
            {
                if (IsLockedToOwner)
                { // Is this the owner of the crafted companion unit?
                    // A missing guardedPlayerUid is null and never equals a player UID, so a
                    // locked companion with no guard refuses every player.
                    if (guardOwnerUID != attackerUID)
                    {
                        (byEntity.World.Api as ICoreClientAPI)?.TriggerIngameError(this, "notownerstorage", Lang.Get("craftablecompanion:notownerstorage"));
                        handled = EnumHandling.PreventDefault;
                        return;
                    }    
                }
                IPlayer player = entity.World.PlayerByUid(attackerUID);
                // Runs on both sides; the client additionally builds the dialog below.
                player.InventoryManager.OpenInventory(inv);
                // Show the GUI on the client
                if (entity.World.Side == EnumAppSide.Client)
                {
                    // A dialog that is already open is left as it is.
                    if (dlg == null)
                    {
                        dlg = new GuiDialogCreatureContents(inv, entity as EntityAgent, entity.Api as ICoreClientAPI, Lang.Get("craftablecompanion:companionstorage"));
                        // Only a successfully opened dialog tells the server, which then marks the
                        // storage as open.
                        if (dlg.TryOpen())
                        {
                            (entity.World.Api as ICoreClientAPI).Network.SendPacketClient(inv.Open(player));
                        (entity.Api as ICoreClientAPI).Network.SendEntityPacket(entity.EntityId, (int)MyPackets.OpenInventory);
                        }
                        else
                        {
                            // A failed open is discarded so that the next click can try again.
                            dlg.Dispose();
                            dlg = null;
                            return;
                        }
                        // Closing clears dlg and sends CloseInventory, which makes the server
                        // clear isStorageOpenServer and ends the storage AI task.
                        dlg.OnClosed += delegate ()
                        {
                            dlg.Dispose();
                            dlg = null;
                            ICoreClientAPI capi = entity.Api as ICoreClientAPI;
                            (entity.Api as ICoreClientAPI).Network.SendEntityPacket(entity.EntityId, (int)MyPackets.CloseInventory);
                        };
                    }
                }
            }
        }

        public override void OnReceivedClientPacket(IServerPlayer player, int packetid, byte[] data, ref EnumHandling handled)
        {
            // Any id below 1000 is standard inventory traffic and is given to the inventory's
            // network handler; it never reaches the MyPackets checks below.
            if (packetid < 1000)
            {
                inv.InvNetworkUtil.HandleClientPacket(player, packetid, data);
                handled = EnumHandling.PreventSubsequent;
                return;
            }
            if (packetid == (int)MyPackets.WantInvetory)
            {
                // Repeats the client-side lock rule on the server, so a request from a non-owner
                // is dropped.
                if (IsLockedToOwner && player.PlayerUID != entity.WatchedAttributes.GetString("guardedPlayerUid", null)) return;
                // Same squared-distance limit of 6 as the right-click path; a player without an
                // entity is also refused.
                if (player.Entity == null || player.Entity.Pos.SquareDistanceTo(entity.Pos) > 6.0f) return;
                player.InventoryManager.OpenInventory(inv);
            }
            if (packetid == (int)MyPackets.OpenInventory)
            {
                EntityCraftableCompanion? behav = this.entity as EntityCraftableCompanion;
                if (behav == null) return;
                // This flag is what the storage AI task starts on; the reply byte 1 reports the
                // connection to the requesting client.
                behav.isStorageOpenServer = true;
                (entity.Api as ICoreServerAPI).Network.SendEntityPacket(player, entity.EntityId, (int)MyPackets.StorageConnected, new byte[] { 1 });
                handled = EnumHandling.PreventDefault;
            }
            if (packetid == (int)MyPackets.CloseInventory)
            {
                EntityCraftableCompanion? behav = this.entity as EntityCraftableCompanion;
                if (behav == null) return;
                // Clearing the flag ends the storage AI task and lets the abandoned task's
                // conditions apply again; the reply byte is 0.
                behav.isStorageOpenServer = false;
                (entity.Api as ICoreServerAPI).Network.SendEntityPacket(player, entity.EntityId, (int)MyPackets.StorageConnected, new byte[1] {0});
                handled = EnumHandling.PreventDefault;
            }            
        }

        WorldInteraction[]? interactions;

        public override WorldInteraction[]? GetInteractionHelp(IClientWorldAccessor world, EntitySelection es, IClientPlayer player, ref EnumHandling handled)
        {
            // The help array is built once per API under this cache key and shared by every entity
            // with this behavior.
            interactions = ObjectCacheUtil.GetOrCreate(world.Api, "entityContainerInteractions", () =>
                new WorldInteraction[]
                {
                    new WorldInteraction()
                    {
                        ActionLangCode = Lang.Get("craftablecompanion:accessstorage"),
                        MouseButton = EnumMouseButton.Right
                    }
                }
            );
            return interactions;
        }

        public override void GetInfoText(StringBuilder infotext)
        {
            base.GetInfoText(infotext);
            // Reads the synced attribute, so the text is correct on the client too.
            if (IsLockedToOwner)
            {
                infotext.AppendLine(Lang.Get("craftablecompanion:lockedtoowner"));
            }
            else
            {
                infotext.AppendLine(Lang.Get("craftablecompanion:notlockedtoowner"));
            }
            
        }

        #endregion

        #endregion

        public override void OnGameTick(float deltaTime)
        {
            base.OnGameTick(deltaTime);
            ICoreAPI api = entity.World.Api;

            // A dead companion loses its lock, so once it is dead its storage is no longer limited
            // to the owner.
            if ((!entity.Alive) && IsLockedToOwner) IsLockedToOwner = false;            
        }

        public override string PropertyName() => "craftablecompanionopenablecontainer";
    }
}
