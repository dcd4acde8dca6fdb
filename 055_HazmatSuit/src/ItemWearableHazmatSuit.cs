/*
 * Defines the wearable suit item and the helpers that keep its charge, stored as a non-negative
 * double "powerHours" in the stack attributes. The capacity is the item's JSON "ChargeCapacity"
 * when that is positive, otherwise the static ConfigMaxPowerHours. GetPowerVariant divides charge
 * by the capacity to pick a powered, low or dead tier, which the tooltip shows. UpdateItemVariant
 * swaps a stack between item codes containing "-powered" and "-unpowered" according to whether
 * charge remains, carrying the attributes over. Several overrides only defer to the base Item.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace HazmatSuit
{
    public class ItemWearableHazmatSuit : Item
    {
        // Config-driven max power (hours)
        public static double ConfigMaxPowerHours = DefaultMaxPowerHours;
        private const double DefaultMaxPowerHours = 48.0;

        /// <summary>JSON attribute "ChargeCapacity" on this item (hours). -1 = not set; use config.</summary>
        private double itemChargeCapacity = -1;

        /// <summary>
        /// A positive JSON capacity wins. A missing attribute leaves -1, and zero or negative
        /// values also fall back to the config.
        /// </summary>
        public double MaxPowerHours => itemChargeCapacity > 0 ? itemChargeCapacity : ConfigMaxPowerHours;

        private ICoreClientAPI? capi;
        private ICoreServerAPI? sapi;

        // Initialize API references
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // Only one API reference is set, matching the side this item instance loaded on.
            if (api.Side == EnumAppSide.Client)
            {
                capi = api as ICoreClientAPI;
            }
            else
            {
                sapi = api as ICoreServerAPI;
            }

            // Read per-item ChargeCapacity from JSON attributes (used for Long Power element)
            if (Attributes != null && Attributes.KeyExists("ChargeCapacity"))
            {
                itemChargeCapacity = Attributes["ChargeCapacity"].AsDouble(-1);
            }
        }

        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderInfo)
        {
            base.OnBeforeRender(capi, itemstack, target, ref renderInfo);
        }

        // Get power variant based on hours remaining (3-tier: powered, low, depleted)
        public string GetPowerVariant(ItemStack stack)
        {
            double hours = GetPowerHours(stack);
            // Example with 48 max hours: 13 h is about 27% and powered, 12 h is exactly 25% and so
            // low, and 0 h is dead.
            double percentage = hours / MaxPowerHours;

            if (percentage > 0.25) return "powered";
            if (percentage > 0.0) return "low";
            return "dead";
        }

        // Power management helper methods
        public double GetPowerHours(ItemStack? stack)
        {
            if (stack?.Attributes == null) return 0;
            // Negative stored values read as 0, and a stack without attributes reads as empty.
            return Math.Max(0.0, stack.Attributes.GetDouble("powerHours", 0.0));
        }

        /// <summary>Max power hours for this stack (item ChargeCapacity from JSON, or config fallback).</summary>
        public static double GetMaxPowerHours(ItemStack? stack)
        {
            // Static twin of MaxPowerHours that reads the capacity from the stack's own
            // collectible, so callers need no instance of this class.
            if (stack?.Collectible?.Attributes != null && stack.Collectible.Attributes.KeyExists("ChargeCapacity"))
            {
                double cap = stack.Collectible.Attributes["ChargeCapacity"].AsDouble(-1);
                if (cap > 0) return cap;
            }
            return ConfigMaxPowerHours;
        }

        public void SetPowerHours(ItemStack stack, double hours)
        {
            // The value is clamped at zero, so AddPowerHours with a drain larger than the charge
            // leaves 0 rather than a negative value.
            stack.Attributes.SetDouble("powerHours", Math.Max(0.0, hours));
        }

        public void AddPowerHours(ItemStack stack, double hours)
        {
            double currentPower = GetPowerHours(stack);
            SetPowerHours(stack, currentPower + hours);
        }

        public bool HasPower(ItemStack stack)
        {
            return GetPowerHours(stack) > 0;
        }

        // Update item variant based on current power level
        public void UpdateItemVariant(ItemSlot slot, bool UPDATE)
        {
            if (slot?.Itemstack == null) return;

            double currentPower = GetPowerHours(slot.Itemstack);
            AssetLocation code = slot.Itemstack.Collectible.Code;
            string currentPath = code.Path;

            // Basic dual state check (powered/unpowered)
            bool hasPower = currentPower > 0;
            // "-unpowered" does not contain "-powered", because its hyphen is followed by 'u', so
            // this test tells the two suffixes apart.
            bool isPoweredVariant = currentPath.Contains("-powered");
            
            // Nothing happens when the code already matches the charge state, which also skips the
            // item lookup and slot write on repeated calls.
            if (hasPower == isPoweredVariant)
            {
                return;
            }
            
            string variantPath = currentPath;
            
            if (hasPower && !isPoweredVariant)
            {
                variantPath = currentPath.Replace("-unpowered", "-powered");
            }
            
            if (!hasPower && isPoweredVariant)
            {
                variantPath = currentPath.Replace("-powered", "-unpowered");
            }

            // Swap the stack to the variant's item, keeping its charge and other attributes.
            Item variant = api?.World.GetItem(new AssetLocation(code.Domain, variantPath));
            // If no item is registered under the new code, the stack is left as it is.
            if (variant == null) return;
            slot.Itemstack = new ItemStack(variant, slot.Itemstack.StackSize) { Attributes = slot.Itemstack.Attributes };
            // UPDATE decides whether the slot is marked dirty here.
            if (UPDATE) slot.MarkDirty();
        }
        // Display power information in item description
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            // Display variant-specific status
            if (inSlot.Itemstack != null && Code.Path.Contains("head"))
            {
                string variant = GetPowerVariant(inSlot.Itemstack);
                string variantInfo = "";
                switch (variant)
                {
                    case "powered": variantInfo = Lang.Get("hazmatsuit:visor-powered", "Visor: Active (Green)"); break;
                    case "low": variantInfo = Lang.Get("hazmatsuit:visor-low-power", "Visor: Low Power (Yellow)"); break;
                    case "dead": variantInfo = Lang.Get("hazmatsuit:visor-dead", "Visor: Offline (Dark)"); break;
                }

                if (!string.IsNullOrEmpty(variantInfo))
                {
                    dsc.AppendLine(variantInfo);
                }
            }

            double powerHours = GetPowerHours(inSlot.Itemstack);
            // Example: 12 of 48 hours gives a percentage of 25.
            double percentage = (powerHours / MaxPowerHours) * 100;

            if (powerHours > 0)
            {
                dsc.AppendLine(Lang.Get("hazmatsuit:power-remaining", $"Power: {powerHours:F1}/{MaxPowerHours:F0} hours ({percentage:F0}%)"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("hazmatsuit:power-depleted-short", "Power: DEPLETED"));
            }
        }

        public override string GetHeldTpUseAnimation(ItemSlot activeHotbarSlot, Entity forEntity)
        {
            return base.GetHeldTpUseAnimation(activeHotbarSlot, forEntity);
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            return base.GetHeldInteractionHelp(inSlot);
        }

        // Handle item dropped on ground
        public override void OnGroundIdle(EntityItem entityItem)
        {
            base.OnGroundIdle(entityItem);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
        }
    }
}
