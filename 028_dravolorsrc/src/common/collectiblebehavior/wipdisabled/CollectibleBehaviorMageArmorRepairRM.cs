/*
 * Tops up durability on a crafted output stack: when the output lands in a real slot, for each
 * workbench recipe whose name path contains "repair" it adds RepairCost to the stack's
 * "durability" attribute, capping the result at the item's maximum durability.
 */
using dravolor.src.common.item;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.collectiblebehavior.wipdisabled
{
    public class CollectibleBehaviorMageArmorRepairRM : CollectibleBehavior
    {
        /// <summary>
        /// Static string naming this behavior.
        /// </summary>
        public static string NAME { get; } = "CollectibleBehaviorMageArmorRepairRM";          //This is the name by which our magic trait Behaviors will know each other

        //new variables: connected to the "complicated" part of the item JSON
        private ICoreClientAPI capi;
        /// <summary>
        /// Set to 200 in the constructor and replaced with 300 in OnLoaded, so loaded items use
        /// 300.
        /// </summary>
        private int RepairCost { get; set; }
        private int MaxDurabilityAmount { get; set; }

        //text only tags
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";

        //constructor
        public CollectibleBehaviorMageArmorRepairRM(CollectibleObject collObj) : base(collObj)
        {
            RepairCost = 200;
            MaxDurabilityAmount = 100;

            this.collObj = collObj;
        }

        //do the classic properies retrieving
        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
        }

        //args:
        //api: assets API

        //what it does: method is used when API assets are loaded, raw JSON is interpretted and data is served to the item
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;

            // Overrides the constructor value; this is the amount added per repair.
            RepairCost = 300;
        }

        //args:
        //allInputslots: list of all inputslots
        //outputSlot: object crafted
        //byRecipeIn: the recipe by which it was crafted

        //what it does: major method activated when an item is (successfully) crafted
        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipeIn, ref EnumHandling bhHandling)
        {
            // Outputs in a DummySlot are skipped, so only a real output slot has its durability
            // changed.
            if (outputSlot is DummySlot)
            {
                return;
            }

            // The durability step runs only when the recipe used is a registered workbench recipe
            // whose name path contains "repair".
            if (byRecipeIn is GridRecipe recipe && DravoLor.WorkbenchRecipes.Contains(recipe) && recipe.Name.Path.Contains("repair"))
            {
                // Remaining durability is read through the collectible, while the maximum
                // comes from this behavior's collectible.
                int remainingDurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                int maxDurability = this.collObj.GetMaxDurability(outputSlot.Itemstack);

                // A stack already at or above maximum is left unchanged.
                if (remainingDurability < maxDurability)
                {
                    // Adds the full cost when it fits and otherwise caps; for example, with
                    // max 1000 and remaining 500 the stored value grows by 300, while with
                    // remaining 900 it is set to 1000.
                    if (!((remainingDurability + RepairCost) > maxDurability))
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", this.RepairCost + outputSlot.Itemstack.Attributes.GetInt("durability", 0));
                    }
                    else
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", maxDurability);
                    }
                }
            }
        }

    }
}
