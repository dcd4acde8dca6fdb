using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace IndustrialStory;

/// <summary>
/// Block entity for multiblock dummy positions that redirect interactions to the core
/// </summary>
public class BEMultiblockDummy : BlockEntity, IBellowsAirReceiver
{
    /// <summary>
    /// Offset from this dummy position to the core position
    /// </summary>
    public Vec3i OffsetToCore { get; private set; } = new Vec3i(0, 0, 0);

    /// <summary>
    /// I/O type of this specific dummy position
    /// </summary>
    public EnumMultiblockIO IOType { get; private set; }

    /// <summary>
    /// The original block this dummy replaced (for mesh replication)
    /// </summary>
    public int OriginalBlockId { get; private set; }

    /// <summary>
    /// Cached mesh of the original block
    /// </summary>
    private MeshData? originalMesh;

    /// <summary>
    /// Gets the core position of the multiblock
    /// </summary>
    public BlockPos CorePos => Pos.AddCopy(OffsetToCore.X, OffsetToCore.Y, OffsetToCore.Z);

    /// <summary>
    /// Sets the offset to the core and dummy type
    /// </summary>
    public void SetOffset(Vec3i offset, EnumMultiblockIO ioType = EnumMultiblockIO.None, int originalBlockId = 0)
    {
        // A core at the dummy's own position is the default when unset or loaded without offsets.
        OffsetToCore = offset;
        IOType = ioType;
        OriginalBlockId = originalBlockId;
        // Sends the values to clients so they can redraw with the original block's mesh.
        MarkDirty(true);
    }

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        if (api.Side == EnumAppSide.Client)
        {
            GenerateOriginalMesh();
        }
    }

    /// <summary>
    /// Gets the core multiblock entity
    /// </summary>
    public IMultiblockCore? GetCore()
    {
        return Api.World.BlockAccessor.GetBlockEntity(CorePos) as IMultiblockCore;
    }

    /// <summary>
    /// Gets the core block entity
    /// </summary>
    public BlockEntity? GetCoreEntity()
    {
        return Api.World.BlockAccessor.GetBlockEntity(CorePos);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        tree.SetInt("offsetX", OffsetToCore.X);
        tree.SetInt("offsetY", OffsetToCore.Y);
        tree.SetInt("offsetZ", OffsetToCore.Z);
        tree.SetInt("ioType", (int)IOType);
        tree.SetInt("originalBlockId", OriginalBlockId);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);

        // Kept to rebuild the client mesh only when the stored block actually changes.
        var oldOriginalBlockId = OriginalBlockId;

        OffsetToCore = new Vec3i(
            tree.GetInt("offsetX", 0),
            tree.GetInt("offsetY", 0),
            tree.GetInt("offsetZ", 0)
        );
        IOType = (EnumMultiblockIO)tree.GetInt("ioType", 0);
        OriginalBlockId = tree.GetInt("originalBlockId", 0);

        // Api is null before Initialize, so a first load leaves the mesh to Initialize.
        if (Api?.Side == EnumAppSide.Client && OriginalBlockId != oldOriginalBlockId)
        {
            GenerateOriginalMesh();
        }
    }

    private void GenerateOriginalMesh()
    {
        // Id 0 means no original block; nothing extra is drawn.
        if (OriginalBlockId == 0)
        {
            originalMesh = null;
            return;
        }

        var originalBlock = Api.World.GetBlock(OriginalBlockId);
        if (originalBlock == null)
        {
            originalMesh = null;
            return;
        }

        ((ICoreClientAPI)Api).Tesselator.TesselateBlock(originalBlock, out originalMesh);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        if (originalMesh != null)
        {
            // Returning true replaces the dummy block's own drawing with the original block's
            // mesh.
            mesher.AddMeshData(originalMesh, 1);
            return true;
        }
        return false;
    }

    // IBellowsAirReceiver implementation
    public void BlowAirInto(IWorldAccessor world, BlockPos pos, float amount, BlockFacing direction)
    {
        // Only work on AirInput dummies
        if ((IOType & EnumMultiblockIO.AirInput) == 0)
            return;

        // Forward to core
        if (GetCoreEntity() is IBellowsAirReceiver core)
        {
            // The core position is passed instead of this one, so the core sees the air as blown
            // into itself.
            core.BlowAirInto(world, CorePos, amount, direction);
        }
    }
}
