/*
 * Base item with an ownership rule for soulbound stacks: a stack flagged as bound and carrying an
 * owner player ID may only be used by that player. The check reads two stack attributes and, on
 * the client, asks the network channel to show a refusal message. Its tooltip and interact-start
 * simply defer to the base item.
 */
using System.Text;
using dravolor.src.system;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;

namespace dravolor.src.common.item
{
    public class ItemSoulboundRM : Item
    {
        /// <summary>
        /// Stack attribute key for the boolean flag that marks a stack as bound.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";

        /// <summary>
        /// Stack attribute key for the UID of the player the stack is bound to.
        /// </summary>
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        public static string NAME { get; } = "ItemSoulboundRM";

        public ItemSoulboundRM()
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }

        #region CategoryMethods

        /// <summary>
        /// Checks if the method caller is a player and that the player can use the item or not.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="entityIn"></param>
        /// <returns></returns>
        protected bool CheckIfPlayerCanUseSoulboundItem(ItemSlot slot, Entity entityIn)
        {
            // Returns false only when all of these hold: the entity is a player, the slot is
            // filled, both attributes exist, the bound flag is true, and the stored UID differs
            // from the player's UID. Non-players, empty slots, unbound stacks and stacks missing
            // either attribute all return true.
            if (entityIn is EntityPlayer)
            {
                EntityPlayer byPlayer = (EntityPlayer)entityIn;

                if (!slot.Empty && slot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) && slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                {
                    if (slot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly, false))
                    {
                        if (!byPlayer.PlayerUID.Equals(slot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly, null)))
                        {
                            // Only the client sends the refusal message, as a
                            // PCSendMessageToPlayer packet carrying the message key; the server
                            // gets the same false result silently.
                            if (byPlayer.World.Side == EnumAppSide.Client)
                            {
                                NetworkHandlerRM.clientChannel.SendPacket(
                                    new PCSendMessageToPlayer()
                                    {
                                        inputMessage = "msg-soulbound-thisitemissouldboundtoanotherplayer"
                                    });
                            }

                            return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
