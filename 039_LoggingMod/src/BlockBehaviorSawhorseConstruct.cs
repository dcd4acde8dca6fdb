/*
 * Supplies the interaction hint for a container block that can be built into a sawhorse. When any
 * slot of its block entity inventory holds an item whose path contains stick, with at least 18
 * items, the hint lists every registered knife as the tool to right-click with. Only the help text
 * is built here; no interaction handler is defined.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace LoggingMod
{
    public class BlockBehaviorSawhorseConstruct : BlockBehavior
    {
        public const int RequiredSticks = 18;

        public BlockBehaviorSawhorseConstruct(Block block) : base(block)
        {
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(
            IWorldAccessor world,
            BlockSelection selection,
            IPlayer forPlayer,
            ref EnumHandling handling)
        {
            var be = world.BlockAccessor.GetBlockEntity(selection.Position) as IBlockEntityContainer;
            if (be == null)
            {
                return Array.Empty<WorldInteraction>();
            }

            // The loop returns on the first qualifying slot, so several stick stacks still yield a
            // single hint. Sticks spread over slots that each hold fewer than 18 yield none.
            for (int slotRynd = 0; slotRynd < be.Inventory.Count; slotRynd++)
            {
                var slot = be.Inventory[slotRynd];
                if (slot?.Itemstack?.Collectible?.Code?.Path?.Contains("stick") == true
                    && be.Inventory[slotRynd].StackSize >= RequiredSticks)
                {
                    var toolItems = world.Collectibles
                        .Where(c => c?.Tool == EnumTool.Knife)
                        .Select(c => new ItemStack(c, 1))
                        .ToArray();

                    return new WorldInteraction[]
                    {
                        new WorldInteraction
                        {
                            ActionLangCode = "loggingmod:wi-stickpile-build-sawhorse",
                            MouseButton = EnumMouseButton.Right,
                            Itemstacks = toolItems
                        }
                    };
                }
            }

            return Array.Empty<WorldInteraction>();
        }
    }
}
