/*
 * Gives this item a client-side tooltip gated on the player's magic-unlocked watched attribute. It
 * also overrides two engine hooks: crafting ingredient consumption always reports false, and
 * picking the item up does nothing. The tooltip appends its extra line and then the base info on
 * both sides.
 */
using System.Text;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.item.resource;

public class ItemPrimordialFragmentRM : Item
{
    public static string NAME { get; } = "ItemPrimordialFragmentRM";

    public ItemPrimordialFragmentRM()
    {
    }
    
    public override void  GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemTypeFirstPart = inSlot.Itemstack.Collectible.FirstCodePart();
        string itemNamePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
        
        if(api.World.Side.IsClient())
        {
            if((api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && (api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                // The description key is built from the first code part only, with a "-1" suffix.
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    
    /// <summary>
    /// Returns false for every call; no custom ingredient consumption happens here.
    /// </summary>
    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
        return false;
    }
    
    
    /// <summary>
    /// Empty body, so pickup runs neither base logic nor any achievement trigger.
    /// </summary>
    public override void OnCollected(ItemStack stack, Entity entity)
    {
    }
}
