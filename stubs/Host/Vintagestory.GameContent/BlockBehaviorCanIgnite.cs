// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Marks a block (a torch, a fire pit ...) that can light things.</summary>
    public class BlockBehaviorCanIgnite : BlockBehavior
    {
        public BlockBehaviorCanIgnite(Block block) : base(block) { }

        /// <summary>Held on an ignitable block, the igniting block lights it as a fire starter does.</summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling)
        {
            if (!IgniteHelper.Start(byEntity, blockSel)) return;
            handHandling = EnumHandHandling.PreventDefault;
            handling = EnumHandling.PreventDefault;
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling)
            => IgniteHelper.Step(secondsUsed, byEntity, blockSel);

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandling handling) { }

        /// <summary>One stack of each block that can ignite, and of the firestarter items when asked.</summary>
        public static List<ItemStack> CanIgniteStacks(ICoreAPI api, bool withFirestarter)
            => api.World.Collectibles
                .Where(c => (c is Block b && b.GetBehavior<BlockBehaviorCanIgnite>() != null) || (withFirestarter && c.Code?.Path == "firestarter"))
                .Select(c => new ItemStack(c)).ToList();
    }
}
