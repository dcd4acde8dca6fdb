using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace daldania;

/// <summary>
/// Holds the galileo's state index (1, 2, ...): each interaction moves to the next state that has a
/// shapes/block/galileo-&lt;n&gt;.json, after the last back to 1. The client draws the state's mesh
/// from BlockGalileo's cache.
/// </summary>
public class BlockEntityGalileo : BlockEntity
{
    public int State { get; private set; } = 1;

    public void NextState()
    {
        int next = State + 1;
        var shapeLoc = new AssetLocation(Block.Code.Domain, $"shapes/block/galileo-{next}.json");
        State = Api.Assets.Exists(shapeLoc) ? next : 1;
        MarkDirty(true);
        Api.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        if (Api is ICoreClientAPI capi && Block is BlockGalileo galileo)
        {
            mesher.AddMeshData(galileo.GetOrCreateMeshData(capi, State));
            return true;
        }

        return base.OnTesselation(mesher, tessThreadTesselator);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        tree.SetInt("state", State);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);
        State = tree.GetInt("state", 1);
        RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
    }
}
