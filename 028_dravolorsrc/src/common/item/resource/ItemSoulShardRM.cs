/*
 * Gives a resource item a magic-dependent tooltip like the other resource items. It also reports
 * the arcanus crafting achievement trigger both when the item is used up in crafting and when it
 * is picked up.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.resource;

public class ItemSoulShardRM : Item
{
    public static string NAME { get; } = nameof(ItemSoulShardRM);

    /// <summary>
    /// Adds the tooltip lines, depending on whether the player has unlocked magic.
    /// </summary>
    /// <param name="inSlot"></param>
    /// <param name="dsc"></param>
    /// <param name="world"></param>
    /// <param name="withDebugInfo"></param>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world,
        bool withDebugInfo)
    {
        // Builds the lang key "dravolor:tooltip-item-<first part>-1" for players who have unlocked
        // magic.
        var HeldItemFirstCodePart = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var HeldItemSecondCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);

        // The client player's watched attributes decide the text, so the server adds only the
        // spacer and the base info.
        if (Vintagestory.API.Common.EnumAppSideExtensions.IsClient(api.World.Side))
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // Unlocked means the attribute exists and is true; anything else gets the generic
            // message.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm",false)) 
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{HeldItemFirstCodePart}-1"));
            else
                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
        }  
        
        dsc.AppendLine(Lang.Get($" "));
        
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    
    /// <summary>
    /// Overridden from the base class collectible version.
    /// </summary>
    /// <param name="slots"></param>
    /// <param name="outputSlot"></param>
    /// <param name="matchingRecipe"></param>
    /// <returns>
    /// Always false.
    /// </returns>
    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
        // Each crafting consumption sends the arcanus achievement trigger.
        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
        // Returns false without calling the base ingredient consumption.
        return false;
    }
    
    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // Pickup uses the server-side helper, which is passed the collecting entity.
        RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
    }
}
