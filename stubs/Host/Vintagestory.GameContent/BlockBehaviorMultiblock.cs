// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
namespace Vintagestory.GameContent
{
    /// <summary>A block that fills a SizeX x SizeY x SizeZ box of cells; the controller sits at cposition within it.</summary>
    public class BlockBehaviorMultiblock : BlockBehavior
    {
        public int SizeX = 1, SizeY = 1, SizeZ = 1;
        public Vec3i ControllerPositionRel = new Vec3i();

        public BlockBehaviorMultiblock(Block block) : base(block) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            SizeX = properties?["sizex"].AsInt(1) ?? 1;
            SizeY = properties?["sizey"].AsInt(1) ?? 1;
            SizeZ = properties?["sizez"].AsInt(1) ?? 1;
            ControllerPositionRel = properties?["cposition"].AsObject<Vec3i>(null) ?? new Vec3i();
        }

        /// <summary>Calls onBlock for each cell of the box (the controller's too) until it returns false.</summary>
        public void IterateOverEach(BlockPos controllerPos, ActionConsumable<BlockPos> onBlock)
        {
            for (int dx = 0; dx < SizeX; dx++)
                for (int dy = 0; dy < SizeY; dy++)
                    for (int dz = 0; dz < SizeZ; dz++)
                    {
                        var pos = controllerPos.AddCopy(dx - ControllerPositionRel.X, dy - ControllerPositionRel.Y, dz - ControllerPositionRel.Z);
                        if (!onBlock(pos)) return;
                    }
        }
    }
}
