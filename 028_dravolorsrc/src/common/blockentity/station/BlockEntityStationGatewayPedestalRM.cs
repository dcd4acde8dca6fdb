/*
 * The gateway pedestal: holds the gateway keystone in its single slot and is linked to one
 * gateway core by the leyline resonator. The keystone carries the gateway's name, its locks and
 * the chosen destination, which the gateway dialog opened here writes through the keystone
 * destination packet. The core reads the keystone from this pedestal.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src.client.dialog.stations;
using dravolor.src.common.item;
using dravolor.src.common.slot.nexus;

namespace dravolor.src.common.blockentity.station
{
    public class BlockEntityStationGatewayPedestalRM : BEMSEssenceConsumerRM
    {
        public static string NAME { get; } = "BlockEntityStationGatewayPedestalRM";

        public int SlotKeystone = 0;
        public override string InventoryClassName => "StationGatewayPedestalContents";
        public virtual string DialogTitle => Lang.Get("dravolor:gui-dialog-gatewaypedestal-title");

        /// <summary>
        /// The linked gateway core, or null while unlinked.
        /// </summary>
        public Vec3i ConnectedGatewayCorePos { get; set; }

        /// <summary>
        /// The facing set on placement, snapped to a quarter turn.
        /// </summary>
        public float MeshAngleRad { get; set; }
        public int[] UsableSlots => new int[] { SlotKeystone };

        public BlockEntityStationGatewayPedestalRM() : base()
        {
            MaxSlots = 1;
            inventory = new InventoryGeneric(MaxSlots, null, null, (id, self) => id == SlotKeystone ? new ItemSlotGatewayKeystone(self) : new ItemSlot(self));
            inventory.SlotModified += slot => MarkDirty(true);
        }

        /// <summary>
        /// Opens the gateway dialog with the keystone slot; a held resonator or casting tool is
        /// left to its own interaction.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                return false;
            }
            CollectibleObject held = byPlayer.Entity.RightHandItemSlot?.Itemstack?.Collectible;
            if (held is ItemToolResonatorRM) return false;
            if (Api.Side == EnumAppSide.Client)
            {
                toggleInventoryDialogClient(byPlayer, () =>
                {
                    SyncedTreeAttribute attributes = new SyncedTreeAttribute();
                    return new GuiDialogStationGatewaySystemRM(DialogTitle, byPlayer.Entity, this, inventory, Pos, attributes, capi);
                });
            }
            else
            {
                byPlayer.InventoryManager?.OpenInventory(inventory);
            }
            return true;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("meshAngleRad", MeshAngleRad);
            tree.RemoveAttribute("blockentity-gatewaypedestal-connectedcore_rmX");
            if (ConnectedGatewayCorePos != null) tree.SetVec3i("blockentity-gatewaypedestal-connectedcore_rm", ConnectedGatewayCorePos);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);
            ConnectedGatewayCorePos = tree.GetVec3i("blockentity-gatewaypedestal-connectedcore_rm");
        }

        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            base.OnBlockBroken(byPlayer);
            DropContents(Pos.ToVec3d().Add(0.5, 0.5, 0.5));
        }
    }
}
