/*
 * Same consume-and-open flow as the heart item, but the dialog opened is GuiDialogMansus. Sneak
 * plus right-click plays a sound and opens it on the client and empties the slot; otherwise the
 * base interaction runs.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Esoterica
{
    public class ItemSubsaEsotericaMoth : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (byEntity is EntityPlayer eventPlayer && eventPlayer.Controls.Sneak)
            {
                // client-side - play sound and open dialog
                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    // If the API is not a client API, the method returns before the slot is
                    // emptied.
                    var capi = byEntity.Api as ICoreClientAPI;
                    if (capi == null) return;

                    // Play Sound
                    capi.World.PlaySoundAt(new AssetLocation("esoterica:sounds/dreambad"), byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, eventPlayer.Player, false, 16f, 1f);

                    var dialog = new Esoterica.GuiDialogMansus(capi);
                    dialog.TryOpen();
                }

                // Setting Itemstack to null empties the whole slot, not one item of a stack, on
                // whichever side runs this.
                slot.Itemstack = null;
                slot.MarkDirty();
                // Errors from broadcasting the hotbar are swallowed, so the interaction still ends
                // with PreventDefault.
                try
                {
                    if (eventPlayer.Player.InventoryManager != null)
                    {
                        eventPlayer.Player.InventoryManager.BroadcastHotbarSlot();
                    }
                }
                catch { }

                handHandling = EnumHandHandling.PreventDefault;
                return;
            }

            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
        }
    }
}
