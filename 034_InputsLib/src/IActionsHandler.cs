/*
 * Contract for a handler tied to one item id, with hooks for selection and deselection per hand,
 * and for registration on the client.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace InputsLib;

public interface IActionsHandler
{
    public int ItemId { get; }

    public void OnSelected(ItemSlot slot, EntityPlayer player, bool mainHand);

    public void OnDeselected(EntityPlayer player, bool mainHand);

    public void OnRegistered(ActionsManagerPlayerBehavior behavior, ICoreClientAPI api);
}
