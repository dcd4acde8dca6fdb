/*
 * Opens a guidebook main-menu dialog when a player right-clicks with this item on the client, and
 * triggers a magical achievement unlock whenever the item is collected. The item instance keeps at
 * most one dialog, and each new open disposes the previous one first.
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
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.common.item
{
    public class ItemGuidebookRM : Item
    {
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        public static string NAME { get; } = "ItemGuidebookRM";

        /// <summary>
        /// The currently open guidebook dialog for this item type; it is replaced each time the
        /// book is opened.
        /// </summary>
        private GuiDialog dlg;

        public ItemGuidebookRM() { }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// The base handler runs first. Only the first event of a press is acted on, and non-player
        /// entities get NotHandled. For players, handling keeps the value the base handler set.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(itemslot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            if (!firstEvent)
                return;

            if (byEntity == null)
                return;

            if (byEntity is EntityPlayer player)
            {
                OpenDialogSpellSelect(player);
            }
            else
                handling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Passes the collecting entity to the helper with the riftbloom-harvest achievement key on
        /// every collection; it does not check whether the entity is a player.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementharvestriftbloom.ToString(), true);
        }

        #region GuiDialog

        private void OpenDialogSpellSelect(EntityPlayer byEntity)
        {
            IPlayer byPlayer = byEntity.World.PlayerByUid(byEntity.PlayerUID);

            // The dialog exists only on the client; on the server this method does nothing.
            if (api.Side == EnumAppSide.Client)
            {
                ICoreClientAPI capi = api as ICoreClientAPI;

                // Disposing the earlier dialog before creating a new one keeps repeated
                // right-clicks from stacking open windows.
                dlg?.Dispose();

                // The dialog receives a fresh one-item stack of this item, not the stack in the
                // player's hand.
                ItemStack stack = new(this);

                stack.StackSize = 1;

                dlg = new GuiDialogGuidebookMainMenuRM(
                    stack,
                    Lang.Get("dravolor:item-guidebook-beginner"),
                    capi
                );

                dlg.TryOpen();
            }
        }

        #endregion GuiDialog
    }
}
