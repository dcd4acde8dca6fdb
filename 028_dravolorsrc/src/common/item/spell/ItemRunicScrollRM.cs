/*
 * Runic scroll item whose tooltip text is shown only to players who have unlocked magic; picking
 * up or crafting a scroll triggers a magical achievement for each tier marker found in its code
 * path. On pickup the unlock goes through a server-side helper for the collecting entity, while on
 * crafting it is sent as a world packet. Crafting still consumes ingredients as usual, because
 * this class only adds the achievement on top.
 */
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using dravolor.src.system;

namespace dravolor.src.common.item.spell
{
    public class ItemRunicScrollRM : Item
    {
        // name of our item in item loading
        public static string NAME { get; } = "ItemRunicScrollRM";
        private const string ATTRIBUTE_APPLIED_UNDERSTANDINGS = "appliedunderstandings";

        public ItemRunicScrollRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string GalvelioItemType = inSlot.Itemstack.Collectible.FirstCodePart();
            // Unlike the focus tools, the rank here is the second dash-separated segment of the
            // code, so a code a-b yields the key tooltip-item-a-b-1.
            string GalvelioItemTyperank = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // The description is added only on the client; the server returns just the base
            // tooltip.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = this.api as ICoreClientAPI;

                // Players without the unlock flag see a fixed locked message in place of the
                // scroll's text.
                if (!capi.World.Player.Entity.WatchedAttributes.GetBool(DravoLor.ENTITYBEHAVIOR_PLAYER_ISMAGICUNLOCKED))
                {
                    dsc.AppendLine(Lang.Get($"{DravoLor.MODID}:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get($" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }

                dsc.AppendLine(Lang.Get($"{DravoLor.MODID}:tooltip-item-{GalvelioItemType}-{GalvelioItemTyperank}-1"));
                dsc.AppendLine();
            }

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            string lsPath = stack.Collectible.Code.Path;
            // The tier checks are separate ifs on substrings, so a path that matches several
            // markers sends every matching achievement, and a path with none sends nothing.
            if (lsPath.Contains("-tier1"))
            {
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(this.api.World, entity, EAchievementTriggers.achievementrunicscroll1.ToString(), true);
            }
            if (lsPath.Contains("-tier2"))
            {
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(this.api.World, entity, EAchievementTriggers.achievementrunicscroll2.ToString(), true);
            }
            if (lsPath.Contains("-tier3"))
            {
                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(this.api.World, entity, EAchievementTriggers.achievementrunicscroll3.ToString(), true);
            }
        }

        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            string lsPath = outputSlot.Itemstack.Collectible.Code.Path;
            if (lsPath.Contains("-tier1"))
            {
                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(this.api.World, EAchievementTriggers.achievementrunicscroll1.ToString(), true);
            }
            if (lsPath.Contains("-tier2"))
            {
                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(this.api.World, EAchievementTriggers.achievementrunicscroll2.ToString(), true);
            }
            if (lsPath.Contains("-tier3"))
            {
                RMHelpers.SendPacketPlayerMagicalAchievementUnlock(this.api.World, EAchievementTriggers.achievementrunicscroll3.ToString(), true);
            }

            // Returning false leaves ingredient consumption to the default crafting handling; this
            // override only adds the achievement packets.
            return false;
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            // This string is always empty, so the displayed name equals the base name.
            string reAppliedUnderstandingString = "";

            return base.GetHeldItemName(itemStack) + reAppliedUnderstandingString;
        }
    }
}
