// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A crucible holding molten metal: its contents stack and the units of it, kept in the stack's attributes.</summary>
    public class BlockSmeltedContainer : Block
    {
        public void SetContents(ItemStack containerStack, ItemStack contents, int units)
        {
            containerStack.Attributes.SetItemstack("contents", contents);
            containerStack.Attributes.SetInt("units", units);
        }

        public KeyValuePair<ItemStack, int> GetContents(IWorldAccessor world, ItemStack containerStack)
        {
            var stack = containerStack.Attributes.GetItemstack("contents");
            stack?.ResolveBlockOrItem(world);
            return new KeyValuePair<ItemStack, int>(stack, containerStack.Attributes.GetInt("units"));
        }
    }
}
