/*
 * Shows the foundry recipe a tablet encodes when the tablet is inspected, and gives the tablet a
 * durability based on spell tier. OnLoaded caches the client API and sets up the particle and
 * spellcasting-modifier helpers. GetHeldItemInfo uses the second code part as a key into the
 * shared foundry recipe dictionary. It then writes the charge cost, each ingredient in slot order
 * with handbook links, and the output item or block. On the client, players who have not unlocked
 * magic see only a placeholder line. GetMaxDurability maps the tier of a spell, looked up by the
 * same code part, to a configured durability.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using dravolor.src.system.spells;
using dravolor.src.system.enums;
using dravolor.src.common.particle;
using Vintagestory.API.MathTools;
using dravolor.src.common.block;
using dravolor.src.common.blockentity;
using System.Text.RegularExpressions;
using dravolor.src.system.interfaces;

namespace dravolor.src.common.item
{
    public class ItemToolThaumicFoundryTabletRM : Item
    {
        public static string NAME { get; } = "ItemToolThaumicFoundryTabletRM";
        /// <summary>
        /// Watched-attribute key strings for player entity state; the magic-unlocked key matches
        /// the literal checked in GetHeldItemInfo.
        /// </summary>
        protected string CurrentSpellCastTimerTextOnly { get; } = "entitybehavior-currentspellcasttimer_rm";
        protected string IsCastingSpellTextOnly { get; } = "entitybehavior-iscastingspell_rm";
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Created together with the item and initialized once in OnLoaded.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();
        private ICoreClientAPI? capi;
        public SpellcastingModifierSystemRM? SpellcastingModifiersRM;

        public ItemToolThaumicFoundryTabletRM() { }
        /// <summary>
        /// Runs once per side when the item loads; capi stays null on the server because the cast
        /// fails there.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.capi = api as ICoreClientAPI;

            this.ParticleSystem.InitEntityParticles();
            this.SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }

        public override void GetHeldItemInfo(
            ItemSlot inSlot, 
            StringBuilder dsc, 
            IWorldAccessor world, 
            bool withDebugInfo
        )
        {
            string ItemConstructionName = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string VesselMaterialUsed = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // Only the client has a local player to test, so the server always renders the full
            // recipe.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = this.api as ICoreClientAPI;
                if ((capi.World.Player.Entity).WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // The description key uses the first code part with a "-2" suffix, and a separator
            // line then frames the recipe block that follows.
            dsc.AppendLine(Lang.Get(("dravolor:tooltip-item-" + ItemConstructionName + "-2")));
            dsc.AppendLine(" ");
            dsc.AppendLine("===============================");

            // Hyphens are removed from the second code part before it is used as the recipe key,
            // so the dictionary keys must be in that hyphen-free form.
            string code = Regex.Replace(inSlot.Itemstack.Collectible.FirstCodePart(1), "-", "");
            if (DravoLor.ThaumicFoundryRecipes.TryGetValue(code, out ThaumicFoundryRecipes r))
            {
                // The charge cost is passed as a format argument into the localized line.
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-chargecost", r.ChargeCost));
                dsc.AppendLine("");
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-ingredientlist"));

                // Walks every value of the slot enum in declaration order, so ingredients print in
                // slot order and slots missing from IngredientItems are skipped. Each slot that is
                // present must also have an entry in IngredientAmounts, or the indexer throws.
                foreach (ESynthesisRecipeSlot slot in Enum.GetValues(typeof(ESynthesisRecipeSlot)))
                {
                    if (r != null)
                    {
                        if (r.IngredientItems.ContainsKey(slot.ToString()))
                        {
                            AssetLocation itemIngredient = r.IngredientItems[slot.ToString()];
                            int amountIngredient = r.IngredientAmounts[slot.ToString()];

                            // Wildcard ingredients get a handbook search link and a generic
                            // localized label instead of a specific item name. Tier-1 essence ash,
                            // for example, passes "1" as the tier argument and appends its amount.
                            if (itemIngredient.ToString().Equals("dravolor:wildcard-essenceashtier1"))
                            {
                                dsc.AppendLine("• <a href=\"handbooksearch://essence ash\">" + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anyessenceashtier", "1") + "</a> x" + amountIngredient.ToString());
                            }

                            if (itemIngredient.ToString().Equals("dravolor:wildcard-elementalcrystalssmall"))
                            {
                                dsc.AppendLine("• <a href=\"handbooksearch://small elemental crystal\">" + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anysmallmagicalcrystal") + "</a> x" + amountIngredient.ToString());
                            }

                            if (itemIngredient.ToString().Equals("dravolor:wildcard-elementalcrystalsmedium"))
                            {
                                dsc.AppendLine("• <a href=\"handbooksearch://medium elemental crystal\">" + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anymediummagicalcrystal") + "</a> x" + amountIngredient.ToString());
                            }

                            if (itemIngredient.ToString().Equals("dravolor:wildcard-elementalcrystalslarge"))
                            {
                                dsc.AppendLine("• <a href=\"handbooksearch://large elemental crystal\">" + Lang.Get("dravolor:tooltip-block-thaumicfoundry-anylargemagicalcrystal") + "</a> x" + amountIngredient.ToString());
                            }




                            // A concrete ingredient is first resolved as an item. When found, a
                            // stack of the recipe amount is made so that its display name can be
                            // printed with a handbook link built from its class name and code.
                            Item? itemResolvedFromSlot = api.World.GetItem(itemIngredient);
                            if (itemResolvedFromSlot != null)
                            {
                                CollectibleObject skullSource = api.World.GetItem(itemIngredient);
                                if (skullSource == null)
                                {
                                    skullSource = api.World.GetBlock(itemIngredient);
                                }
                                if (skullSource != null)
                                {
                                    ItemStack skullSourceStack = new ItemStack(skullSource, amountIngredient);
                                    string nameSkullSource = Lang.Get("<a href=\"handbook://" + skullSourceStack.Class.Name() + "-" + skullSourceStack.Collectible.Code + "\">" + skullSourceStack.GetName() + "</a>");
                                    dsc.AppendLine("• " + nameSkullSource + " x" + skullSourceStack.StackSize);
                                }
                            }

                            // The same lookup is repeated as a block, so ingredients registered as
                            // blocks also get a linked line; the inner item-then-block fallback
                            // picks whichever collectible resolves.
                            var blockResolvedFromSlot = api.World.GetBlock(itemIngredient);
                            if (blockResolvedFromSlot != null)
                            {
                                CollectibleObject skullSource = api.World.GetItem(itemIngredient);
                                if (skullSource == null)
                                {
                                    skullSource = api.World.GetBlock(itemIngredient);
                                }
                                if (skullSource != null)
                                {
                                    ItemStack skullSourceStack = new ItemStack(skullSource, amountIngredient);
                                    string nameSkullSource = Lang.Get("<a href=\"handbook://" + skullSourceStack.Class.Name() + "-" + skullSourceStack.Collectible.Code + "\">" + skullSourceStack.GetName() + "</a>");
                                    dsc.AppendLine("• " + nameSkullSource + " x" + skullSourceStack.StackSize);
                                }
                            }

                        }
                    }
                }


                dsc.AppendLine(" ");

                // Output item and output block are checked independently, so a recipe that sets
                // both prints two Result lines. The stack is built with size 1 only to read its
                // name and link; the printed amount is OutputAmount.
                if (r.OutputItemId != null)
                {
                    ItemStack aitemsSourceItem = new ItemStack(api.World.GetItem(new AssetLocation(r.OutputItemId)), 1);
                    string aitemsSourceNameItem = Lang.Get("<a href=\"handbook://" + aitemsSourceItem.Class.Name() + "-" + aitemsSourceItem.Collectible.Code + "\">" + aitemsSourceItem.GetName() + "</a>");
                    dsc.AppendLine("Result:" + "\n• " + aitemsSourceNameItem + " x" + r.OutputAmount);
                }

                if (r.OutputBlockId != null)
                {
                    ItemStack aitemsSourceBlock = new ItemStack(api.World.GetBlock(new AssetLocation(r.OutputBlockId)), 1);
                    string aitemsSourceNameBlock = Lang.Get("<a href=\"handbook://" + aitemsSourceBlock.Class.Name() + "-" + aitemsSourceBlock.Collectible.Code + "\">" + aitemsSourceBlock.GetName() + "</a>");
                    dsc.AppendLine("Result:" + "\n• " + aitemsSourceNameBlock + " x" + r.OutputAmount);
                }

            }
            else
            {
                // Tablets whose code part has no recipe entry show a single localized no-recipe
                // line between the separators.
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-thaumicfoundry-norecipe"));
            }
            dsc.AppendLine("===============================");

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Durability depends on this item type's second code part, not on the passed stack. If
        /// that part names a spell, tiers 1, 2 and 3 return their configured maximums, and any
        /// other tier or an unknown spell returns 1. For example, a code whose second part names a
        /// tier-2 spell gets ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2.
        /// </summary>
        public override int GetMaxDurability(ItemStack itemstack)
        {
            if (DravoLor.FullSpellDictionary.ContainsKey(this.FirstCodePart(1)))
            {
                if (DravoLor.FullSpellDictionary[this.FirstCodePart(1)].Tier == 1) { return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER1; }
                else if (DravoLor.FullSpellDictionary[this.FirstCodePart(1)].Tier == 2) { return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER2; }
                else if (DravoLor.FullSpellDictionary[this.FirstCodePart(1)].Tier == 3) { return DravoLor.config.ITEMSPELLSCROLL_BASE_MAXDURABILITY_TIER3; }
                else { return 1; }
            }
            else
            {
                return 1;
            }
        }
    }
}
