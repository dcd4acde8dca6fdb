/*
 * Draws its block rotated about the vertical axis by a stored radian angle. MeshAngle is saved and
 * loaded under "meshAngle", and loading clears the cached mesh. On the client, tesselation builds
 * the plain block mesh once and keeps it unrotated. Each pass clones that mesh and rotates the
 * copy by MeshAngle around the block centre.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace ExpandedBeekeeping
{
    public class BlockEntityHiveFrame : BlockEntity
    {
        /// <summary>
        /// Rotation in radians about the Y axis; 0 draws the mesh as tesselated.
        /// </summary>
        public float MeshAngle;

        // Cached block mesh for cheap rotation on the client.
        MeshData cachedMesh;

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            MeshAngle = tree.GetFloat("meshAngle");
            // Drop the cached mesh so the next tesselation rebuilds it after a load or sync.
            cachedMesh = null;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("meshAngle", MeshAngle);
        }

        private void EnsureMesh(ITesselatorAPI tesselator)
        {
            if (cachedMesh != null) return;
            // Fills the cache from the block's own shape; later calls reuse it.
            tesselator.TesselateBlock(Block, out cachedMesh);
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Never run "re-mesh" logic on the server, and avoid null Api calls.
            if (Api == null || Api.Side != EnumAppSide.Client)
            {
                // Returning false leaves this block to the default tesselation.
                return false;
            }

            EnsureMesh(tesselator);

            MeshData toRender = cachedMesh;
            if (MeshAngle != 0)
            {
                // Cloning keeps the cached mesh unrotated, so angle changes need no rebuild.
                toRender = toRender.Clone().Rotate(Vec3f.Half, 0, MeshAngle, 0);
            }

            mesher.AddMeshData(toRender);
            return true;
        }
    }
}
