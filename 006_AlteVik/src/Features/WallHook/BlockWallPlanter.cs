/*
 * Runs the base placement, then writes the facing angle into the new wall planter entity and marks
 * both the entity and the block dirty, so the pot draws turned to its wall.
 */
namespace AlteVik.Features.WallHook;

/// <summary>
/// Clay planter variant that mounts flat against a wall and rotates with its facing variant.
/// </summary>
public sealed class BlockWallPlanter : BlockPlantContainer
{
    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer? byPlayer, BlockSelection blockSel, ItemStack? byItemStack)
    {
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack))
        {
            return false;
        }

        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityWallPlanter be)
        {
            be.MeshAngle = GetMeshAngleRad();
            be.MarkDirty(true);
        }

        world.BlockAccessor.MarkBlockDirty(blockSel.Position);
        return true;
    }

    /// <summary>
    /// Maps the last code variant to a Y angle in radians. For example, "east" gives π/2 + π ≈
    /// 4.712, "south" gives π, "west" gives π/2, and "north" or any unknown variant gives 0.
    /// </summary>
    internal float GetMeshAngleRad()
    {
        return Code.EndVariant() switch
        {
            "east" => GameMath.PIHALF + GameMath.PI,
            "south" => GameMath.PI,
            "west" => GameMath.PIHALF,
            _ => 0f,
        };
    }
}
