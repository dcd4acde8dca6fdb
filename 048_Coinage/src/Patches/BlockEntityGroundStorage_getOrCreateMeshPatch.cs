/*
 * Harmony patches that replace ground-storage pile rendering for coins and planchets with a
 * generated shape. The shape is a grid of stacked coins with seeded jitter and rotation. The
 * getOrCreateMesh prefix returns a cached mesh if one exists. Otherwise it builds the shape with
 * GenerateCoinStackShape, tesselates it, then caches and uploads the result through private
 * members reached via Accessors. When a coin's type is still unknown on the client, the prefix
 * draws nothing. The Initialize postfix then waits for that type's load event and triggers a
 * redraw, so the prefix runs again with the type available.
 */
using Coinage.Extensions;
using Coinage.Items;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace Coinage.Patches
{
    [HarmonyPatch(typeof(BlockEntityGroundStorage))]
    class BlockEntityGroundStorage_getOrCreateMeshPatch
    {
        /// <summary>
        /// Runs only client-side and only when the pile's first non-empty slot holds an ItemCoin
        /// whose coin type cannot yet be resolved.
        /// </summary>
        [HarmonyPatch(nameof(BlockEntityGroundStorage.Initialize))]
        [HarmonyPostfix]
        public static void Initialize(ICoreAPI api, BlockEntityGroundStorage __instance, InventoryGeneric ___inventory)
        {
            if (api.IsClientSide() && ___inventory is not null && !___inventory.Empty)
            {
                var stack = ___inventory.FirstNonEmptySlot.Itemstack;
                if(stack is not null && stack.Collectible is ItemCoin && ItemCoin.GetCoinType(stack) is null)
                {
                    var coinage = api.ModLoader.GetModSystem<CoinageModSystem>(true);
                    // The local handler captures stack, api and __instance, so the subscription
                    // keeps this block entity reachable until the handler removes itself.
                    coinage.OnCoinTypeLoaded += OnCoinRegistrationReceived;

                    void OnCoinRegistrationReceived(Database.Entities.CoinType coinType)
                    {
                        // Other coin types can load first; the handler ignores them and stays
                        // subscribed until its own id arrives.
                        if(stack is not null && coinType.Id == ItemCoin.GetCoinTypeId(stack))
                        {
                            Accessors.RedrawAfterReceivingTreeAttributes(__instance, api.World);
                            // Unsubscribing after the first match means each waiting pile redraws
                            // at most once per Initialize.
                            coinage.OnCoinTypeLoaded -= OnCoinRegistrationReceived;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returning true runs the vanilla mesh builder; returning false skips it and uses
        /// __result. Non-item stacks and items other than coins and planchets always fall through
        /// to vanilla.
        /// </summary>
        [HarmonyPatch("getOrCreateMesh")]
        [HarmonyPrefix]
        public static bool getOrCreateMeshPatch(ItemStack stack, int index, BlockEntityGroundStorage __instance, ref MeshData? __result)
        {
            if (stack.Class != EnumItemClass.Item)
                return true;

            if (stack.Collectible is not ItemCoin && stack.Collectible is not ItemPlanchet)
                return true;

            // Reuses the block entity's cached mesh for this stack, so the generation below runs
            // only on a cache miss.
            var mesh = Accessors.GetMesh(__instance, stack);
            if (mesh is not null)
            {
                __result = mesh;
                return false;
            }
            var coinAttrs = stack.ItemAttributes["coinStack"];
            // The shape path comes from the item's coinStack.stackingModel attribute, resolved in
            // the coinage domain under shapes/ with a .json suffix.
            var hdShape = Shape.TryGet(__instance.Api, new AssetLocation("coinage", "shapes/" + coinAttrs["stackingModel"].AsString() + ".json"));
            if (hdShape == null)
            {
                __instance.Api.Logger.Error(
                    "Coinage: Could not find shape for item {0} at {1}. Falling back to default GroundStorage mesh generator.", 
                    stack.Item.Code, coinAttrs["stackingModel"].AsString()
                );
                return true;
            }
            // The low-detail model is optional; if it is missing, the high-detail shape serves
            // both roles.
            var ldShape = Shape.TryGet(__instance.Api, new AssetLocation("coinage", "shapes/" + coinAttrs["stackingModelLD"].AsString() + ".json")) ?? hdShape;

            // Sets the private nowTesselatingObj field before tesselation.
            Accessors.GetNowTesselatingObj(__instance) = stack.Collectible;

            // A coin whose type has not loaded gets no mesh and skips vanilla as well; the
            // Initialize postfix handles the later redraw.
            if (stack.Collectible is ItemCoin && ItemCoin.GetCoinType(stack) == null)
            {
                return false;
            }

            // Only coins contribute design voxels (the "lg" variant); planchets pass null and keep
            // the bare shape.
            var designVoxels = stack.Collectible is ItemCoin ? ItemCoin.GetDesignVoxels(stack, "lg") : null;

            string meshKey = Accessors.GetMeshCacheKey(__instance, stack);

            int id = stack.Collectible.Id;
            // rowsAndCols fills both the row and column count, so the grid is always square.
            // Missing attributes default to 1 layer, a 1x1 grid, and 0.5 for the scales and
            // offsets. The item id is the seed, so all stacks of one item get the same random
            // arrangement for a given count.
            var nowTesselatingShape = GenerateCoinStackShape(
                hdShape,
                ldShape,
                designVoxels,
                stack.StackSize,
                (short)coinAttrs["layers"].AsInt(1),
                (short)coinAttrs["rowsAndCols"].AsInt(1),
                (short)coinAttrs["rowsAndCols"].AsInt(1),
                coinAttrs["scaleXZ"].AsFloat(0.5f),
                coinAttrs["scaleY"].AsFloat(0.5f),
                coinAttrs["offsetXZ"].AsFloat(0.5f),
                coinAttrs["offsetY"].AsFloat(0.5f),
                stack.Collectible.Code.Path.Contains("square"),
                id
            );

            Accessors.GetNowTesselatingShape(__instance) = nowTesselatingShape;

            var (tesselator, cache) = ((__instance.Api as ICoreClientAPI).Tesselator, Accessors.GetMeshCache(__instance));
            // The block entity is passed as the texture source, so textures resolve through it.
            tesselator.TesselateShape("coinStoragePile", nowTesselatingShape, out mesh, __instance as ITexPositionSource);
            cache[meshKey] = mesh;

            var meshrefs = Accessors.GetUploadedMeshCache(__instance);
            // Any GPU mesh already uploaded under this key is disposed before being replaced, so
            // re-tesselating the same key does not keep the old upload alive.
            if (meshrefs.TryGetValue(meshKey, out var oldmeshref))
            {
                oldmeshref.Dispose();
            }


            var render = (__instance.Api as ICoreClientAPI).Render;
            meshrefs[meshKey] = render.UploadMultiTextureMesh(mesh);
            // Writes into the slot position's MeshRefs entry, which the block entity uses for
            // drawing.
            __instance.MeshRefs[index] = meshrefs[meshKey];
            __result = mesh;

            return false;
        }

        /// <summary>
        /// Builds one shape element per placed coin. The top coin of each grid cell uses the
        /// high-detail element and coins below it use the low-detail one. Each clone is shifted by
        /// grid position and layer, jittered, rotated, then scaled about the origin.
        /// </summary>
        static Shape GenerateCoinStackShape(Shape coinShapeHD, Shape coinShapeLD, ShapeElement[]? designVoxels, int numCoins, int maxLayers, short rows, short cols, float scaleXZ, float scaleY, float offsetXZ, float offsetY, bool isSquare, int seed)
        {
            // Returns a value in (-0.14, 0.14): a magnitude in [0, 0.14) with a random sign.
            static float getSeededFloatRandom(Random rnd) {
                float val = (float)(rnd.NextDouble() * 0.14);
                if (rnd.NextDouble() > 0.5)
                    val *= -1;
                return val;
            }

            var resultLayout = new List<(int r, int c, int l, float xOffset, float zOffset, int rotationExponent)>();
            int capacity = rows * cols * maxLayers;
            // Coins beyond rows*cols*maxLayers are not drawn; for example, a 2x2 grid with 3
            // layers shows at most 12 coins even for a stack of 20.
            int coinCnt = Math.Min(numCoins, capacity);
            // Per-cell height counter, indexed as a flat array; each placement increments one
            // entry.
            int[] layout = new int[rows * cols];

            var rnd = new Random(seed);
            // If the template element is null, the unmodified high-detail shape is returned and no
            // stacking happens.
            var templateElement = coinShapeHD.Elements[0];
            if (templateElement == null)
                return coinShapeHD;
            
            // Coin design voxels are attached as children of the element named "design"
            // (case-insensitive), with their top Y extent scaled to 65% of its value. This changes
            // the high-detail shape object passed in.
            var designElement = coinShapeHD.GetElementByName("design", StringComparison.OrdinalIgnoreCase);
            if (designElement != null && designVoxels is not null)
            {
                designVoxels.Foreach(el => 
                {
                    el.ParentElement = designElement;
                    el.To[1] *= 0.65f;
                });
                designElement.Children = designVoxels;
            }
            for (int iter = 0; iter < coinCnt; ++iter)
            {
                // The default target is the lowest cell, taking the first cell on ties, which
                // keeps the pile level as coins are added.
                var min = layout.Min();
                var elIndex = Array.IndexOf(layout, min);
                var c = elIndex % cols;
                var r = elIndex / cols;

                int rndc = rnd.Next(cols), rndr = rnd.Next(rows);

                // About 40% of the time (NextDouble above 0.6) a random cell is chosen instead,
                // but only if that cell is below maxLayers. This gives piles an uneven top.
                bool overrideChoice = rnd.NextDouble() > 0.6 && layout[rndc * cols + rndr] < maxLayers;

                int choiceCol = overrideChoice ? rndc : r;
                int choiceRow = overrideChoice ? rndr : c;
                
                // The cell's current height becomes this coin's layer; incrementing afterward
                // makes the next coin in that cell sit one layer higher.
                int layer = layout[choiceCol * cols + choiceRow];

                layout[choiceCol * cols + choiceRow]++;

                var xOffset = getSeededFloatRandom(rnd);
                var zOffset = getSeededFloatRandom(rnd);

                var rindex = rnd.Next(0,30);
                var rotOption = rnd.Next(0,3);
                var random = rnd.NextSingle();
                var random2 = rnd.NextSingle(); 

                int rotationExponent = 0;
                if (isSquare)
                {
                    // Square coins snap to multiples of 90 degrees. They are then tilted by +2
                    // when random > 0.7, or else by -2 when random2 < 0.3. For example, rotOption
                    // 2 with random 0.8 gives 182.
                    rotationExponent = rotOption * 90;

                    if (random > 0.7f)
                        rotationExponent += 2;
                    else if (random2 < 0.3f)
                        rotationExponent -= 2;
                }
                else
                {
                    // Round coins take one of 30 angles in 12-degree steps, from 0 to 348.
                    rotationExponent = rindex * 12;
                    
                }
                resultLayout.Add((choiceCol, choiceRow, layer, xOffset, zOffset, rotationExponent));
            }

            var elements = new List<ShapeElement>(resultLayout.Count);
            foreach (var item in resultLayout)
            {
                // Reads the cell's final height after all placements, so the comparison below
                // marks only the topmost coin of that cell as high detail.
                var layerHeight = layout[item.r * cols + item.c];
                bool isHighDetail = item.l == layerHeight - 1;
                ShapeElement clone;

                var src = isHighDetail ? coinShapeHD.Elements[0] : coinShapeLD.Elements[0];
                if (src == null)
                {
                    clone = templateElement.Clone();
                    elements.Add(clone);
                    continue;
                }
                clone = src.Clone();
                // Grid position and jitter shift X and Z by offsetXZ per row or column; layer
                // shifts Y by offsetY. For example, with offsetY 0.5, layer 2 rises by 1.0 before
                // scaling.
                clone.From[0] += offsetXZ * item.r + item.xOffset;
                clone.From[1] += offsetY * item.l;
                clone.From[2] += offsetXZ * item.c + item.zOffset;
                clone.To[0] += offsetXZ * item.r + item.xOffset;
                clone.To[1] += offsetY * item.l;
                clone.To[2] += offsetXZ * item.c + item.zOffset;
                clone.RotationOrigin![0] += offsetXZ * item.r + item.xOffset;
                // The rotation origin's Y is reset to 0 rather than offset, so every coin rotates
                // about the base plane.
                clone.RotationOrigin![1] = 0;
                clone.RotationOrigin![2] += offsetXZ * item.c + item.zOffset;

                // Multiplies Y by scaleY and X and Z by scaleXZ. Because it runs after offsetting,
                // the spacing between coins is scaled too.
                void scaleColumns(ShapeElement e) {
                    for (int i = 0; i < 3; i++) {
                        if (i == 1) {
                            e.From[i] *= scaleY;
                            e.To[i] *= scaleY;
                            if(e.RotationOrigin is not null)
                                e.RotationOrigin[i] *= scaleY;
                        }
                        else {
                            e.From[i] *= scaleXZ;
                            e.To[i] *= scaleXZ;
                            if(e.RotationOrigin is not null)
                                e.RotationOrigin[i] *= scaleXZ;
                        }
                    }
                }

                clone.RotationY = item.rotationExponent;

                // Both walks visit the clone and every descendant, so nested elements such as the
                // design voxels get the same scaling.
                WalkElements(clone, scaleColumns);
                // Points each child's ParentElement at the element that now holds it in the cloned
                // tree.
                WalkElements(clone, e => {
                    if(e.Children is not null) {
                        foreach(var child in e.Children)
                            child.ParentElement = e;
                    }
                });

                elements.Add(clone);
            }

            // The result keeps the high-detail shape's other data but replaces its elements with
            // the generated coins.
            var result = coinShapeHD.Clone();
            result.Elements = elements.ToArray();

            foreach (var element in result.Elements)
            {
                // Sets render pass 0 and maximum reflective mode on every face of every element
                // and descendant.
                WalkElements(element, e => {
                    e.RenderPass = 0;
                    if(e.FacesResolved is not null)
                        foreach(var face in e.FacesResolved) {
                            if (face is not null)
                            {
                                face.ReflectiveMode = EnumReflectiveMode.Max;
                            }
                        }
                });
            }

            return result;
        }

        /// <summary>
        /// Breadth-first traversal: the root first, then each level of children in order, calling
        /// fn once per element.
        /// </summary>
        static void WalkElements(ShapeElement root, Action<ShapeElement> fn)
        {
            Queue<ShapeElement> queue = new Queue<ShapeElement>();
            queue.Enqueue(root);
            while(queue.Count > 0)
            {
                var e = queue.Dequeue();
                fn(e);
                if (e.Children is not null)
                {
                    foreach(var child in e.Children)
                        queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// UnsafeAccessor binds these extern methods to private members of the game's block entity
        /// classes by name. Names starting with get_ call property getters.
        /// </summary>
        static class Accessors
        {
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "getMeshCacheKey")]
            public extern static string GetMeshCacheKey(BlockEntityGroundStorage gs, ItemStack stack);
            
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "getMesh")]
            public extern static MeshData GetMesh(BlockEntityDisplay gs, ItemStack stack);

            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "get_MeshCache")]
            public extern static Dictionary<string, MeshData> GetMeshCache(BlockEntityDisplay gs);
            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "get_UploadedMeshCache")]
            public extern static Dictionary<string, MultiTextureMeshRef> GetUploadedMeshCache(BlockEntityGroundStorage gs);

            /// <summary>
            /// Field accessors return a ref, so assigning to the call's result writes the private
            /// field directly.
            /// </summary>
            [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "nowTesselatingObj")]
            public extern static ref CollectibleObject GetNowTesselatingObj(BlockEntityDisplay gs);

            [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "nowTesselatingShape")]
            public extern static ref Shape GetNowTesselatingShape(BlockEntityDisplay gs);

            [UnsafeAccessor(UnsafeAccessorKind.Method, Name = "RedrawAfterReceivingTreeAttributes")]
            public extern static void RedrawAfterReceivingTreeAttributes(BlockEntityDisplay gs, IWorldAccessor world);
        }
    }
}
