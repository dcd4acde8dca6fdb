/*
 * Makes a wall planter draw its pot turned to face the wall, and draws its contents with a
 * wall-specific shape. Initialization and tree loading both force MeshAngle from the block's
 * facing variant. On the client they then rebuild the content mesh and write it into the base
 * class's private contentMesh field through reflection. Content shapes are remapped, tesselated,
 * transformed and kept in a client object cache that all wall planters share. Transform-edit
 * events near the player trigger a rebuild. At tesselation the pot and content meshes are added,
 * and wind flags are dropped unless rain falls close by.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AlteVik.Features.WallHook;

/// <summary>
/// Extends the vanilla plant container so wall-mounted planters can alias a shared content shape.
/// </summary>
public sealed class BlockEntityWallPlanter : BlockEntityPlantContainer
{
    /// <summary>
    /// Handles to private members of the base plant container. If a name stops matching, GetField
    /// returns null and the first SetValue or GetValue on that handle throws.
    /// </summary>
    private static readonly FieldInfo PotMeshField = typeof(BlockEntityPlantContainer).GetField("potMesh", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo ContentMeshField = typeof(BlockEntityPlantContainer).GetField("contentMesh", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo CurrentPropsField = typeof(BlockEntityPlantContainer).GetField("curContProps", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo ShapeTexturesField = typeof(BlockEntityPlantContainer).GetField("shapeTextures", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly FieldInfo ContentTextureSourceField = typeof(BlockEntityPlantContainer).GetField("contentTexSource", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly MethodInfo GenMeshesMethod = typeof(BlockEntityPlantContainer).GetMethod("genMeshes", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// Assigned only on the client side. The event handler returns early while it is null.
    /// </summary>
    private ICoreClientAPI? capi;
    /// <summary>
    /// Keeps a second Initialize from registering the handler again, and makes unregistration run
    /// only once.
    /// </summary>
    private bool eventListenerRegistered;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);

        if (api.Side == EnumAppSide.Client)
        {
            capi = api as ICoreClientAPI;

            if (!eventListenerRegistered)
            {
                api.Event.RegisterEventBusListener(OnEventBusEvent);
                eventListenerRegistered = true;
            }
        }

        // The rotation is set first because the content mesh cache key and the content rotation
        // both read MeshAngle.
        ForceVariantRotation();
        RefreshWallPlanterContentMesh();
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        // Removal and unload both unregister so the event bus stops calling an entity that is
        // gone.
        UnregisterEventListener();
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        UnregisterEventListener();
    }

    private void UnregisterEventListener()
    {
        if (eventListenerRegistered)
        {
            Api?.Event.UnregisterEventBusListener(OnEventBusEvent);
            eventListenerRegistered = false;
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // Writing the variant angle into the tree before the base reads it means the base restores
        // the facing angle, not whatever angle was saved.
        tree.SetFloat("meshAngle", GetVariantMeshAngle());
        base.FromTreeAttributes(tree, worldForResolving);
        ForceVariantRotation();
        RefreshWallPlanterContentMesh();
    }

    private void ForceVariantRotation()
    {
        MeshAngle = GetVariantMeshAngle();
    }

    private float GetVariantMeshAngle()
    {
        // Falls back to 0 when the block is not a BlockWallPlanter.
        return (Block as BlockWallPlanter)?.GetMeshAngleRad() ?? 0f;
    }

    private void RefreshWallPlanterContentMesh()
    {
        // The content mesh is only built on the client.
        if (Api is not ICoreClientAPI clientApi)
        {
            return;
        }

        // Fails when the contents have no shape or their shape is not one of the remapped planter
        // shapes. The base class's own content mesh then stays in place.
        if (!TryGetWallPlanterProps(GetContents(), out PlantContainerProps? props) || props == null)
        {
            return;
        }

        MeshData? contentMesh = GenerateWallPlanterContentMesh(clientApi, props);
        if (contentMesh != null)
        {
            // A null result leaves the previously stored content mesh untouched.
            ContentMeshField.SetValue(this, contentMesh);
        }
    }

    private bool TryGetWallPlanterProps(ItemStack? stack, out PlantContainerProps? props)
    {
        props = null;
        PlantContainerProps? baseProps = GetProps(stack);
        if (baseProps?.Shape?.Base == null)
        {
            return false;
        }

        AssetLocation? remapped = RemapWallPlanterShape(baseProps.Shape.Base);
        if (remapped == null)
        {
            return false;
        }

        // The shape is cloned before its Base is swapped, so the new path is set on the copy. The
        // other props are carried over as they are.
        var shape = baseProps.Shape.Clone();
        shape.Base = remapped;
        props = new PlantContainerProps
        {
            Shape = shape,
            Textures = baseProps.Textures,
            Transform = baseProps.Transform,
            RandomRotate = baseProps.RandomRotate,
        };
        return true;
    }

    private static AssetLocation? RemapWallPlanterShape(AssetLocation baseShape)
    {
        // Matches on Path alone, so the domain of the base shape is ignored. Any other path
        // returns null, and the base content mesh is kept.
        return baseShape.Path switch
        {
            "block/clay/planter/contents" => new AssetLocation("altevik:util/unsorted/wallplanter_contents"),
            "block/clay/planter/contents-seasonaltint" => new AssetLocation("altevik:util/unsorted/wallplanter_contentsseasonaltint"),
            "block/clay/planter/contents-tropicaltint" => new AssetLocation("altevik:util/unsorted/wallplanter_contentstropicaltint"),
            "block/clay/planter/contents-lilyofthevalley" => new AssetLocation("altevik:util/unsorted/wallplanter_contentslilyofthevalley"),
            _ => null
        };
    }

    private MeshData? GenerateWallPlanterContentMesh(ICoreClientAPI capi, PlantContainerProps props)
    {
        ItemStack? content = GetContents();
        if (content == null)
        {
            return null;
        }

        // Defaults to 0.4 when the block has no fillHeight attribute. It is only used when no
        // transform is found.
        float fillHeight = Block.Attributes?["fillHeight"].AsFloat(0.4f) ?? 0.4f;
        // A transform on the content stack or its collectible wins over the one in the plant
        // props.
        ModelTransform? transform = GetWallPlanterTransform(content) ?? props.Transform;
        if (transform == null)
        {
            transform = new ModelTransform().EnsureDefaultValues();
            transform.Translation.Y = fillHeight;
        }
        else
        {
            // The clone keeps EnsureDefaultValues from changing the transform object held by the
            // props or the attributes.
            transform = transform.Clone().EnsureDefaultValues();
        }

        // Every value that changes the finished mesh is in the key, rounded to three decimals. For
        // example, a MeshAngle of π becomes "ma3.142", so angles that differ only past the third
        // decimal share an entry.
        string cacheKey = $"{content}-{ContainerSize}f{fillHeight}-wallplanter-ma{MeshAngle:0.###}-tx{transform.Translation.X:0.###}-ty{transform.Translation.Y:0.###}-tz{transform.Translation.Z:0.###}-rx{transform.Rotation.X:0.###}-ry{transform.Rotation.Y:0.###}-rz{transform.Rotation.Z:0.###}-sx{transform.ScaleXYZ.X:0.###}-sy{transform.ScaleXYZ.Y:0.###}-sz{transform.ScaleXYZ.Z:0.###}";
        // One dictionary per API instance, shared by every wall planter, that maps a key to one
        // mesh slot per matching shape asset.
        Dictionary<string, MeshData[]> cacheDict = ObjectCacheUtil.GetOrCreate(Api, "wallPlanterContentMeshes", () => new Dictionary<string, MeshData[]>());
        int shapeIndex = -1;

        if (cacheDict.TryGetValue(cacheKey, out MeshData[]? cachedMeshes))
        {
            // With a single shape the index is 0. With several, the position hash picks a variant
            // that stays the same for this block. A slot can still be null until that variant has
            // been tesselated.
            shapeIndex = cachedMeshes.Length == 1 ? 0 : GameMath.MurmurHash3Mod(Pos.X, Pos.Y, Pos.Z, cachedMeshes.Length);
            MeshData? cachedMesh = cachedMeshes[shapeIndex];
            if (cachedMesh != null)
            {
                return cachedMesh;
            }
        }

        // Uses the remapped shape, or the content block's or item's own shape when props carry
        // none.
        CompositeShape shapeRef = props.Shape ?? (content.Class == EnumItemClass.Block ? content.Block.Shape.Clone() : content.Item.Shape.Clone());
        // The base fields set here and below are written before tesselation, because
        // TesselateShape receives this entity as its texture source.
        ContentTextureSourceField.SetValue(this, content.Class == EnumItemClass.Block
            ? capi.Tesselator.GetTextureSource(content.Block, 0, false)
            : capi.Tesselator.GetTextureSource(content.Item));

        List<IAsset> shapeAssets;
        // A trailing '*' marks a wildcard, which loads every shape in the category whose path
        // starts with the text before it.
        if (shapeRef.Base.Path.EndsWith('*'))
        {
            shapeAssets = Api.Assets.GetManyInCategory("shapes", shapeRef.Base.Path[..^1], shapeRef.Base.Domain, true);
        }
        else
        {
            shapeAssets = [Api.Assets.TryGet(shapeRef.Base.WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"), true)];
        }

        // TryGet can give a single null entry, so both an empty list and a null first asset count
        // as not found.
        if (shapeAssets.Count == 0 || shapeAssets[0] == null)
        {
            Api.World.Logger.Error("Wall planter content asset {0} not found", shapeRef.Base.WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"));
            return null;
        }

        // The first build for a key sizes the slot array to the asset count. For example, three
        // assets give MurmurHash3Mod(x, y, z, 3), an index from 0 to 2.
        if (cachedMeshes == null)
        {
            cachedMeshes = new MeshData[shapeAssets.Count];
            cacheDict[cacheKey] = cachedMeshes;
            shapeIndex = cachedMeshes.Length == 1 ? 0 : GameMath.MurmurHash3Mod(Pos.X, Pos.Y, Pos.Z, cachedMeshes.Length);
        }

        Shape shape = shapeAssets[shapeIndex].ToObject<Shape>();
        CurrentPropsField.SetValue(this, props);
        ShapeTexturesField.SetValue(this, shape.Textures);

        try
        {
            // An id of 0 means no color map. Otherwise the id is the resolved map's RectIndex plus
            // 1.
            byte climateColorMapDataId = content.Block?.ClimateColorMapResolved == null ? (byte)0 : (byte)(content.Block.ClimateColorMapResolved.RectIndex + 1);
            byte seasonColorMapId = content.Block?.SeasonColorMapResolved == null ? (byte)0 : (byte)(content.Block.SeasonColorMapResolved.RectIndex + 1);
            capi.Tesselator.TesselateShape("wall planter content shape", shape, out MeshData mesh, this, null, 0, climateColorMapDataId, seasonColorMapId);
            mesh.ModelTransform(transform);

            // Random-rotate content skips the facing rotation. Otherwise the mesh turns about the
            // block centre's Y axis by MeshAngle.
            if (!props.RandomRotate && MeshAngle != 0f)
            {
                mesh.Rotate(Vec3f.Half, 0f, MeshAngle, 0f);
            }

            // Storing the mesh in the shared slot lets every planter with the same key and variant
            // index reuse it.
            cachedMeshes[shapeIndex] = mesh;
            return mesh;
        }
        catch (Exception ex)
        {
            // The error is logged and null is returned, so the caller keeps the mesh it already
            // had.
            Api.Logger.Error(ex.Message + " (when tesselating " + shapeRef.Base.WithPathPrefixOnce("shapes/") + ")");
            Api.Logger.Error(ex);
            return null;
        }
    }

    private static ModelTransform? GetWallPlanterTransform(ItemStack content)
    {
        // The stack's own attributes are checked before the collectible's.
        return content.ItemAttributes?["inwallplanterTransform"].AsObject<ModelTransform>(null)
            ?? content.Collectible.Attributes?["inwallplanterTransform"].AsObject<ModelTransform>(null);
    }

    private void OnEventBusEvent(string eventName, ref EnumHandling handling, IAttribute data)
    {
        // Only these three transform-editing events trigger a rebuild.
        if (eventName != "genjsontransform" && eventName != "oncloseedittransforms" && eventName != "onapplytransforms")
        {
            return;
        }

        if (capi == null)
        {
            return;
        }

        // Only planters within 20 blocks of the local player rebuild.
        if (Pos.DistanceTo(capi.World.Player.Entity.Pos.XYZ) > 20f)
        {
            return;
        }

        RefreshWallPlanterContentMesh();
        // Marks the block dirty so the rebuilt content mesh gets tesselated again.
        Api?.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // A null pot mesh means the base meshes have not been generated yet. After genMeshes runs,
        // rotation and content are reapplied so the wall content mesh is the one written last.
        MeshData? potMesh = PotMeshField.GetValue(this) as MeshData;
        if (potMesh == null)
        {
            GenMeshesMethod.Invoke(this, null);
            ForceVariantRotation();
            RefreshWallPlanterContentMesh();
            potMesh = PotMeshField.GetValue(this) as MeshData;

            if (potMesh == null)
            {
                Api?.Logger.Warning("Failed to generate wall planter mesh at " + Pos + ". Check \"filledShape\" attribute for block: " + Block.Code?.ToShortString());
                return false;
            }
        }

        mesher.AddMeshData(potMesh, 1);

        MeshData? contentMesh = ContentMeshField.GetValue(this) as MeshData;
        if (contentMesh == null)
        {
            return true;
        }

        BlockPos windProbePos = GetWindProbePos();
        // Wind flags are kept only when the rainfall distance at the probe is under 20. A null Api
        // makes the comparison false, so a copy without wind flags is added.
        if (!(Api?.World.BlockAccessor.GetDistanceToRainFall(windProbePos, 6, 2) < 20))
        {
            // The cached mesh is cloned before its flags are cleared, so the shared cache entry
            // keeps its wind flags.
            MeshData clonedMesh = contentMesh.Clone();
            clonedMesh.ClearWindFlags();
            mesher.AddMeshData(clonedMesh, 1);
        }
        else
        {
            mesher.AddMeshData(contentMesh, 1);
        }

        return true;
    }

    /// <summary>
    /// Probes the block on the side the planter faces out from. For example, "north" gives Z + 1,
    /// and any other variant keeps the planter's own position.
    /// </summary>
    private BlockPos GetWindProbePos()
    {
        BlockPos windProbePos = Pos.Copy();

        switch (Block.Code?.EndVariant())
        {
            case "north":
                windProbePos.Z++;
                break;
            case "east":
                windProbePos.X--;
                break;
            case "south":
                windProbePos.Z--;
                break;
            case "west":
                windProbePos.X++;
                break;
        }

        return windProbePos;
    }
}
