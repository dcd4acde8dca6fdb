// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Marks a block (a torch, a fire pit ...) that can light things.</summary>
    public class BlockBehaviorCanIgnite : BlockBehavior
    {
        public BlockBehaviorCanIgnite(Block block) : base(block) { }

        /// <summary>One stack of each block that can ignite, and of the firestarter items when asked.</summary>
        public static List<ItemStack> CanIgniteStacks(ICoreAPI api, bool withFirestarter)
            => api.World.Collectibles
                .Where(c => (c is Block b && b.GetBehavior<BlockBehaviorCanIgnite>() != null) || (withFirestarter && c.Code?.Path == "firestarter"))
                .Select(c => new ItemStack(c)).ToList();
    }
}
