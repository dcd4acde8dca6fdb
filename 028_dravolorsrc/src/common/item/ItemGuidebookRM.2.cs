/*
 * Opens the guidebook main menu dialog when a player starts interacting with the held item, and
 * reports an achievement trigger when the item is collected. Only the first event of a press is
 * acted on. Non-player holders get the interaction marked as not handled. The dialog is built and
 * shown only on the client, and any previous dialog held in the field is disposed first.
 */
using System.Text;
using dravolor.src.client.dialog.guidebook;
using dravolor.src.system;
using dravolor.src.system.enums;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item;
/// <summary>
/// Item class specifically for guidebook items.
/// </summary>
public class ItemGuidebookRM : Item
{
    public static string NAME { get; } = nameof(ItemGuidebookRM);

    /// <summary>
    /// Text only, for character attribute if magic has been unlocked.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    /// <summary>
    /// Gui Dialog.
    /// </summary>
    private GuiDialog dlg;

    public ItemGuidebookRM()
    {
    }


    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // The base handler runs first, so its handling value stands unless a non-player holder
        // resets it below.
        base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        if (!firstEvent)
        {
            return;
        }

        if (byEntity == null)
        {
            return;
        }

        // For players, handling keeps whatever value the base call set.
        if (byEntity as EntityPlayer is { } player)
        {
            OpenDialogSpellSelect(player);
        }
        else
        {
            handling = EnumHandHandling.NotHandled;
        }
    }

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // The trigger name comes from the enum member's ToString, passed together with the world
        // and collecting entity.
        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementharvestriftbloom.ToString(), true);
    }

    /// <summary>
    /// Opens the dialog.
    /// </summary>
    /// <param name="byEntity"></param>
    private void OpenDialogSpellSelect(EntityPlayer byEntity)
    {
        IPlayer player = byEntity.World.PlayerByUid(byEntity.PlayerUID);

        if (api.Side == EnumAppSide.Client)
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // Disposes the dialog from an earlier use, so this item keeps at most one dialog in
            // its field.
            dlg?.Dispose();

            // The dialog receives a fresh stack of one of this item, not the stack in the player's
            // slot, so attributes on the held stack are not passed on.
            ItemStack stack = new ItemStack(this, 1);
            dlg = new GuiDialogGuidebookMainMenuRM(stack, Lang.Get("dravolor:item-guidebook-beginner"), capi);
            dlg.TryOpen();
        }
    }
}
