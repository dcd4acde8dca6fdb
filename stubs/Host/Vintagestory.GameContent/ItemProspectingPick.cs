// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.GameContent
{
    /// <summary>The prospecting pick in density mode: breaking a block with it reports the ore blocks within 8 blocks around.</summary>
    public class ItemProspectingPick : Item
    {
        /// <summary>
        /// Unlike the game's pick, which has tool modes and can also probe in node mode, this stub
        /// always probes in density mode.
        /// </summary>
        public override bool OnBlockBrokenWith(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, BlockSelection blockSel, float dropQuantityMultiplier = 1)
        {
            ProbeBlockDensityMode(world, byEntity, itemslot, blockSel);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ProbeBlockDensityMode(IWorldAccessor world, Entity byEntity, ItemSlot itemslot, BlockSelection blockSel)
        {
            if (world.Side != EnumAppSide.Server || !(byEntity is EntityPlayer eplr) || !(world.PlayerByUid(eplr.PlayerUID) is IServerPlayer splr)) return;
            world.BlockAccessor.BreakBlock(blockSel.Position, splr);
            PrintProbeResults(world, splr, itemslot, blockSel.Position);
        }

        /// <summary>Tells the player how many ore blocks of each kind lie within 8 blocks of pos.</summary>
        protected virtual void PrintProbeResults(IWorldAccessor world, IServerPlayer splr, ItemSlot itemslot, BlockPos pos)
        {
            // The game's pick reports ore density from its deposit data, while this stub counts
            // the ore blocks in a cube around the broken block.
            var counts = new SortedDictionary<string, int>();
            world.BlockAccessor.WalkBlocks(pos.AddCopy(-8), pos.AddCopy(8), (block, x, y, z) =>
            {
                if (block.BlockMaterial != EnumBlockMaterial.Ore) return;
                counts.TryGetValue(block.Code.ToString(), out int n);
                counts[block.Code.ToString()] = n + 1;
            });
            string reading = counts.Count == 0 ? "none" : string.Join(", ", counts.Select(c => c.Key + " x" + c.Value));
            splr.SendMessage(GlobalConstants.InfoLogChatGroup, "Probe results: " + reading, EnumChatType.Notification);
        }
    }
}
