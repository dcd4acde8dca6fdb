// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A block whose item stack carries contents, kept in the stack's "contents" tree under "0", "1", ...</summary>
    public class BlockContainer : Block
    {
        public virtual ItemStack[] GetContents(IWorldAccessor world, ItemStack itemstack)
        {
            var tree = itemstack?.Attributes?.GetTreeAttribute("contents");
            if (tree == null) return new ItemStack[0];
            var stacks = new ItemStack[tree.Count];
            for (int i = 0; i < stacks.Length; i++)
            {
                stacks[i] = tree.GetItemstack(i.ToString());
                stacks[i]?.ResolveBlockOrItem(world);
            }
            return stacks;
        }

        /// <summary>Whether the container stack holds nothing.</summary>
        public bool IsEmpty(ItemStack itemstack) => (GetNonEmptyContents(api?.World, itemstack)?.Length ?? 0) == 0;
        public ItemStack[] GetNonEmptyContents(IWorldAccessor world, ItemStack itemstack) => GetContents(world, itemstack)?.Where(s => s != null).ToArray();

        /// <summary>The picked stack carries the block entity's contents.</summary>
        public override ItemStack OnPickBlock(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos)
        {
            var stack = base.OnPickBlock(world, pos);
            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntityContainer be) SetContents(stack, be.GetContentStacks());
            return stack;
        }

        /// <summary>Broken, it drops itself with the block entity's contents.</summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
            => new[] { OnPickBlock(world, pos) };

        public virtual void SetContents(ItemStack containerStack, ItemStack[] stacks)
        {
            var tree = new TreeAttribute();
            for (int i = 0; i < (stacks?.Length ?? 0); i++) tree.SetItemstack(i.ToString(), stacks[i]);
            containerStack.Attributes.SetAttribute("contents", tree);
        }
    }
}
