/*
 * Server-side handler for the "mansusinteract" network channel. When a client sends a
 * MansusInteractPacket, the handler may remove a block, take a temporal gear from the sender's
 * inventory, and then grant the item named in the packet. StartServerSide registers the channel
 * and handler, so it must run before any packet can be handled. It also stores the API in sapi,
 * which both the handler and FindTemporalGearSlot depend on. OnMansusInteract runs its three steps
 * in order, and a failed gear payment ends it before any item is given.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using System.Reflection.Metadata;
using System.Runtime.ConstrainedExecution;
using System.ComponentModel.Design;
using Vintagestory.GameContent;
using System.Net.Mail;
using Cairo;

namespace Esoterica
{
    public class EsotericaServer : ModSystem
    {
        private ICoreServerAPI sapi;
        private const string ChannelName = "mansusinteract";

        /// <summary>
        /// Returning false on the client keeps StartServerSide from running there, so the packet
        /// handler exists only on the server.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Server;
        }
        
        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            // The packet type is registered on the channel before the handler for that type is
            // attached.
            api.Network.RegisterChannel(ChannelName)
                .RegisterMessageType<MansusInteractPacket>()
                .SetMessageHandler<MansusInteractPacket>(OnMansusInteract);
        }
        
        private void OnMansusInteract(IServerPlayer player, MansusInteractPacket packet)
        {
            // A null sender or packet is ignored with nothing changed.
            if (player == null || packet == null)
                return;
                
            // Handle block removal if block position is valid
            if (packet.PosX != 0 || packet.PosY != 0 || packet.PosZ != 0)
            {
                // The check above treats all-zero coordinates as "no block", so a request naming
                // 0,0,0 removes nothing.
                BlockPos blockPos = new BlockPos(packet.PosX, packet.PosY, packet.PosZ);
                // The eye position is the entity position plus its local eye offset, and reach is
                // measured from this point.
                Vec3d eyePos = player.Entity.Pos.XYZ.Add(player.Entity.LocalEyePos);
                // This is the unit cube filling the target block, running from its corner to that
                // corner plus one on each axis.
                Cuboidd blockBox = new Cuboidd(blockPos.X, blockPos.Y, blockPos.Z, blockPos.X + 1, blockPos.Y + 1, blockPos.Z + 1);
                // Removal needs two things: the nearest point of the cube must be within the
                // player's picking range, and the claim must allow build or break access. With a
                // range of 5, a block whose nearest face is 4.2 away passes, while 5.3 fails and
                // the block is skipped without a message.
                if (blockBox.ShortestDistanceFrom(eyePos) <= player.WorldData.PickingRange
                    && sapi.World.Claims.TryAccess(player, blockPos, EnumBlockAccessFlags.BuildOrBreak))
                {
                    // The target is replaced with block id 0, and MarkBlockDirty then flags the
                    // position so the change is sent out and redrawn.
                    sapi.World.BlockAccessor.SetBlock(0, blockPos);
                    sapi.World.BlockAccessor.MarkBlockDirty(blockPos);
                    
                    sapi.World.Logger.Debug($"Server: Consumed block at {blockPos}");
                }
            }
            
            // Handle gear consumption for Araneon interactions
            if (packet.Source?.StartsWith("araneon") == true && packet.ChosenItem?.Path?.Contains("gear-temporal") == true)
            {
                // Try to find and consume the temporal gear from the player's inventory
                ItemSlot gearSlot = null;
                
                // Check based on the source field
                if (packet.Source == "araneon-active")
                {
                    // Check active hand
                    gearSlot = player.InventoryManager.GetHotbarInventory()?[player.InventoryManager.ActiveHotbarSlotNumber];
                    sapi.World.Logger.Debug($"Server: Attempting to consume temporal gear from active hotbar slot");
                }
                else if (packet.Source == "araneon-offhand")
                {
                    // Check offhand
                    gearSlot = player.InventoryManager.GetOwnInventory("character")?[15];
                    // Index 15 of the character inventory is the slot this code treats as the
                    // offhand, and FindTemporalGearSlot checks the same index.
                    sapi.World.Logger.Debug($"Server: Attempting to consume temporal gear from offhand slot");
                }
                
                // Verify the slot contains the expected item before consuming
                if (gearSlot != null && gearSlot.Itemstack?.Collectible?.Code?.Path?.Contains("gear-temporal") == true)
                {
                    // Remove one temporal gear from the specified slot
                    gearSlot.TakeOut(1);
                    // After TakeOut removes one item from the stack, MarkDirty flags the slot as
                    // changed.
                    gearSlot.MarkDirty();
                    
                    // Force inventory sync to client
                    player.InventoryManager.BroadcastHotbarSlot();
                    
                    sapi.World.Logger.Debug($"Server: Successfully consumed temporal gear from player {player.PlayerName}");
                }
                else
                {
                    // This branch runs when the named slot is missing or holds no gear. That
                    // includes any araneon source other than "araneon-active" and
                    // "araneon-offhand", since those leave gearSlot null.
                    sapi.World.Logger.Warning($"Server: Could not find temporal gear in expected slot for player {player.PlayerName}");
                    
                    // Fallback: search all possible locations if the specific slot failed
                    ItemSlot fallbackSlot = FindTemporalGearSlot(player);
                    // Any non-null stack is accepted here because FindTemporalGearSlot only
                    // returns slots whose item path contains gear-temporal.
                    if (fallbackSlot?.Itemstack != null)
                    {
                        fallbackSlot.TakeOut(1);
                        fallbackSlot.MarkDirty();
                        sapi.World.Logger.Debug($"Server: Consumed temporal gear from fallback search for player {player.PlayerName}");
                    }
                    else
                    {
                        // No gear anywhere, so nothing is given for it.
                        return;
                    }
                }
            }
            
            // Give the chosen item from the altar table
            if (!string.IsNullOrEmpty(packet.ChosenItem?.Path))
            {
                // The item is looked up by the packet's asset location, and a null result means
                // nothing is given.
                Item item = sapi.World.GetItem(packet.ChosenItem);
                if (item != null)
                {
                    ItemStack itemStack = new ItemStack(item, 1);
                    // If the inventory cannot take the stack, it is dropped as an item entity at
                    // the player's position instead.
                    if (!player.InventoryManager.TryGiveItemstack(itemStack, false))
                    {
                        sapi.World.SpawnItemEntity(itemStack, player.Entity.Pos.XYZ);
                    }
                    
                    sapi.World.Logger.Debug($"Server: Gave {packet.ChosenItem} to player {player.PlayerName}");
                }
            }
        }
        /// <summary>
        /// Looks for a temporal gear in this order: every hotbar slot, then index 15 of the
        /// character inventory, then each backpack slot. The first match is returned, and null
        /// means no gear was found.
        /// </summary>
        private ItemSlot FindTemporalGearSlot(IServerPlayer player)
        {
            // First check hotbar for temporal gear
            for (int i = 0; i < player.InventoryManager.GetHotbarInventory().Count; i++)
            {
                ItemSlot slot = player.InventoryManager.GetHotbarInventory()[i];
                if (slot?.Itemstack?.Collectible?.Code?.Path?.Contains("gear-temporal") == true)
                {
                    return slot;
                }
            }
            
            // Check offhand in the character inventory
            IInventory charInv = player.InventoryManager.GetOwnInventory("character");
            // A player without a character or backpack inventory skips that stage instead of
            // failing.
            if (charInv != null)
            {
                ItemSlot offhand = charInv[15];
                if (offhand?.Itemstack?.Collectible?.Code?.Path?.Contains("gear-temporal") == true)
                {
                    return offhand;
                }
            }
            
            // Check backpack
            IInventory backpackInv = player.InventoryManager.GetOwnInventory("backpack");
            if (backpackInv != null)
            {
                foreach (ItemSlot slot in backpackInv)
                {
                    if (slot?.Itemstack?.Collectible?.Code?.Path?.Contains("gear-temporal") == true)
                    {
                        return slot;
                    }
                }
            }
            
            return null;
        }
    }
}
