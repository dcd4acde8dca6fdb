/*
 * Shows the item's tooltip only to players whose magic-unlocked watched attribute is true and
 * reports the craftarcanus achievement trigger when the item is crafted or collected.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.resource;

public class ItemArcanusRM : Item
{
    public static string NAME
    {
        get { return "ItemArcanusRM"; }
    }

    public ItemArcanusRM() : base() { }

    public override void GetHeldItemInfo(
    ItemSlot inSlot,
    StringBuilder dsc,
    IWorldAccessor world,
    bool withDebugInfo)
    {
        string code = inSlot.Itemstack.Collectible.FirstCodePart(0);

        // On the client a locked local player sees only the comprehension message and the base
        // info; otherwise the line comes from dravolor:tooltip-item- plus the first code
        // part plus -1.
        if (world.Side.IsClient())
        {
            Vintagestory.API.Client.ICoreClientAPI capi = api as Vintagestory.API.Client.ICoreClientAPI;

            if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {

                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(" "));
                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                return;
            }
        }

        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{code}-1"));

        dsc.AppendLine(Lang.Get(" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
        // Crafting sends the trigger through the packet helper without an entity and returns
        // false; collection instead passes the collecting entity to the server-sending helper.
        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftarcanus.ToString(), true);

        return false;
    }

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
    }

}
