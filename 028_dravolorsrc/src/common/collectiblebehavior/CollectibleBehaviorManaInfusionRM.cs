/*
 * Adds a tooltip section to catalyst items showing the mana needed to infuse them, visible only to
 * a client player whose magic is unlocked. The item's code is matched against fixed lists of
 * sticks, bamboo stakes, bones, plank variants, metal rods and rusty gears, and the matching cost
 * is read from the mod's loaded config. Nothing runs on the server: when the world's API is not
 * the client API, the method returns before adding any lines.
 */
using dravolor.src.common.block.lightsource;
using dravolor.src.common.item.resource;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.collectiblebehavior
{
    public class CollectibleBehaviorManaInfusionRM : CollectibleBehavior
    {
        /// <summary>
        /// Reset from world.Api on every tooltip call, so the value set in OnLoaded is only a first
        /// assignment.
        /// </summary>
        private ICoreClientAPI capi;

        public CollectibleBehaviorManaInfusionRM(CollectibleObject collObj) : base(collObj)
        {
            this.collObj = collObj;
        }

        public static string NAME { get; } = "CollectibleBehaviorManaInfusionRM";

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Reading the API from the world passed in means a server-side call yields null and
            // exits at the next check.
            capi = world.Api as ICoreClientAPI;

            if (capi is null)
            {
                // These early returns also skip base.GetHeldItemInfo, so no base tooltip lines are
                // added on those paths.
                return;
            }
            if (capi.World.Player is null)
            {
                return;
            }
            // The flag must both exist and be true; a player who never had the attribute written
            // gets no catalyst lines.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    // Stays 0 when the slot is empty or no code matches, and the catalyst lines
                    // are still written with that 0.
                    int itemCreationCost = 0;
                    ItemSlot slot = inSlot;
                    if (slot.Empty == false)
                    {
                        // Catalyst creation cost.
                        if (slot.Itemstack.Collectible.Code.Domain.Equals("game") && slot.Itemstack.Collectible.Code.Path.Equals("stick"))
                        {
                            // Each check is a separate if, so a later match would overwrite an
                            // earlier one; the listed paths are all distinct, so at most one
                            // applies.
                            itemCreationCost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK;
                        }

                        if (slot.Itemstack.Collectible.Code.Domain.Equals("game") && slot.Itemstack.Collectible.Code.Path.Equals("bamboostakes"))
                        {
                            itemCreationCost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO;
                        }

                        if (slot.Itemstack.Collectible.Code.Domain.Equals("game") && slot.Itemstack.Collectible.Code.Path.Equals("bone"))
                        {
                            itemCreationCost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE;
                        }

                        // Unlike the stick, bamboo and bone checks, the plank and rod lists test
                        // only the path, so an item with the same path in any domain matches; for
                        // example, game:plank-oak gets the tier-2 wood cost.
                        if (
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-birch") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-oak") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-maple") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-pine") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-acacia") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-kapok") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-baldcypress") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-larch") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-redwood") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-ebony") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-walnut") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("plank-purpleheart")
                            )
                        {
                            itemCreationCost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT;
                        }

                        if (
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-eldrathium") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-silver") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-bismuth") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-bismuthbronze") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-cupronickel") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-meteoriciron") ||
                            slot.Itemstack.Collectible.Code.Path.Equals("rod-electrum")
                            )
                        {
                            itemCreationCost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT;
                        }

                        if (slot.Itemstack.Collectible.Code.Domain.Equals("game") && slot.Itemstack.Collectible.Code.Path.Equals("gear-rusty"))
                        {
                            itemCreationCost = DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT;
                        }
                    }

                    // The empty line separates this section from tooltip text added before it.
                    dsc.AppendLine("");
                    dsc.AppendLine(Lang.Get("dravolor:collectibleinfo-manainfusion-catalyst"));
                    // The cost is passed as the single format argument of the localized
                    // requirement string.
                    dsc.AppendLine(Lang.Get("dravolor:collectibleinfo-manainfusion-requirement", itemCreationCost));
                }
            }
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }


    }
}
