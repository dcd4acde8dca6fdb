// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The block of a chiselled block (its block entity is a BlockEntityChisel).</summary>
    public class BlockChisel : Block
    {
        /// <summary>The block itself, carrying its block entity's materials, voxel boxes and name; without one, the plain block.</summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, Vintagestory.API.MathTools.BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (!(world.BlockAccessor.GetBlockEntity(pos) is BlockEntityMicroBlock be)) return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
            var stack = new ItemStack(this);
            be.ToTreeAttributes(stack.Attributes);
            foreach (var key in new[] { "posx", "posy", "posz" }) stack.Attributes.RemoveAttribute(key);
            return new[] { stack };
        }
    }
}
