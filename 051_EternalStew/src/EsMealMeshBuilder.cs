/*
 * Builds client-side meshes of meals: the container block's own shape is tesselated, then food
 * parts from a meal shape are added, one part per layout slot that an ingredient fills. A
 * descriptor picks the layout, and each slot in order takes the first unused ingredient whose
 * broad category matches. Its texture name is chosen from, in order, a fixed name, the texture
 * source block's textureMapping attribute, the visual token registry, a broad category fallback,
 * and the slot default. Uploaded meshes are cached in capi.ObjectCache under one key and disposed
 * on leaving the world or on Dispose. The texture source block and its mappings are refreshed when
 * block textures load.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace EternalStew
{
    public class EsMealMeshBuilder : ModSystem
    {
        /// <summary>
        /// Keyed case-insensitively by ingredient code path. Each kept value has at least two
        /// entries: [0] is compared with a slot's TextureCode and [1] is the texture name used when
        /// they are equal. Only RebuildExactTextureMappings fills it.
        /// </summary>
        private readonly Dictionary<string, string[]> exactTextureMappings = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Fourth choice in ResolveTextureName. A category's pair applies only when its texture
        /// code equals the slot's TextureCode, so "liquid" (code "water") can never texture a
        /// "vegetable" slot.
        /// </summary>
        private static readonly Dictionary<string, (string textureCode, string textureName)> BroadCategoryFallbacks
            = new Dictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase)
            {
                ["meat"] = ("meat", "group6"),
                ["grain"] = ("grain", "group6"),
                ["vegetable"] = ("vegetable", "group10"),
                ["fruit"] = ("fruit", "group5"),
                ["egg"] = ("egg", "group6"),
                ["topping"] = ("topping", "honey"),
                ["liquid"] = ("water", "group2"),
                ["cheese"] = ("cheese", "group5"),
            };

        /// <summary>
        /// BuildAssignments walks slots in this order, so earlier slots claim matching ingredients
        /// first. With four vegetable slots, a fifth vegetable ingredient is not drawn.
        /// </summary>
        private static readonly LayoutDefinition VegetableStewLayout = new LayoutDefinition(
            new AssetLocation("block/food/meal/vegetable-stew"),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 1/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 2/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 3/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 4/*", MatchCategory("vegetable")));

        /// <summary>
        /// The fixed "meat stew" slot comes before the two Dynamic meat slots, so the first meat
        /// ingredient fills it. Only the second and third meat ingredients reach the dynamic slots,
        /// whose shape elements depend on each one's visual token.
        /// </summary>
        private static readonly LayoutDefinition MeatyStewLayout = new LayoutDefinition(
            new AssetLocation("block/food/meal/meaty-stew"),
            SlotDefinition.Fixed("meat", "bowl/meat stew/*", MatchCategory("meat")),
            SlotDefinition.Fixed("egg", "bowl/egg/*", MatchCategory("egg")),
            SlotDefinition.Fixed("egg", "bowl/egg2/*", MatchCategory("egg")),
            SlotDefinition.Dynamic("meat", ingredient => GetMeatyExtraElement(ingredient, false), MatchCategory("meat")),
            SlotDefinition.Dynamic("meat", ingredient => GetMeatyExtraElement(ingredient, true), MatchCategory("meat")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 1/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 2/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("fruit", "bowl/fruit 1/*", MatchCategory("fruit")),
            SlotDefinition.Fixed("topping", "bowl/topping/*", MatchCategory("topping")));

        /// <summary>
        /// The water slot is filled from descriptor.HasBroth rather than from an ingredient, and
        /// its texture name is fixed at "group2".
        /// </summary>
        private static readonly LayoutDefinition SoupLayout = new LayoutDefinition(
            new AssetLocation("block/food/meal/soup"),
            SlotDefinition.Water("water", "bowl/water", "group2"),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable base 1/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable base 2/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable base 3/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("meat", "bowl/meat/*", MatchCategory("meat")),
            SlotDefinition.Fixed("egg", "bowl/egg/*", MatchCategory("egg")));

        private static readonly LayoutDefinition PorridgeLayout = new LayoutDefinition(
            new AssetLocation("block/food/meal/porridge"),
            SlotDefinition.Fixed("grain", "bowl/grain/*", MatchCategory("grain")),
            SlotDefinition.Fixed("fruit", "bowl/fruit 1/*", MatchCategory("fruit")),
            SlotDefinition.Fixed("fruit", "bowl/fruit 2/*", MatchCategory("fruit")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 1/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable 2/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("topping", "bowl/topping/*", MatchCategory("topping")));

        /// <summary>
        /// The egg slots use texture code "scrambledegg", which the "egg" category fallback (code
        /// "egg") cannot match. Unless an exact or token mapping names that code, an egg here gets
        /// its default "group7".
        /// </summary>
        private static readonly LayoutDefinition ScrambledEggsLayout = new LayoutDefinition(
            new AssetLocation("block/food/meal/scrambledeggs"),
            SlotDefinition.Fixed("scrambledegg", "bowl/egg1/*", MatchCategory("egg"), defaultTextureName: "group7"),
            SlotDefinition.Fixed("scrambledegg", "bowl/egg2/*", MatchCategory("egg"), defaultTextureName: "group7"),
            SlotDefinition.Fixed("scrambledegg", "bowl/egg3/*", MatchCategory("egg"), defaultTextureName: "group7"),
            SlotDefinition.Fixed("cheese", "bowl/cheese2/*", MatchCategory("cheese"), defaultTextureName: "group5"),
            SlotDefinition.Fixed("cheese", "bowl/cheese3/*", MatchCategory("cheese"), defaultTextureName: "group5"),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable2/*", MatchCategory("vegetable")),
            SlotDefinition.Fixed("vegetable", "bowl/vegetable3/*", MatchCategory("vegetable")));

        /// <summary>
        /// GetMeshRefs creates the dictionary under this key on first use, and DisposeMeshCache
        /// disposes it and removes the key.
        /// </summary>
        private const string MeshCacheKey = "eternalstewMealMeshRefs";

        /// <summary>Mesh parts tesselated by GenFoodMixMesh; a debug counter the pot resets.</summary>
        public static int DebugPartsBuilt;

        private ICoreClientAPI capi;
        /// <summary>
        /// Block whose textures and textureMapping attribute supply the food textures. It stays
        /// null until a lookup finds it, and while it is null GenFoodMixMesh returns null.
        /// </summary>
        private Block textureSourceBlock;

        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // Meshes and textures exist only on the client, so the system is not loaded on the
            // server.
            return forSide == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            capi = api;
            // Leaving a world releases every uploaded mesh. Loading block textures re-resolves the
            // texture source block and rebuilds the exact mappings.
            api.Event.LeaveWorld += OnLeaveWorld;
            api.Event.BlockTexturesLoaded += OnBlockTexturesLoaded;
        }

        public override void Dispose()
        {
            // Uploaded mesh refs are disposed before the base class tears down.
            DisposeMeshCache();
            base.Dispose();
        }

        /// <summary>
        /// Returns the uploaded mesh for this container, descriptor and translation, generating and
        /// uploading it on the first request. It returns null for missing inputs, for nothing
        /// renderable, when generation fails, and when called on the tesselation thread.
        /// </summary>
        public MultiTextureMeshRef GetOrCreateMealInContainerMeshRef(Block containerBlock, EsVisualDescriptor descriptor, Vec3f foodTranslate = null)
        {
            if (capi == null || containerBlock == null || descriptor == null || !descriptor.HasRenderableContents)
            {
                return null;
            }

            // On the tesselation thread, the method neither reads the cache nor uploads. It queues
            // the same call as a main-thread task, which fills the cache, and returns null to this
            // caller.
            if (System.Environment.CurrentManagedThreadId == capi.TesselationThreadId)
            {
                capi.Event.EnqueueMainThreadTask(() => GetOrCreateMealInContainerMeshRef(containerBlock, descriptor, foodTranslate), "eternalstew-createmealmesh");
                return null;
            }

            Dictionary<int, MultiTextureMeshRef> meshRefs = GetMeshRefs();
            // Calls with an equal container code, descriptor cache key and translation (rounded to
            // three decimals) produce the same key and share one uploaded mesh.
            int meshHash = GetMeshHash(containerBlock, descriptor, foodTranslate);
            MultiTextureMeshRef meshRef;
            if (!meshRefs.TryGetValue(meshHash, out meshRef))
            {
                MeshData meshData = GenMealInContainerMesh(containerBlock, descriptor, foodTranslate);
                if (meshData == null)
                {
                    return null;
                }

                // A failed generation stores nothing, so it is tried again on the next call. A
                // stored ref lives until DisposeMeshCache.
                meshRefs[meshHash] = meshRef = capi.Render.UploadMultiTextureMesh(meshData);
            }

            return meshRef;
        }

        public MeshData GenMealInContainerMesh(Block containerBlock, EsVisualDescriptor descriptor, Vec3f foodTranslate = null)
        {
            if (capi == null || containerBlock?.Shape == null)
            {
                return null;
            }

            CompositeShape compositeShape = containerBlock.Shape;
            // A base such as "block/x" becomes "shapes/block/x.json", the asset path that
            // Shape.TryGet loads.
            AssetLocation containerShapeLocation = compositeShape.Base.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
            Shape containerShape = Shape.TryGet(capi, containerShapeLocation);
            if (containerShape == null)
            {
                return null;
            }

            // The container is drawn with its own textures and its CompositeShape rotation, while
            // the food mesh is textured separately.
            capi.Tesselator.TesselateShape(
                "eternalstewmeal",
                containerShape,
                out MeshData containerMesh,
                capi.Tesselator.GetTextureSource(containerBlock),
                new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ));

            // When the food mesh is null, the container mesh is returned on its own.
            MeshData contentMeshData = GenFoodMixMesh(descriptor, foodTranslate);
            if (contentMeshData != null)
            {
                containerMesh.AddMeshData(contentMeshData);
            }

            return containerMesh;
        }

        /// <summary>
        /// Builds only the food. A rotten meal uses the single rot shape and ignores ingredients.
        /// Otherwise each slot assignment tesselates just its own element of the layout shape with
        /// its own texture, and the parts are merged. The translation is applied once to the
        /// result.
        /// </summary>
        public MeshData GenFoodMixMesh(EsVisualDescriptor descriptor, Vec3f foodTranslate = null)
        {
            if (capi == null || descriptor == null || !descriptor.HasRenderableContents)
            {
                return null;
            }

            EnsureTextureSourceBlock();
            if (textureSourceBlock == null)
            {
                return null;
            }

            // The mapping on this source is set just before each part is tesselated, pairing that
            // part with its assignment's texture code and name.
            EsTextureSource textureSource = new EsTextureSource(capi, textureSourceBlock);

            if (descriptor.Rotten)
            {
                Shape rotShape = Shape.TryGet(capi, new AssetLocation("shapes/block/food/meal/rot.json"));
                if (rotShape == null)
                {
                    return null;
                }

                capi.Tesselator.TesselateShape("eternalstewrot", rotShape, out MeshData rotMeshData, textureSource);
                if (foodTranslate != null)
                {
                    rotMeshData.Translate(foodTranslate);
                }

                return rotMeshData;
            }

            LayoutDefinition layout = ResolveLayout(descriptor.Layout);
            if (layout == null)
            {
                return null;
            }

            Shape shape = ResolveShape(layout.ShapeBase);
            if (shape == null)
            {
                return null;
            }

            MeshData meshData = null;
            // Assignments with a blank element, code or name add nothing. If all are skipped,
            // meshData stays null and the method returns null.
            foreach (SlotAssignment assignment in BuildAssignments(layout, descriptor))
            {
                if (string.IsNullOrWhiteSpace(assignment.ShapeElement) ||
                    string.IsNullOrWhiteSpace(assignment.TextureCode) ||
                    string.IsNullOrWhiteSpace(assignment.TextureName))
                {
                    continue;
                }

                textureSource.SetCurrentMapping(assignment.TextureCode, assignment.TextureName);
                capi.Tesselator.TesselateShape(
                    "eternalstewmealpart",
                    shape,
                    out MeshData partMeshData,
                    textureSource,
                    selectiveElements: new[] { assignment.ShapeElement });
                // Counts every part tesselated.
                DebugPartsBuilt++;

                if (meshData == null)
                {
                    meshData = partMeshData;
                }
                else
                {
                    meshData.AddMeshData(partMeshData);
                }
            }

            if (meshData != null && foodTranslate != null)
            {
                meshData.Translate(foodTranslate);
            }

            return meshData;
        }

        /// <summary>
        /// Resolves the source block once. It tries the domain-qualified code first, then the plain
        /// code, and rebuilds the mappings from whatever it found. It returns early while no world
        /// exists.
        /// </summary>
        private void EnsureTextureSourceBlock()
        {
            if (textureSourceBlock != null || capi?.World == null)
            {
                return;
            }

            textureSourceBlock = capi.World.GetBlock(new AssetLocation("game:claypot-blue-cooked"))
                ?? capi.World.GetBlock(new AssetLocation("claypot-blue-cooked"));
            RebuildExactTextureMappings();
        }

        private Shape ResolveShape(AssetLocation shapeBase)
        {
            if (capi == null || shapeBase == null)
            {
                return null;
            }

            AssetLocation shapeLocation = shapeBase.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json");
            return Shape.TryGet(capi, shapeLocation);
        }

        /// <summary>
        /// Each ingredient fills at most one slot, tracked by the used flags, and a slot with no
        /// match is skipped. Example: a vegetable stew with ingredients [meat, vegetable,
        /// vegetable] fills slot 1 with index 1 and slot 2 with index 2, while slots 3 and 4 are
        /// skipped and the meat is never shown.
        /// </summary>
        private IEnumerable<SlotAssignment> BuildAssignments(LayoutDefinition layout, EsVisualDescriptor descriptor)
        {
            List<SlotAssignment> assignments = new List<SlotAssignment>();
            EsVisualIngredient[] ingredients = descriptor.Ingredients ?? Array.Empty<EsVisualIngredient>();
            bool[] used = new bool[ingredients.Length];

            foreach (SlotDefinition slot in layout.Slots)
            {
                if (slot.IsWaterSlot)
                {
                    if (descriptor.HasBroth)
                    {
                        // Water() sets FixedTextureName, so the "group2" fallback here only guards
                        // a null.
                        assignments.Add(new SlotAssignment(slot.ShapeElementFor(null), slot.TextureCode, slot.FixedTextureName ?? "group2"));
                    }

                    continue;
                }

                int matchIndex = FindMatchingIngredient(slot, ingredients, used);
                if (matchIndex < 0)
                {
                    continue;
                }

                EsVisualIngredient ingredient = ingredients[matchIndex];
                // The ingredient is marked used before its texture is resolved. An ingredient
                // whose name comes out blank is still consumed and not offered to later slots.
                used[matchIndex] = true;

                string textureName = ResolveTextureName(slot, ingredient);
                if (string.IsNullOrWhiteSpace(textureName))
                {
                    continue;
                }

                assignments.Add(new SlotAssignment(slot.ShapeElementFor(ingredient), slot.TextureCode, textureName));
            }

            return assignments;
        }

        /// <summary>
        /// Returns the first unused ingredient, in descriptor order, that the slot accepts, or -1
        /// if none does. Water slots have no matcher and accept nothing.
        /// </summary>
        private int FindMatchingIngredient(SlotDefinition slot, EsVisualIngredient[] ingredients, bool[] used)
        {
            for (int i = 0; i < ingredients.Length; i++)
            {
                if (used[i])
                {
                    continue;
                }

                if (slot.Matches(ingredients[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Each mapping step counts only when its texture code equals the slot's. If every step
        /// fails, the slot default is returned, which can be null, and then the slot is skipped.
        /// Example: a "fruit" ingredient without exact or token mappings, in a porridge fruit slot
        /// (code "fruit"), gets "group5" from the fallbacks.
        /// </summary>
        private string ResolveTextureName(SlotDefinition slot, EsVisualIngredient ingredient)
        {
            if (!string.IsNullOrWhiteSpace(slot.FixedTextureName))
            {
                return slot.FixedTextureName;
            }

            if (ingredient?.SourceCode != null &&
                exactTextureMappings.TryGetValue(ingredient.SourceCode.Path, out string[] sourceMapping) &&
                sourceMapping != null &&
                sourceMapping.Length >= 2 &&
                sourceMapping[0] == slot.TextureCode)
            {
                return sourceMapping[1];
            }

            if (!string.IsNullOrWhiteSpace(ingredient?.VisualToken) &&
                EsVisualTokenRegistry.Current.TryGetMapping(ingredient.VisualToken, out string mappedCode, out string mappedTextureName) &&
                mappedCode == slot.TextureCode)
            {
                return mappedTextureName;
            }

            if (!string.IsNullOrWhiteSpace(ingredient?.BroadCategory) &&
                BroadCategoryFallbacks.TryGetValue(ingredient.BroadCategory, out var fallbackTexture) &&
                fallbackTexture.textureCode == slot.TextureCode)
            {
                return fallbackTexture.textureName;
            }

            return slot.DefaultTextureName;
        }

        /// <summary>
        /// VegetableStew and any unlisted value both use the vegetable stew layout.
        /// </summary>
        private LayoutDefinition ResolveLayout(EsMealVisualLayout layout)
        {
            switch (layout)
            {
                case EsMealVisualLayout.MeatyStew:
                    return MeatyStewLayout;
                case EsMealVisualLayout.Soup:
                    return SoupLayout;
                case EsMealVisualLayout.Porridge:
                    return PorridgeLayout;
                case EsMealVisualLayout.ScrambledEggs:
                    return ScrambledEggsLayout;
                case EsMealVisualLayout.VegetableStew:
                default:
                    return VegetableStewLayout;
            }
        }

        private int GetMeshHash(Block containerBlock, EsVisualDescriptor descriptor, Vec3f foodTranslate)
        {
            // A null translation contributes an empty string. (0, 0.5, 0) becomes "0/0.5/0", so
            // values that differ only past three decimals share a key.
            string translateHash = foodTranslate == null ? string.Empty : foodTranslate.X.ToString("0.###") + "/" + foodTranslate.Y.ToString("0.###") + "/" + foodTranslate.Z.ToString("0.###");
            string combined = (containerBlock?.Code?.ToShortString() ?? "null")
                + "|"
                + (descriptor?.GetCacheKey() ?? "null")
                + "|"
                + translateHash;
            return combined.GetHashCode();
        }

        private Dictionary<int, MultiTextureMeshRef> GetMeshRefs()
        {
            // The dictionary lives in capi.ObjectCache rather than a field and is found again by
            // key. If the key is absent or holds another type, a new empty dictionary replaces it.
            if (capi.ObjectCache.TryGetValue(MeshCacheKey, out object cached) && cached is Dictionary<int, MultiTextureMeshRef> map)
            {
                return map;
            }

            Dictionary<int, MultiTextureMeshRef> created = new Dictionary<int, MultiTextureMeshRef>();
            capi.ObjectCache[MeshCacheKey] = created;
            return created;
        }

        private void OnBlockTexturesLoaded()
        {
            // Runs each time block textures load and replaces any earlier block, so the mappings
            // follow the newly loaded one.
            textureSourceBlock = capi?.World?.GetBlock(new AssetLocation("game:claypot-blue-cooked"))
                ?? capi?.World?.GetBlock(new AssetLocation("claypot-blue-cooked"));
            RebuildExactTextureMappings();
        }

        private void OnLeaveWorld()
        {
            DisposeMeshCache();
        }

        /// <summary>
        /// Every non-null ref is disposed and the key removed, so the next GetMeshRefs starts with
        /// an empty cache.
        /// </summary>
        private void DisposeMeshCache()
        {
            if (capi?.ObjectCache.TryGetValue(MeshCacheKey, out object cached) == true &&
                cached is Dictionary<int, MultiTextureMeshRef> map)
            {
                foreach (KeyValuePair<int, MultiTextureMeshRef> entry in map)
                {
                    entry.Value?.Dispose();
                }

                capi.ObjectCache.Remove(MeshCacheKey);
            }
        }

        private void RebuildExactTextureMappings()
        {
            // Cleared first, so stale entries disappear even when the new block has no
            // textureMapping.
            exactTextureMappings.Clear();

            var mapping = textureSourceBlock?.Attributes?["textureMapping"]?.AsObject<Dictionary<string, string[]>>(null);
            if (mapping == null)
            {
                return;
            }

            foreach (KeyValuePair<string, string[]> pair in mapping)
            {
                // Entries with null or fewer than two values are dropped. This keeps the [0]/[1]
                // shape that ResolveTextureName reads.
                if (pair.Value == null || pair.Value.Length < 2)
                {
                    continue;
                }

                exactTextureMappings[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Builds a slot matcher that compares the ingredient's broad category with the given one,
        /// ignoring case. A null ingredient or a null category does not match.
        /// </summary>
        private static Func<EsVisualIngredient, bool> MatchCategory(string broadCategory)
        {
            return ingredient => ingredient != null &&
                broadCategory.Equals(ingredient.BroadCategory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Chooses the meat element from the ingredient's visual token. Any token other than fish
        /// or poultry, including null, gives red meat. The secondary flag selects the "2" element,
        /// so the two dynamic slots draw different elements.
        /// </summary>
        private static string GetMeatyExtraElement(EsVisualIngredient ingredient, bool secondary)
        {
            bool fish = string.Equals(ingredient?.VisualToken, "meat.fish", StringComparison.OrdinalIgnoreCase);
            bool poultry = string.Equals(ingredient?.VisualToken, "meat.poultry", StringComparison.OrdinalIgnoreCase);

            if (fish)
            {
                return secondary ? "bowl/fish 2/*" : "bowl/fish/*";
            }

            if (poultry)
            {
                return secondary ? "bowl/poultry 2/*" : "bowl/poultry/*";
            }

            return secondary ? "bowl/red meat 2/*" : "bowl/red meat/*";
        }

        /// <summary>
        /// One part to tesselate: the shape element to select, and the texture code and name to map
        /// it with.
        /// </summary>
        private sealed class SlotAssignment
        {
            public string ShapeElement { get; }
            public string TextureCode { get; }
            public string TextureName { get; }

            public SlotAssignment(string shapeElement, string textureCode, string textureName)
            {
                ShapeElement = shapeElement;
                TextureCode = textureCode;
                TextureName = textureName;
            }
        }

        /// <summary>
        /// Fixed slots have a constant element and Dynamic slots compute it from the matched
        /// ingredient. Water slots have no matcher, are filled from the broth flag, and use their
        /// fixed name as the default too.
        /// </summary>
        private sealed class SlotDefinition
        {
            private readonly string shapeElement;
            private readonly Func<EsVisualIngredient, string> shapeElementResolver;
            private readonly Func<EsVisualIngredient, bool> matcher;

            public string TextureCode { get; }
            public string DefaultTextureName { get; }
            public string FixedTextureName { get; }
            public bool IsWaterSlot { get; }

            private SlotDefinition(
                string textureCode,
                string defaultTextureName,
                string fixedTextureName,
                bool isWaterSlot,
                string shapeElement,
                Func<EsVisualIngredient, string> shapeElementResolver,
                Func<EsVisualIngredient, bool> matcher)
            {
                TextureCode = textureCode;
                DefaultTextureName = defaultTextureName;
                FixedTextureName = fixedTextureName;
                IsWaterSlot = isWaterSlot;
                this.shapeElement = shapeElement;
                this.shapeElementResolver = shapeElementResolver;
                this.matcher = matcher;
            }

            public static SlotDefinition Fixed(
                string textureCode,
                string shapeElement,
                Func<EsVisualIngredient, bool> matcher,
                string fixedTextureName = null,
                string defaultTextureName = null)
            {
                return new SlotDefinition(textureCode, defaultTextureName, fixedTextureName, false, shapeElement, null, matcher);
            }

            public static SlotDefinition Dynamic(
                string textureCode,
                Func<EsVisualIngredient, string> shapeElementResolver,
                Func<EsVisualIngredient, bool> matcher,
                string fixedTextureName = null,
                string defaultTextureName = null)
            {
                return new SlotDefinition(textureCode, defaultTextureName, fixedTextureName, false, null, shapeElementResolver, matcher);
            }

            public static SlotDefinition Water(string textureCode, string shapeElement, string fixedTextureName)
            {
                return new SlotDefinition(textureCode, fixedTextureName, fixedTextureName, true, shapeElement, null, null);
            }

            public bool Matches(EsVisualIngredient ingredient)
            {
                return matcher != null && matcher(ingredient);
            }

            /// <summary>
            /// A constant element wins, and otherwise the resolver is asked. If there is neither,
            /// the result is null and the assignment is later skipped.
            /// </summary>
            public string ShapeElementFor(EsVisualIngredient ingredient)
            {
                if (!string.IsNullOrWhiteSpace(shapeElement))
                {
                    return shapeElement;
                }

                return shapeElementResolver?.Invoke(ingredient);
            }
        }

        private sealed class LayoutDefinition
        {
            public AssetLocation ShapeBase { get; }
            public SlotDefinition[] Slots { get; }

            public LayoutDefinition(AssetLocation shapeBase, params SlotDefinition[] slots)
            {
                ShapeBase = shapeBase;
                // A null slot array becomes empty, so a layout with no slots yields no food parts.
                Slots = slots ?? Array.Empty<SlotDefinition>();
            }
        }
    }
}
