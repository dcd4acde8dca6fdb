/*
 * Implements wearable magic gear that can be soulbound to a player and repaired by crafting.
 * OnLoaded fixes per-tier mana costs and reads optional stat modifiers from item attributes. It
 * also picks a repair percentage from config by matching slot and tier substrings in the item
 * code. The display name gains school and style suffixes from the code, and the held help offers a
 * soulbind action until binding attributes are present. Picking the item up sends a mage-armor
 * achievement trigger, and crafting with a repair recipe restores that percentage of maximum
 * durability, capped at the maximum.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using dravolor.src.system;
using dravolor.src.system.spells;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.common.particle;
using dravolor.src.common.block;
using dravolor.src.common.blockentity;
using dravolor.src.common.entity;
using Vintagestory.API.MathTools;
using System.Reflection.Metadata.Ecma335;

namespace dravolor.src.common.item.wearable
{
    public class ItemWearableSoulboundRM : Item
    {
        public static string NAME { get; } = "ItemWearableSoulboundRM";
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        /// <summary>
        /// Stack attribute keys; if either one is present, GetHeldInteractionHelp treats the item
        /// as already bound.
        /// </summary>
        protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";
        protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";
        private ICoreClientAPI? capi { get; set; }

        /// <summary>
        /// Mana costs per binding tier, fixed in OnLoaded rather than read from config.
        /// </summary>
        private int SoulboundManaCostTier1 { get; set; }
        private int SoulboundManaCostTier2 { get; set; }
        private int SoulboundManaCostTier3 { get; set; }
        private int SoulboundManaCostTier4 { get; set; }
        private int SoulboundManaCostAttunementCore { get; set; }
        /// <summary>
        /// Parsed from the magicStatModifiers attribute; stays null when the attribute is absent or
        /// when parsing fails.
        /// </summary>
        public MagicStatModifiers? MagicStatModifers;

        /// <summary>
        /// Percentage of maximum durability restored by one repair craft, chosen in OnLoaded from
        /// the item code.
        /// </summary>
        private double RepairCost { get; set; }
        private int MaxDurabilityAmount { get; set; }

        public ItemWearableSoulboundRM() { }
        /// <summary>
        /// Runs once per item type at load, so the costs, modifiers and repair percentage belong to
        /// the type and are shared by all its stacks.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.capi = api as ICoreClientAPI;

            this.SoulboundManaCostTier1 = 25;
            this.SoulboundManaCostTier2 = 100;
            this.SoulboundManaCostTier3 = 200;
            this.SoulboundManaCostTier4 = 160;
            this.SoulboundManaCostAttunementCore = 50;

            // Read magicStatModifiers
            JsonObject? jobject;
            // Attributes may be null, hence the null-conditional; both a null result and a
            // non-existent entry skip parsing.
            jobject = this.Attributes?["magicStatModifiers"];
            if (jobject != null && jobject.Exists)
            {
                try
                {
                    this.MagicStatModifers = jobject.AsObject<MagicStatModifiers?>(null);
                }
                catch (Exception e)
                {
                    // A malformed block is logged with the item code and then ignored, so loading
                    // continues with no modifiers.
                    api.World.Logger.Error("Failed loading magicStatModifiers for item/block {0}. Will ignore. Exception: {1}", this.Code, e);
                    this.MagicStatModifers = null;
                }
            }

            // The default repair percentage applies to codes that match no rule below;
            // MaxDurabilityAmount is likewise fixed at 100 here.
            this.RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_UNDEFINED_DURABILITYAMOUNT;
            this.MaxDurabilityAmount = 100;
            if (this.Code is not null)
            {
                AssetLocation? assetLoc = this.Code;
                if (assetLoc?.Path != null)
                {
                    // Rules are plain substring tests on the code path and run in order with no
                    // else, so when several match, the last one wins. For example, a path
                    // containing both tier1 and tier3 gets the tier-3 value.
                    string ItemSoulboundName = assetLoc.Path;

                    //Mage Armor
                    if (
                        (ItemSoulboundName.Contains("armorhead-") ||
                        ItemSoulboundName.Contains("armorlegs-") ||
                        ItemSoulboundName.Contains("armorbody-")) && ( 
                        ItemSoulboundName.Contains("tier1")) 
                    )
                    {
                        // For example, a path containing "armorbody-" and "tier1" gets the
                        // apprentice-armor repair percentage.
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_APPRENTICEARMOR_DURABILITYAMOUNT;
                    }

                    if (
                        (ItemSoulboundName.Contains("armorhead-") ||
                        ItemSoulboundName.Contains("armorlegs-") ||
                        ItemSoulboundName.Contains("armorbody-")) && ( 
                        ItemSoulboundName.Contains("tier2")) 
                    )
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_MAGICIANSARMOR_DURABILITYAMOUNT;
                    }

                    if (
                        (ItemSoulboundName.Contains("armorhead-") ||
                        ItemSoulboundName.Contains("armorlegs-") ||
                        ItemSoulboundName.Contains("armorbody-")) && ( 
                        ItemSoulboundName.Contains("tier3")) 
                    )
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARCHMAGEARMOR_DURABILITYAMOUNT;
                    }


                    //Mage Accessory
                    if (ItemSoulboundName.Contains("armorarm-") && ItemSoulboundName.Contains("tier1"))
                    {
                        // Arm, neck and waist pieces use their own per-tier config entries,
                        // matched the same way by slot prefix and tier text.
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORARMTIER1_DURABILITYAMOUNT;
                    }

                    if (ItemSoulboundName.Contains("armorarm-") && ItemSoulboundName.Contains("tier2"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORARMTIER2_DURABILITYAMOUNT;
                    }

                    if (ItemSoulboundName.Contains("armorarm-") && ItemSoulboundName.Contains("tier3"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORARMTIER3_DURABILITYAMOUNT;
                    }




                    if (ItemSoulboundName.Contains("armorneck-") && ItemSoulboundName.Contains("tier1"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER1_DURABILITYAMOUNT;
                    }

                     if (ItemSoulboundName.Contains("armorneck-") && ItemSoulboundName.Contains("tier2"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER2_DURABILITYAMOUNT;
                    }

                    if (ItemSoulboundName.Contains("armorneck-") && ItemSoulboundName.Contains("tier3"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORNECKTIER3_DURABILITYAMOUNT;
                    }


                    if (ItemSoulboundName.Contains("armorwaist-") && ItemSoulboundName.Contains("tier1"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER1_DURABILITYAMOUNT;
                    }

                    if (ItemSoulboundName.Contains("armorwaist-") && ItemSoulboundName.Contains("tier2"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER2_DURABILITYAMOUNT;
                    }

                    if (ItemSoulboundName.Contains("armorwaist-") && ItemSoulboundName.Contains("tier3"))
                    {
                        RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_ARMORWAISTTIER3_DURABILITYAMOUNT;
                    }
                }
            }
        }

        public override string GetHeldItemName(ItemStack itemStack)
        {
            string ItemSlotName = "";
            // Only one school suffix is kept, because each matching check overwrites the one
            // before it; conjuration wins when several school words appear.
            if (itemStack.Collectible.Code.Path.Contains("evocation"))
            {
                ItemSlotName = Lang.Get("dravolor:gui-ofevocation");
            }

            if (itemStack.Collectible.Code.Path.Contains("alteration"))
            {
                ItemSlotName = Lang.Get("dravolor:gui-ofalteration");
            }

            if (itemStack.Collectible.Code.Path.Contains("incantation"))
            {
                ItemSlotName = Lang.Get("dravolor:gui-ofincantation");
            }

            if (itemStack.Collectible.Code.Path.Contains("conjuration"))
            {
                ItemSlotName = Lang.Get("dravolor:gui-ofconjuration");
            }

            string ItemAesthetic = "";
            // A style word only matches when it sits between two hyphens in the path, and as with
            // the school suffix, the last match wins.
            if (itemStack.Collectible.Code.Path.Contains("-rustyjonas-"))
            {
                ItemAesthetic = Lang.Get("dravolor:gui-rustyjonas");
            }

            if (itemStack.Collectible.Code.Path.Contains("-temporaljonas-"))
            {
                ItemAesthetic = Lang.Get("dravolor:gui-temporaljonas");
            }

            if (itemStack.Collectible.Code.Path.Contains("-wanderer-"))
            {
                ItemAesthetic = Lang.Get("dravolor:gui-wanderer");
            }

            if (itemStack.Collectible.Code.Path.Contains("-necromancer-"))
            {
                ItemAesthetic = Lang.Get("dravolor:gui-necromancer");
            }

            // Either suffix is an empty string when nothing matches, which leaves the base name
            // unchanged.
            return base.GetHeldItemName(itemStack) + ItemSlotName + ItemAesthetic;
        }
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            // The soulbind hint (sneak plus right mouse) is shown only while the stack has neither
            // binding attribute, and it is placed before the base interactions.
            if (
                !inSlot.Itemstack.Attributes.HasAttribute(
                    this.AttributeIsSoulboundTextOnly) &&
                    !inSlot.Itemstack.Attributes.HasAttribute(
                        this.AttributeSoulboundPlayerIDTextOnly)
                    )
            {
                return new WorldInteraction[1]
                {
                    new WorldInteraction()
                    {
                        ActionLangCode = "dravolor:heldinteraction-world-soulbinditem",
                        HotKeyCode = "sneak",
                        MouseButton = EnumMouseButton.Right
                    }
                }.Append<WorldInteraction>(
                    base.GetHeldInteractionHelp(inSlot)
                );
            }
            else
            {
                // Bound stacks show only the base interactions, appended onto an empty array.
                return new WorldInteraction[0].Append<WorldInteraction>(
                    base.GetHeldInteractionHelp(inSlot) 
                );
            }
        }

        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // Fires on every pickup, passing the mage-armor trigger name and true to the helper.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(
                this.api.World, 
                entity, 
                EAchievementTriggers.achievementmagearmor.ToString(),
                true
            );
        }

        public override void OnCreatedByCrafting(
            ItemSlot[] inSlots, 
            ItemSlot outputSlot, 
            IRecipeBase byRecipe
        )
        {
            // A DummySlot output is left as it is, so only a real output slot receives the repair.
            if (outputSlot is DummySlot)
            {
                return;
            }
            // Repair applies only when the path of the recipe name contains "repair"; other
            // recipes leave durability untouched.
            if (byRecipe.Name.Path.Contains("repair"))
            {
                // Remaining durability is read through the collectible, while the write below uses
                // the stored durability attribute directly.
                int getRemainingDurability = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                int getMaxDurability = GetMaxDurability(outputSlot.Itemstack);
                // The repair amount is the RepairCost percentage of maximum durability, rounded
                // up: a maximum of 333 at 10 percent gives 33.3, so 34 points.
                int finalAmountOfDurabilityRepaired = (int)Math.Ceiling((double)(getMaxDurability * ((float)RepairCost / 100f)));

                // Nothing changes when the stack is already at maximum. Otherwise the amount is
                // added to the stored durability when it fits, or durability is set to the
                // maximum. For example, 380 of 400 plus 100 exceeds 400, so the result is 400,
                // while 200 of 400 becomes 300.
                if (getRemainingDurability < getMaxDurability)
                {
                    if (getRemainingDurability + finalAmountOfDurabilityRepaired <= getMaxDurability)
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", finalAmountOfDurabilityRepaired + outputSlot.Itemstack.Attributes.GetInt("durability"));
                    }
                    else
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", getMaxDurability);
                    }
                }
            }
        }

    }
}
