/*
 * Gives a companion entity an 18-slot inventory whose first three slots are two hand slots and a
 * core slot. A player holding shift opens it only if they own the companion and are close enough.
 * On the client, a fallback dialog is built and the open packet is sent to the server. The server
 * accepts inventory packets only from the owner, and on every slot change it passes the owner and
 * companion to CompanionManagerRM to save. Helpers let other code drop the contents, or save and
 * restore them as tree attributes.
 */
using dravolor.src.client.dialog.entities.companions;
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion;
using dravolor.src.common.slot.sanctum;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;

namespace dravolor.src.common.entitybehavior.companion;

public class EntityBehaviorCompanionInventoryRM(Entity entity) : EntityBehaviorContainer(entity) {
    public static string NAME { get; } = nameof(EntityBehaviorCompanionInventoryRM);

    // The companions inventory.
    private InventoryGeneric CompanionInventory;

    // Fallback UI...
    // If we can't use their entity.gui for whatever reason.
    // You know, like a blocked VelocityBehaviour.
    private GuiDialogCompanionInventoryRM? dialog = null;

    // entity.GetInteractionHelp is fantastic.
    // I just love it.
    private WorldInteraction[]? CompanionInventoryInteractions = null;

    public override Vintagestory.API.Common.InventoryBase Inventory {
        get => CompanionInventory;
    }

    public override string InventoryClassName {
        get => "companioninventory_rm";
    }

    public override void Initialize(EntityProperties properties, JsonObject attributes) {
        // The id joins the class name with the entity id, so each companion's inventory has its
        // own id. Slot ids 0, 1 and 2 get the right hand, left hand and core slots, and ids 3 to
        // 17 are plain slots.
        CompanionInventory = new InventoryGeneric(18, InventoryClassName + "-" + entity.EntityId, entity.Api,
            onNewSlot: (id, self) => {
                return id switch {
                    0 => new ItemSlotRightHandRM(self),
                    1 => new ItemSlotLeftHandRM(self),
                    2 => new ItemSlotAnimusCoreRM(self),
                    _ => new ItemSlot(self)
                };
            });
        // This handler is removed again in OnEntityDespawn.
        CompanionInventory.SlotModified += OnCompanionInventorySlotModified;

        // The inventory is built before base.Initialize, so Inventory already returns it when the
        // base class runs.
        base.Initialize(properties, attributes);
    }

    public override string PropertyName() => NAME;

    public override WorldInteraction[]? GetInteractionHelp(IClientWorldAccessor world,
        EntitySelection entitySelection,
        IClientPlayer player, ref EnumHandling handled) {
        // For now, we don't know what we want to share here.
        return null;
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemSlot, Vec3d hitPosition,
        EnumInteractMode mode, ref EnumHandling handled) {
        // We only want to open our block instead of interacting with the creature.
        // spellcasting and weapons are better for that anyways.
        if (!byEntity.Controls.ShiftKey) return;

        // Only the owning player gets past these checks; any other interaction returns unhandled.
        if (entity is not EntityCompanionRM entityCompanion) return;
        if (byEntity is not EntityPlayer byEntityPlayer) return;
        if (entityCompanion.OwnerPlayerUID != byEntityPlayer.PlayerUID) return;

        // These are squared distances: 5.0 allows about 2.24 blocks on the client and 14.0 about
        // 3.74 blocks on the server. The server limit is wider, so an open the client allowed is
        // not refused because positions differ slightly.
        var distSq = byEntity.Pos.SquareDistanceTo(entity.Pos);

        if (byEntity.World.Side == EnumAppSide.Client && distSq > 5.0) return;
        if (byEntity.World.Side == EnumAppSide.Server && distSq > 14.0) return;

        var byPlayer = entity.World.PlayerByUid(byEntityPlayer.PlayerUID);
        if (byPlayer is null) return;

        // The inventory is opened on both sides, but the dialog below is built only on the client.
        byPlayer.InventoryManager.OpenInventory(CompanionInventory);

        // An existing dialog is not rebuilt. Closing it clears the field, so the next interaction
        // creates a new one.
        if (entity.World.Side == EnumAppSide.Client && dialog == null) {
            if (entity.Api is not ICoreClientAPI capi) return;

            dialog = new GuiDialogCompanionInventoryRM(CompanionInventory, entityCompanion, capi);
            if (dialog.TryOpen()) {
                // The packet returned by Open tells the server to open the same inventory for this
                // player.
                capi.Network.SendPacketClient(CompanionInventory.Open(byPlayer));

                dialog.OnClosed += () => {
                    dialog.Dispose();
                    dialog = null;
                };
            } else {
                dialog.Dispose();
                dialog = null;
            }
        }

        // Marked handled so later behaviors skip this interaction.
        handled = EnumHandling.PreventSubsequent;
    }

