/*
 * Base for block entity behaviors that reports whether the block's code name marks it burned.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;

namespace ElectricalProgressive.Content.Block
{
    public abstract class BEBehaviorBase : BlockEntityBehavior
    {
        /// <summary>
        /// Case-sensitive substring match anywhere in the name's path.
        /// </summary>
        public bool IsBurned => Block.Code.GetName().Contains("burned");
        protected BEBehaviorBase(BlockEntity blockentity) : base(blockentity)
        {
        }
    }
}
