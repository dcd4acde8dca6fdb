using System.Text;
using dravolor.src.system;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.item;

//this is for assigning items to players, they cannot sell it to other players or do anything really, but have the technical functionality to do so
public class ItemSoulboundRM : Item
{
    public static string NAME { get; } = nameof(ItemSoulboundRM);

    /// <summary>
    /// Text only, for the item attribute.
    /// </summary>
    protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
    /// <summary>
    /// Text only, for the item, for storing the playerID
    /// </summary>
    protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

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

    /// <summary>
    /// Checks if player is soulbound to item.
    /// </summary>
    /// <param name="slot">item</param>
    /// <param name="entityIn">player</param>
    /// <returns>bool</returns>
    protected bool CheckIfPlayerCanUseSoulboundItem(ItemSlot slot, Entity entityIn)
    {
        if (entityIn as EntityPlayer is { } player)
        {
            if (!slot.Empty)
            {
                if (slot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) &&
                    slot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
                {
                    if (slot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly)) //is soulbound
                    {
                        if (!player.PlayerUID.Equals(slot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly))) //soulbound to someone else
                        {
                            // The refusal message goes through the client channel, so it is only
                            // sent when this runs on the client.
                            if (player.World.Side == EnumAppSide.Client)
                            {
                                NetworkHandlerRM.clientChannel.SendPacket<PCSendMessageToPlayer>(new PCSendMessageToPlayer { inputMessage = "msg-soulbound-thisitemissouldboundtoanotherplayer" });
                            }

                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }
}
