/*
 * Base block for BlockNetheriteRM and BlockXegoniteRM; its constructor, OnLoaded and
 * GetHeldItemInfo only forward to Block, so subclasses start from stock behaviour.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.block;

#nullable disable

public class BlockMultiblockMagicFrameRM : Block
{
    public BlockMultiblockMagicFrameRM() : base()
    {
    }


    /// <summary>
    /// Subclasses call this first in their own OnLoaded, so setup added here runs before they reset
    /// their research state.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }


}
