/*
 * Base class for the multiblock frame blocks, holding one particle system that is readied when the
 * block loads. The research stones built on it reach this system through the protected field after
 * calling base.OnLoaded.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block;

public class BlockMultiblockMagicFrameRM : Block
{
    /// <summary>
    /// Subclasses spawn particles through this field, and it is prepared by InitEntityParticles in
    /// OnLoaded.
    /// </summary>
    protected readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();


    public BlockMultiblockMagicFrameRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        ParticleSystem.InitEntityParticles();
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
