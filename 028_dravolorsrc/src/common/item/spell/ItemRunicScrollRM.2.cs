/*
 * Runic scroll item that shows its tooltip only to players whose magic is unlocked and reports
 * achievement unlocks when a tiered scroll is picked up or crafted. The tier comes from a
 * substring of the item's code path, and each match sends the matching achievement trigger through
 * RMHelpers. Pickup uses the server-side sender with the collecting entity, while crafting uses
 * the packet sender with only the world.
 */
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.spell;
public class ItemRunicScrollRM : Item
{
    public static string NAME { get; } = "ItemRunicScrollRM";
    public ItemRunicScrollRM()
    {
    }
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // FirstCodePart(0) and FirstCodePart(1) are the first two dash-separated parts of the code
        // path; for a path a-b-c they give "a" and "b", and the tooltip key becomes
        // "dravolor:tooltip-item-a-b-1".
        string foodtype = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string riggedornot = inSlot.Itemstack.Collectible.FirstCodePart(1);
        // Only the client has a local player to test, so on the server the tooltip gets just the
        // blank line and the base info. The flag must both exist and be true; a missing attribute
        // counts as locked.
        if (api.World.Side.IsClient())
        {
            var capi = api as ICoreClientAPI;
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{foodtype}-{riggedornot}-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        dsc.AppendLine(Lang.Get($" "));//yea i know kinda stupid but at least its modular.
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // The three tests are separate Contains checks, not else-if, so a path matching several
        // markers sends each trigger; a path with "-tier12" also contains "-tier1".
        if (stack.Collectible.Code.Path.Contains("-tier1"))
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, $"{EAchievementTriggers.achievementrunicscroll1}", true);
        }
        if (stack.Collectible.Code.Path.Contains("-tier2"))
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, $"{EAchievementTriggers.achievementrunicscroll2}", true);
        }
        if (stack.Collectible.Code.Path.Contains("-tier3"))
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, $"{EAchievementTriggers.achievementrunicscroll3}", true);
        }
    }
    /// <summary>
    /// Runs when a recipe is crafted; the tier is read from the output slot's stack, not from the
    /// ingredients. It only sends unlock packets and returns false without touching the slots.
    /// </summary>
    public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
    {
        if (outputSlot.Itemstack.Collectible.Code.Path.Contains("-tier1"))
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, $"{EAchievementTriggers.achievementrunicscroll1}", true);
        }
        if (outputSlot.Itemstack.Collectible.Code.Path.Contains("-tier2"))
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, $"{EAchievementTriggers.achievementrunicscroll2}", true);
        }
        if (outputSlot.Itemstack.Collectible.Code.Path.Contains("-tier3"))
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, $"{EAchievementTriggers.achievementrunicscroll3}", true);
        }
        return false;
    }
}
