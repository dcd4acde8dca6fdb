/*
 * Draws the hanging shelf on the client from a mesh it builds itself, and hands display drawing to
 * the shelf display behavior. The shelf's material comes from a variant cache filled from tree
 * attributes and written back to them. Initialize, FromTreeAttributes and OnExchanged mark the
 * cached mesh dirty. The next OnTesselation then rebuilds it, with material textures, and adds it
 * turned about the block's centre. Removal or unload drops the mesh and marks it dirty again, so a
 * reused entity rebuilds it. On the server only the base setup and the footprint repair do
 * anything.
 */
using AlteVik.Shared.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.HangingShelf
{
    public sealed class BlockEntityHangingShelf : BlockEntity
    {
        /// <summary>
        /// Maps the "aged" material key to a texture path template, where "{material}" is a
        /// placeholder. RebuildStaticBlockMesh passes this to CreateTextureSource. Keys are
        /// compared ordinally, so they are case-sensitive.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> MaterialTextureTemplates = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["aged"] = "game:block/wood/debarked/{material}"
        };

        /// <summary>
        /// Starts on the "oak" material. FromTreeAttributes can update it, and ToTreeAttributes
        /// passes the outgoing tree to it so the material is saved and synced.
        /// </summary>
        private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
        private ICoreClientAPI capi;
        private MeshData staticBlockMesh;
        /// <summary>
        /// Starts true so the first client tesselation always builds the mesh.
        /// </summary>
        private bool staticBlockMeshDirty = true;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Runs on both sides, before the client-only early return below.
            MultiblockFootprintRepair.EnsureMonolithicFootprint(api, Block, Pos);
            if (api.Side != EnumAppSide.Client)
            {
                return;
            }

            capi = api as ICoreClientAPI;
            staticBlockMeshDirty = true;
            SyncDisplayMeshAngle();
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            blockVariantMesh.UpdateFromTreeAttributes(tree);
            // Marked dirty on the server as well, where it is harmless because only the client
            // builds meshes; the incoming tree may have changed the material.
            staticBlockMeshDirty = true;
            if (worldForResolving.Side != EnumAppSide.Client)
            {
                return;
            }

            SyncDisplayMeshAngle();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            blockVariantMesh.EnsureTreeAttributes(tree);
        }

        public override void OnExchanged(Block block)
        {
            base.OnExchanged(block);
            staticBlockMeshDirty = true;
            SyncDisplayMeshAngle();
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Returning true with nothing added means the engine does not draw its default block
            // mesh either, so a server call or a shape-less block draws nothing here.
            if (Api?.Side != EnumAppSide.Client || capi == null || Block?.Shape == null)
            {
                return true;
            }

            // The mesh is rebuilt only when it is flagged dirty or missing, so repeated
            // retesselation reuses it.
            if (staticBlockMeshDirty || staticBlockMesh == null)
            {
                RebuildStaticBlockMesh();
            }

            if (staticBlockMesh != null)
            {
                mesher.AddMeshData(staticBlockMesh, GetStaticBlockMeshMatrix(), 1);
            }

            // This is a different behavior type from the BEBehaviorDisplay that
            // SyncDisplayMeshAngle adjusts; it draws the displayed items on top of the shelf mesh.
            var displayBehavior = GetBehavior<BEBehaviorHangingShelfDisplay>();
            displayBehavior?.OnTesselation(mesher, tessThreadTesselator);
            return true;
        }

        public override void OnBlockRemoved()
        {
            DisposeClientResources();
            base.OnBlockRemoved();
        }

        public override void OnBlockUnloaded()
        {
            DisposeClientResources();
            base.OnBlockUnloaded();
        }

        private void RebuildStaticBlockMesh()
        {
            if (capi == null || Block?.Shape == null)
            {
                // Marked clean even on failure, so tesselation does not retry on every pass until
                // something marks the mesh dirty again.
                staticBlockMesh = null;
                staticBlockMeshDirty = false;
                return;
            }

            Shape shape = capi.TesselatorManager.GetCachedShape(Block.Shape.Base);
            ITexPositionSource texSource = blockVariantMesh.CreateTextureSource(capi, Block, MaterialTextureTemplates);

            capi.Tesselator.TesselateShape(
                new TesselationMetaData
                {
                    TexSource = texSource,
                    IgnoreElements = Block.Shape.IgnoreElements
                },
                shape,
                out staticBlockMesh);

            staticBlockMeshDirty = false;
        }

        private float[] GetStaticBlockMeshMatrix()
        {
            // rotateY is a plain float, so the facing fallback applies only when Block or its
            // Shape is null. With rotateY 90 the mesh moves to the cell centre (0.5, 0, 0.5),
            // turns, and moves back, so it pivots inside its own cell.
            float rotateY = Block?.Shape?.rotateY ?? BlockBoxUtil.GetFacingYRotationDeg(Block);
            return new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(rotateY)
                .Translate(-0.5f, 0f, -0.5f)
                .Values;
        }

        private void SyncDisplayMeshAngle()
        {
            if (Api?.Side != EnumAppSide.Client || Block?.Shape == null)
            {
                return;
            }

            var displayBehavior = GetBehavior<BEBehaviorDisplay>();
            if (displayBehavior != null)
            {
                // Forced to zero whenever the block shape is known on the client; Initialize,
                // FromTreeAttributes and OnExchanged each call this.
                displayBehavior.MeshAngleRad = 0f;
            }
        }

        private void DisposeClientResources()
        {
            staticBlockMesh = null;
            staticBlockMeshDirty = true;
        }
    }
}
