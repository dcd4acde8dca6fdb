/*
 * A display behaviour that renders each filled inventory slot's cached item mesh at that slot's
 * transform, and hooks the container so that inventory changes mark the block entity dirty. Meshes
 * and transforms are built lazily on the first tesselation.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.Collectibles
{
    public sealed class BEBehaviorCollectiblesDisplay : BEBehaviorDisplay
    {
        public BEBehaviorCollectiblesDisplay(BlockEntity blockentity)
            : base(blockentity)
        {
        }

        public override string ClassCode => "collectiblesdisplay";

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);

            // The container is initialised again with this block entity's position and a change
            // callback, so any slot change calls MarkDirty(true) and the block is re-tesselated
            // with the new contents.
            container.Init(api, () => Pos, delegate
            {
                Blockentity.MarkDirty(true);
            });
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Mesh generation runs lazily here, so TfMatrices may still be null on the first call
            // if generation produced no transforms.
            if (!meshesGenerated)
            {
                generateMeshes();
            }

            if (TfMatrices == null)
            {
                // Returning false keeps the block's own mesh; only the item meshes are skipped.
                return false;
            }

            // Stacks loaded from saved data are resolved against the world's registry first, so
            // slots with unresolved stacks are not drawn.
            inventory.ResolveBlocksOrItems();

            foreach (KeyValuePair<string, ItemSlot> keyValuePair in inventory.SlotsByslotId)
            {
                string name;
                ItemSlot itemSlot;
                keyValuePair.Deconstruct(out name, out itemSlot);

                // A slot is drawn only if it holds a stack with a collectible code and its slot id
                // has a non-null transform; slots without a transform are silently skipped.
                if (!itemSlot.Empty && !(itemSlot.Itemstack?.Collectible?.Code == null)
                    && TfMatrices.TryGetValue(name, out float[] tfMatrix) && tfMatrix != null)
                {
                    mesher.AddMeshData(getCachedMesh(itemSlot), tfMatrix, 1);
                }
            }

            // False leaves the default block mesh in place; the item meshes are added on top of
            // it.
            return false;
        }
    }
}
