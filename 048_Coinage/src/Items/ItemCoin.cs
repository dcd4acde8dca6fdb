/*
 * Defines the coin item, whose look and name come from a `long` coin-type ID stored in the stack's
 * "coinType" attribute and resolved through `CoinageModSystem`. Stacks only merge when their IDs
 * match, and tooltips show the type's name, creator and ID. On the client, `OnBeforeRender` builds
 * one mesh per item code and ID: `GenShape` clones the base shape and fills its "design" element
 * with boxes from `GetDesignVoxels`, which greedily merges set cells of a 16×16 voxel map into
 * rectangles scaled to the coin size. Uploaded meshes live in an `ObjectCacheUtil` dictionary
 * until `OnUnloaded` disposes them. Sneaking while holding a coin plays an animation, which is
 * stopped later when the hand no longer holds one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cairo;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace Coinage.Items;

/// <summary>
/// Also serves as an `IContainedMeshSource`, so containers that display the coin get the same
/// design mesh through the public `GenMesh`.
/// </summary>
internal sealed class ItemCoin : Item, IContainedMeshSource
{
    /// <summary>
    /// Set only in `OnLoaded` and stays null on the server side; the mesh and shape methods read
    /// it.
    /// </summary>
    private ICoreClientAPI? _capi;

    public const string Identifier = "coin";
    /// <summary>
    /// The attribute holds the coin type ID as a `long`; every lookup in this class goes through
    /// this key.
    /// </summary>
    internal const string CoinTypeAttributeKey = "coinType";

    private float _offY;
    private float _curOffY;

    private const byte RoomTempCelcius = 25; // pulled from TransitionableProperties.InitialValue

    private const string CoinAnimationName = "admirecoin";

    /// <summary>
    /// Since we use a custom model, use ObjectCacheUtil instead of the built-in ModelRef system
    /// because factors like coin sizing and graphics mods can cause the game to randomly dispose of meshes we still need.
    /// </summary>
    private Dictionary<string, MultiTextureMeshRef> Meshrefs => ObjectCacheUtil.GetOrCreate(api, "coinmeshrefs",
        () => new Dictionary<string, MultiTextureMeshRef>());

    /// <summary>
    /// Refuses to merge unless both slots hold items of the same runtime type and the same coin
    /// type ID.
    /// </summary>
    public override void TryMergeStacks(ItemStackMergeOperation op)
    {
        ItemStack sourceStack = op.SourceSlot.Itemstack;
        ItemStack sinkStack = op.SinkSlot.Itemstack;

        if (op.SourceSlot.Empty || op.SinkSlot.Empty ||
            sourceStack?.Item?.GetType() != sinkStack?.Item?.GetType()) return;

        // Don't merge coins that have different coinType IDs
        if (sourceStack.Attributes.GetLong(CoinTypeAttributeKey, 0) !=
            sinkStack.Attributes.GetLong(CoinTypeAttributeKey, 0))
            return;

        base.TryMergeStacks(op);
    }

    /// <summary>
    /// Temperatures below 25 remove the "temperature" attribute instead of storing a value. A coin
    /// set to 20 °C carries no temperature entry, while 25 or more goes through the base logic.
    /// </summary>
    public override void SetTemperature(IWorldAccessor world, ItemStack itemstack, float temperature,
        bool delayCooldown = true)
    {
        if (temperature < RoomTempCelcius)
        {
            itemstack.Attributes.RemoveAttribute("temperature");
            return;
        }

        base.SetTemperature(world, itemstack, temperature, delayCooldown);
    }

    // Since the drawtype is not ItemDrawtype.Tessellate, we need to override these:
    public override string GetHeldItemName(ItemStack itemStack)
    {
        var coinTypeId = GetCoinTypeId(itemStack);
        if (coinTypeId is null) return base.GetHeldItemName(itemStack);

        // An ID whose type the mod system cannot return yet shows the localized loading name
        // instead of the base name.
        var coinType = GetCoinType(coinTypeId.Value);
        return coinType?.Name ?? Lang.Get("coinage:coin-loading");
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var coinTypeId = GetCoinTypeId(inSlot.Itemstack);
        // Untyped coins add nothing of their own here and show only the base item info.
        if (coinTypeId is null)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            return;
        }

        var coinType = GetCoinType(coinTypeId.Value);
        if (!string.IsNullOrEmpty(coinType?.CreatedBy))
            dsc.AppendLine($"<font color=\"orange\">{Lang.Get("coinage:created-by")} {coinType.CreatedBy}</font>");
        dsc.AppendLine($"{Lang.Get("coinage:Coin ID")}: {coinTypeId}");
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    /// <summary>
    /// Cache key is the item code plus the type ID, so the same design in different coin sizes gets
    /// separate meshes. When `GenMesh` falls back to the plain item mesh (type not resolved yet),
    /// nothing is uploaded or cached, and the next frame tries again.
    /// </summary>
    public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target,
        ref ItemRenderInfo renderinfo)
    {
        if (GetCoinTypeId(itemstack) != null)
        {
            var cachekey = GetMeshCacheKey(itemstack);
            if (Meshrefs.TryGetValue(cachekey, out var meshRef))
            {
                renderinfo.ModelRef = meshRef;
            }
            else
            {
                var result = GenMesh(itemstack);
                if (result.IsCustomMesh)
                {
                    var meshRef2 = capi.Render.UploadMultiTextureMesh(result.MeshData);
                    renderinfo.ModelRef = Meshrefs[cachekey] = meshRef2;
                }
            }
        }

        base.OnBeforeRender(capi, itemstack, target, ref renderinfo);
    }

    /// <summary>
    /// Runs on each idle tick while held; the start and stop helpers check whether the animation is
    /// active, so repeated calls neither restart nor double-stop it.
    /// </summary>
    public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
    {
        if (byEntity.Controls.Sneak)
            StartCoinAnimation(byEntity);
        else
            StopCoinAnimation(byEntity);

        base.OnHeldIdle(slot, byEntity);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel,
        EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // After 500 ms the active hand slot is checked again, and the animation stops only if the
        // hand no longer holds a coin.
        api.Event.RegisterCallback(_ =>
        {
            if (byEntity.ActiveHandItemSlot?.Itemstack?.Collectible is not ItemCoin)
                StopCoinAnimation(byEntity);
        }, 500);

        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    }

    public override void OnHeldDropped(IWorldAccessor world, IPlayer byPlayer, ItemSlot slot, int quantity,
        ref EnumHandling handling)
    {
        // Same delayed check as for interaction, but reading the player's active hotbar slot after
        // the drop.
        api.Event.RegisterCallback(_ =>
        {
            if (byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack?.Collectible is not ItemCoin)
                StopCoinAnimation(byPlayer.Entity);
        }, 500);

        base.OnHeldDropped(world, byPlayer, slot, quantity, ref handling);
    }

    private static void StartCoinAnimation(EntityAgent entity)
    {
        if (!entity.AnimManager.IsAnimationActive(CoinAnimationName))
            entity.AnimManager.StartAnimation(CoinAnimationName);
    }

    private static void StopCoinAnimation(EntityAgent entity)
    {
        if (entity.AnimManager.IsAnimationActive(CoinAnimationName))
            entity.AnimManager.StopAnimation(CoinAnimationName);
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        _capi = api as ICoreClientAPI;
    }

    /// <summary>
    /// Disposes each uploaded mesh before deleting the cache entry; a later read of `Meshrefs`
    /// would create a fresh empty dictionary.
    /// </summary>
    public override void OnUnloaded(ICoreAPI api)
    {
        if (api.Side == EnumAppSide.Client)
        {
            foreach (var meshRef in Meshrefs.Values) meshRef?.Dispose();
            ObjectCacheUtil.Delete(api, "coinmeshrefs");
        }

        base.OnUnloaded(api);
    }

    public static long? GetCoinTypeId(ItemStack itemStack)
    {
        // Yields null when the attribute is absent, which the callers treat as an untyped coin.
        return itemStack.Attributes.TryGetLong(CoinTypeAttributeKey);
    }

    public static CoinType? GetCoinType(long coinTypeId)
    {
        // Null when the mod system has no type for this ID.
        return CoinageModSystem.StaticSelf.GetCoinType(coinTypeId);
    }

    public static CoinType? GetCoinType(ItemStack stack)
    {
        var id = GetCoinTypeId(stack);
        return id != null ? GetCoinType(id.Value) : null;
    }

    /// <summary>
    /// Maps each texture code to its base location and builds a source that places them in the
    /// given atlas. Returns null for untyped coins, otherwise the design mesh with every render
    /// pass set to `BlendNoCull`.
    /// </summary>
    public MeshData? GenMesh(ItemStack itemstack, ITextureAtlasAPI targetAtlas, BlockPos? atBlockPos)
    {
        Dictionary<string, AssetLocation> textureLocationsByType = Textures.ToDictionary(pair => pair.Key,
            pair => pair.Value.Base);

        var texSource = new ContainedTextureSource(_capi, targetAtlas, textureLocationsByType,
            $"For displayed item {Code}");
        var meshresult = GenMesh(itemstack, texSource);
        if (!meshresult.IsCustomMesh) return null;
        var mesh = meshresult.MeshData;
        mesh.RenderPassesAndExtraBits.Fill((short)EnumChunkRenderPass.BlendNoCull);
        return mesh;
    }

    /// <summary>
    /// Untyped coins get the ordinary tessellated item mesh, flagged as not custom so callers
    /// neither cache nor display it as a design.
    /// </summary>
    private GenMeshResult GenMesh(ItemStack itemstack, ITexPositionSource? texPositionSourceOverride = null)
    {
        if (GetCoinType(itemstack) == null)
        {
            _capi.Tesselator.TesselateItem(itemstack.Item,
                out var defaultMeshData,
                texPositionSourceOverride ?? _capi.Tesselator.GetTextureSource(this));
            return new GenMeshResult { MeshData = defaultMeshData, IsCustomMesh = false };
        }

        var shape = GenShape(itemstack);
        _capi.Tesselator.TesselateShape(new TesselationMetaData
        {
            TexSource = texPositionSourceOverride ?? _capi.Tesselator.GetTextureSource(this)
        }, shape, out var meshData);
        return new GenMeshResult
        {
            MeshData = meshData,
            IsCustomMesh = true
        };
    }

    internal Shape GenShape(ItemStack stack)
    {
        var type = GetCoinType(stack)!;

        // The cached base shape is cloned so that replacing the design children never alters the
        // shared copy.
        var baseShape = _capi!.TesselatorManager.GetCachedShape(Shape.Base).Clone();
        var _ = type.VoxelMap; // Only need this for the null check
        // The base shape must contain an element named "design" (case ignored); its children are
        // replaced wholesale with the voxel boxes.
        var designElement = baseShape.GetElementByName("design", StringComparison.OrdinalIgnoreCase)!;
        var shapeElements = GetDesignVoxels(stack);

        shapeElements.Foreach(el => el.ParentElement = designElement);
        designElement.Children = shapeElements;
        // Turns the design 90° about the point (8, 0, 8).
        designElement.RotationOrigin = [8.0, 0.0, 8.0];
        designElement.RotationY = 90;
        return baseShape;
    }

    /// <summary>
    /// Returns an empty array when the stack has no resolvable type or the type has no voxel map.
    /// Size comes from the last code part unless overridden.
    /// </summary>
    public static ShapeElement[] GetDesignVoxels(ItemStack stack, string? coinSizeOverride = null)
    {
        var coinSize = coinSizeOverride ?? stack.Collectible.LastCodePart();
        var type = GetCoinType(stack);
        var voxelMap = type?.VoxelMap;
        if (voxelMap == null) return [];

        // Scales grid units to model units: the 16-cell grid spans 16 × 0.5625 = 9 units for "lg",
        // 6 for "md", 3.6 for "sm" and 4 for any other size.
        var offset = coinSize switch
        {
            "sm" => 0.225f,
            "md" => 0.375f,
            "lg" => 0.5625f,
            _ => 0.25f
        };

        // Box height is 0.9 for "sm" and 1 for all other sizes.
        var height = coinSize == "sm" ? 0.9f : 1;

        var shapeElements = new List<ShapeElement>();

        var coinFace = new ShapeElementFace
        {
            Texture = "metal_dark",
            Uv = [0, 0, 1, 1],
            ReflectiveMode = EnumReflectiveMode.Strong
        };
        // Each element gets its own copies of these faces, so a UV written to face 4 stays with
        // that element.
        var faceTemplates = new[] { coinFace, coinFace, coinFace, coinFace, coinFace, coinFace };

        // Holds every cell already scanned or absorbed by a growing box, so no cell starts or
        // joins a second box.
        var visited = new HashSet<(int x, int y)>();

        for (var y = 0; y < 16; y++)
        for (var x = 0; x < 16; x++)
        {
            if (visited.Contains((x, y))) continue;

            visited.Add((x, y));

            if (!voxelMap.HasBitSet(x, y)) continue;

            var shapeEl = new ShapeElement
            {
                Name = $"{x}-{y}",
                From = [x, 0, y],
                To = [x + 1, height, y + 1],
                FacesResolved = faceTemplates.Select(f => new ShapeElementFace
                {
                    Texture = f.Texture,
                    Uv = (float[])f.Uv.Clone(),
                    ReflectiveMode = f.ReflectiveMode
                }).ToArray()
            };
            shapeElements.Add(shapeEl);

            // Attempt a theoretical "2D greedy meshing" approach to further optimize the number of cubes
            var hasGrown = true;
            // Alternates one-column growth in x and one-row growth in z until neither succeeds, so
            // each box stays a rectangle of set cells. Example: a 3-wide, 2-deep block at the
            // origin starts as (0,0)-(1,1), grows to x 2, z 2, then x 3, and ends as one box
            // (0,0)-(3,2).
            while (hasGrown)
            {
                hasGrown = false;
                hasGrown |= TryGrowShapeElementX(shapeEl, voxelMap, visited);
                hasGrown |= TryGrowShapeElementY(shapeEl, voxelMap, visited);
            }
        }

        // Works on unscaled grid coordinates first, then scales x and z; y is left unscaled.
        for (var i = 0; i < shapeElements.Count; i++)
        {
            var el = shapeElements[i];
            var fromX = el.From[0];
            var toX = el.To[0];
            var fromZ = el.From[2];
            var toZ = el.To[2];
            // Adapted from the approach taken in this mod:
            // https://mods.vintagestory.at/show/mod/3655
            el.FacesResolved[4].Uv[0] = (float)Math.Clamp(fromX, 3, 13) * 0.75f;
            el.FacesResolved[4].Uv[1] = (float)Math.Clamp(fromZ, 3, 13) * 0.75f;
            el.FacesResolved[4].Uv[2] = (float)Math.Clamp(toX, 3, 13) * 0.75f;
            el.FacesResolved[4].Uv[3] = (float)Math.Clamp(toZ, 3, 13) * 0.75f;

            el.From[0] = el.From[0] * offset;
            el.From[2] = el.From[2] * offset;
            el.To[0] = el.To[0] * offset;
            el.To[2] = el.To[2] * offset;
        }

        return shapeElements.ToArray();
    }

    /// <summary>
    /// https://www.reddit.com/r/VintageStory/comments/hl5gmt/tutorial_block_model_optimisation/
    /// </summary>
    private static bool TryGrowShapeElementX(ShapeElement el, ushort[] voxelMap,
        HashSet<(int x, int y)> visited)
    {
        // Extends by one column at x = `To[0]`; every cell from `From` z up to (not including)
        // `To` z must be set and unvisited.
        int voxelX = (int)el.To[0];
        int fromZ = (int)el.From[2];
        int toZ = (int)el.To[2];

        // Stops at the grid edge, since column 16 lies outside the 16×16 map.
        if (voxelX > 15) return false;

        for (var z = fromZ; z < toZ; z++)
            if (!voxelMap.HasBitSet(voxelX, z) || visited.Contains((voxelX, z)))
                return false;

        // Cells are marked only after the whole column passes, so a failed attempt leaves
        // `visited` unchanged.
        for (var z = fromZ; z < toZ; z++)
            visited.Add((voxelX, z));

        el.To[0]++;
        return true;
    }

    /// <summary>
    /// https://www.reddit.com/r/VintageStory/comments/hl5gmt/tutorial_block_model_optimisation/
    /// </summary>
    private static bool TryGrowShapeElementY(ShapeElement el, ushort[] voxelMap, HashSet<(int x, int y)> visited)
    {
        // Mirror of the x growth: adds one row at z = `To[2]` across the box's current x range,
        // with the same bounds check and all-or-nothing marking.
        int fromX = (int)el.From[0];
        int toX = (int)el.To[0];
        int voxelZ = (int)el.To[2];

        if (voxelZ > 15) return false;

        for (var x = fromX; x < toX; x++)
            if (!voxelMap.HasBitSet(x, voxelZ) || visited.Contains((x, voxelZ)))
                return false;

        for (var x = fromX; x < toX; x++)
            visited.Add((x, voxelZ));

        el.To[2]++;
        return true;
    }

    public string GetMeshCacheKey(ItemStack itemstack) => $"{Code}-{GetCoinTypeId(itemstack)}";

    /// <summary>
    /// Lets callers tell the design mesh (`IsCustomMesh` true) from the plain item fallback.
    /// </summary>
    private struct GenMeshResult
    {
        public MeshData MeshData;
        public bool IsCustomMesh;
    }
}
