/*
 * Adds a client-side tooltip line, gates held use behind the player's magic-unlocked watched
 * attribute, and reports an achievement trigger both when the item is crafted and when it is
 * collected. Held use with Ctrl and Shift runs the item's collectible behaviors directly and falls
 * back to starting to eat, while any other held use goes to the base item.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.resource;

public class ItemAbysiumRM : Item
{
    /// <summary>
    /// Watched-attribute key read from the using entity; a missing key and a false value both count
    /// as locked.
    /// </summary>
    protected string IsMagicUnlockedTextOnly
    {
        get { return "entitybehavior-player-ismagicunlocked_rm"; }
    }
    public static string NAME
    {
        get { return "ItemAbysiumRM"; }
    }

    public ItemAbysiumRM() : base() { }

    public override void GetHeldItemInfo(
    ItemSlot inSlot,
    StringBuilder dsc,
    IWorldAccessor world,
    bool withDebugInfo)
    {
        // The first code part selects the tooltip key, so an item whose code starts with X shows
        // dravolor:tooltip-item-X-1.
        string code = inSlot.Itemstack.Collectible.FirstCodePart(0);

        if (api.World.Side.IsClient())
        {
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{code}-1"));
        }

        dsc.AppendLine(Lang.Get(" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        if (!byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
            (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) &&
            !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly)))
        {
            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            return;
        }

        // With both modifier keys held, each behavior sees the shared handled value; any behavior
        // that does not pass through copies it into handling, and PreventSubsequent ends the loop
        // at once without the eat fallback.
        if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
        {
            EnumHandHandling handled = EnumHandHandling.NotHandled;
            bool propagate = false;

            foreach (CollectibleBehavior behavior in CollectibleBehaviors)
            {
                EnumHandling bhHandling = EnumHandling.PassThrough;

                behavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handled, ref bhHandling);

                if (bhHandling != EnumHandling.PassThrough)
                {
                    handling = handled;
                    propagate = true;
                }

                if (bhHandling == EnumHandling.PreventSubsequent)
                {
                    return;
                }
            }

            // Only when every behavior passed through does the item try to begin eating.
            if (!propagate)
            {
                tryEatBegin(slot, byEntity, ref handled);
                handling = handled;
            }
        }
        else
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }
    }

    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
        // Each crafting call sends the achievementnetherite trigger name through the packet helper
        // and returns false, while collection passes the collecting entity to the server-sending
        // helper.
        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementnetherite.ToString(), true);

        return false;
    }

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementnetherite.ToString(), true);
    }

}
