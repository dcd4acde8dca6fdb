using System;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    /// <summary>
    /// Cupellation cupel: a smelting container that turns lead carrying silver into silver
    /// and becomes a lead-impregnated cupel.
    /// </summary>
    public class BlockCupel : BlockSmeltingContainer, IHasCookingSlots
    {
        const string SilverGradeKey = "silverGrade";
        /// <summary>
        /// Lead is always treated as melting at 1000 degrees over 40 seconds, whatever the input.
        /// </summary>
        const float CupellationTemp = 1000f;
        const float CupellationDuration = 40f;

        public override float GetMeltingPoint(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
        {
            return CupellationTemp;
        }

        public override float GetMeltingDuration(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot)
        {
            return CupellationDuration;
        }

        public override bool CanSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemStack inputStack, ItemStack outputStack)
        {
            // Smelting goes ahead as soon as any one slot holds lead; other slots are ignored and
            // later cleared.
            foreach (var slot in cookingSlotsProvider.Slots)
            {
                if (slot.Itemstack != null && IsLead(slot.Itemstack)) return true;
            }
            return false;
        }

        public override void DoSmelt(IWorldAccessor world, ISlotProvider cookingSlotsProvider, ItemSlot inputSlot, ItemSlot outputSlot)
        {
            var slots = cookingSlotsProvider.Slots;

            double silver = 0;   // silver units contained in the lead
            int absorbed = 0;    // lead units taken up by the cupel
            foreach (var slot in slots)
            {
                var stack = slot.Itemstack;
                if (stack == null || !IsLead(stack)) continue;
                // The silver grade is stored per stack as a fraction of units. For example, grade
                // 0.02 on one 100-unit ingot gives 2 silver units.
                double grade = stack.Attributes?.GetDouble(SilverGradeKey, 0) ?? 0;
                // Total units equal units per item times stack size; 4 nuggets at smelting ratio
                // 20 give 5 each, so 20 units.
                int units = LeadUnits(stack) * stack.StackSize;
                silver += grade * units;
                absorbed += units;
            }

            // Every cooking slot is emptied, so any non-lead items in them are lost as well.
            foreach (var slot in slots) slot.Itemstack = null;

            // Silver is rounded up, so any silver content at all yields at least one unit. For
            // example, 12.3 rounds to 13, giving 2 bits and 3 buttons.
            int silverUnits = (int)Math.Ceiling(silver);
            if (silverUnits > 0)
            {
                // every 5 units give one silver bit in slot 0; the remainder becomes buttons in slot 1
                int lumpUnits = silverUnits / 5;
                int buttons   = silverUnits % 5;

                if (lumpUnits > 0)
                {
                    var lump = world.GetItem(new AssetLocation("game:metalbit-silver"));
                    if (lump != null) slots[0].Itemstack = new ItemStack(lump, lumpUnits);
                }
                if (buttons > 0)
                {
                    var btn = world.GetItem(new AssetLocation("industrialstory:metalbutton-silver"));
                    if (btn != null) slots[1].Itemstack = new ItemStack(btn, buttons);
                }
            }

            // The cupel becomes the "impregnated" variant, keeping its temperature and
            // recording how much lead it absorbed.
            var impregnated = world.GetBlock(CodeWithVariant("type", "impregnated"));
            // The cupel is replaced only if the impregnated variant exists; otherwise the input
            // stays as it is, though the slots are already cleared.
            if (impregnated != null)
            {
                // The temperature is read before the stack is replaced, so the hot cupel does not
                // reset to cold.
                float currentTemp = inputSlot.Itemstack.Collectible.GetTemperature(world, inputSlot.Itemstack);
                var converted = new ItemStack(impregnated, 1);
                converted.Collectible.SetTemperature(world, converted, currentTemp, true);
                if (absorbed > 0)
                    converted.Attributes.SetInt("absorbedLead", absorbed);
                inputSlot.Itemstack = converted;
            }

            inputSlot.MarkDirty();
            foreach (var slot in slots) slot.MarkDirty();
        }

        /// <summary>True for items whose metal variant is lead, or, without a metal variant,
        /// whose code contains "-lead".</summary>
        static bool IsLead(ItemStack stack)
        {
            if (stack?.Collectible == null) return false;
            // The metal variant takes priority, so an item with a non-lead metal variant is never
            // lead, even if its path contains "-lead".
            if (stack.Collectible.Variant != null && stack.Collectible.Variant.TryGetValue("metal", out string metal))
                return metal == "lead";
            return stack.Collectible.Code?.Path?.Contains("-lead") == true;
        }

        /// <summary>Lead units in one item, derived from its smelting ratio; ingots without
        /// smelting data count as 100 units, anything else as 0.</summary>
        static int LeadUnits(ItemStack stack)
        {
            var cp = stack.Collectible.CombustibleProps;
            // Units follow 100 divided by the smelting ratio with integer division. For example,
            // ratio 20 gives 5 units and ratio 3 gives 33.
            if (cp?.SmeltedStack?.ResolvedItemstack != null && cp.SmeltedRatio > 0) return 100 / cp.SmeltedRatio;
            if (stack.Collectible.Code?.Path?.StartsWith("ingot-") == true) return 100;
            return 0;
        }
    }
}