    public override void OnReceivedClientPacket(IServerPlayer player, int packetID, byte[] data,
        ref EnumHandling handled) {
        if (entity is not EntityCompanionRM entityCompanion) return;

        // A packet from a non-owner is answered with a rollback so that client undoes its change.
        if (!entityCompanion.IsOwnedBy(player)) {
            CompanionInventory.InvNetworkUtil.SendInventoryRollback(player, packetID, data);
            return;
        }

        // These packets are for opening inventories and doing inventory work.
        if (packetID < 1000) {
            // Marking it handled keeps later behaviors from processing the same packet.
            CompanionInventory.InvNetworkUtil.HandleClientPacket(player, packetID, data);
            handled = EnumHandling.PreventSubsequent;
            return;
        }

        // external
        /* 1012 opens inventories. */
        if (packetID == 1012) {
            // Unlike the lower ids, this packet is not marked handled.
            player.InventoryManager.OpenInventory(CompanionInventory);
            return;
        }
    }

    public override void OnEntityDespawn(EntityDespawnData despawn) {
        if (CompanionInventory != null) {
            // The slot handler is unhooked so it stops firing for the despawned companion.
            CompanionInventory.SlotModified -= OnCompanionInventorySlotModified;
        }

        base.OnEntityDespawn(despawn);
    }

    private void OnCompanionInventorySlotModified(int slotId) {
        // We save inside the inventory, not the slots.
        if (entity.Api.Side != EnumAppSide.Server || entity is not EntityCompanionRM companion) return;

        var owner = companion.GetOwner();
        if (owner is null) return;

        // a bit weird that we can just do it here like this, but it is smart.
        CompanionManagerRM.SaveCompanionInventory(owner, companion);
    }

    public InventoryGeneric GetCompanionInventory() {
        return CompanionInventory;
    }

    public bool HasInventory() => CompanionInventory != null;

    public void DropAllContents() {
        // Only drop on side server.
        if (entity.Api.Side != EnumAppSide.Server) return;
        // A missing or empty inventory drops nothing.
        if (CompanionInventory == null || CompanionInventory.Empty) return;

        // Items drop half a block above the companion's position.
        CompanionInventory.DropAll(entity.Pos.XYZ.AddCopy(0, 0.5, 0));
    }

    public TreeAttribute SaveInventoryToTree() {
        var tree = new TreeAttribute();
        // A missing inventory gives an empty tree, never null.
        if (CompanionInventory == null) return tree;

        CompanionInventory.ToTreeAttributes(tree);

        return tree;
    }

    public void RestoreInventoryFromTree(TreeAttribute inventoryTree) {
        // Clients and null input change nothing.
        if (entity.Api.Side != EnumAppSide.Server || CompanionInventory == null || inventoryTree == null) return;

        CompanionInventory.FromTreeAttributes(inventoryTree);

        for (var i = 0; i < CompanionInventory.Count; i++) {
            // Every slot is marked dirty, not just the changed ones, so all restored contents are
            // synced.
            CompanionInventory.MarkSlotDirty(i);
        }

        // We've updated the inventory and any potential visual updates will persist without this update.
        entity.MarkShapeModified();
    }
}
