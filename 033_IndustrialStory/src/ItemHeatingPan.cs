/*
 * Static helpers for a heating pan's fill, which is kept as an integer stack attribute. They
 * recognise a fill source and use up one unit of it. A source is a sand-material block, or a
 * liquid container that holds at least one litre of "waterportion". IsFillSource and
 * TryConsumeFillSource repeat the same tests, so a change to one must be made in the other.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    /// <summary>
    /// A heating pan that can be filled with sand or water.
    /// </summary>
    public class ItemHeatingPan : Item
    {
        /// <summary>
        /// Stack attribute key holding the pan's fill.
        /// </summary>
        public const string FillAttr = "panFill";

        public static PanFill GetFill(ItemStack stack)
        {
            // A null stack or missing attributes give None, and so does a stack that has no fill
            // key.
            return stack?.Attributes == null ? PanFill.None : (PanFill)stack.Attributes.GetInt(FillAttr, (int)PanFill.None);
        }

        public static void SetFill(ItemStack stack, PanFill fill)
        {
            // Does nothing when the stack or its attributes are null.
            stack?.Attributes?.SetInt(FillAttr, (int)fill);
        }

        public static bool IsFillSource(ItemStack stack)
        {
            if (stack?.Collectible == null) return false;
            if (stack.Block != null && stack.Block.BlockMaterial == EnumBlockMaterial.Sand) return true;
            if (stack.Collectible is BlockLiquidContainerBase container)
            {
                ItemStack contents = container.GetContent(stack);
                return contents?.Collectible?.Code?.Path == "waterportion" && container.GetCurrentLitres(stack) >= 1;
            }
            return false;
        }

        public static PanFill TryConsumeFillSource(ItemSlot heldSlot)
        {
            ItemStack stack = heldSlot?.Itemstack;
            if (stack?.Collectible == null) return PanFill.None;
            if (stack.Block != null && stack.Block.BlockMaterial == EnumBlockMaterial.Sand)
            {
                // Sand costs one block from the held stack.
                heldSlot.TakeOut(1);
                heldSlot.MarkDirty();
                return PanFill.Sand;
            }
            if (stack.Collectible is BlockLiquidContainerBase container)
            {
                ItemStack contents = container.GetContent(stack);
                if (contents?.Collectible?.Code?.Path == "waterportion" && container.GetCurrentLitres(stack) >= 1)
                {
                    WaterTightContainableProps props = container.GetContentProps(stack);
                    // Takes one litre's worth of portions. With ItemsPerLitre of 100, that is 100
                    // portions; without content props it takes 1.
                    int portions = props != null ? (int)props.ItemsPerLitre : 1;
                    container.TryTakeContent(stack, portions);
                    heldSlot.MarkDirty();
                    return PanFill.Water;
                }
            }
            return PanFill.None;
        }
    }
}
