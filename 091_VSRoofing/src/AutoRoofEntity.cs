/*
 * Implements the block entity behind an automatically shaped roof block, layered on the chisel
 * block entity. It stores the roof type, slope, ridge and corner data, the frame and offhand
 * stacks, the stacked material layers, a plant, and a snow level. Placement copies these settings
 * from the placing stack's attributes, and the tree-attribute methods save and restore them,
 * mostly as serialized byte blobs. Changing the materials swaps in a new list and then calls
 * UpdateRoofVariant, while assigning FrameStack calls UpdateFrameVariant. After load and
 * initialization the entity rebuilds its collision boxes and light absorption, and on the client
 * it also rebuilds its selection boxes and textures.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.API.Datastructures;
using Vintagestory.ServerMods;
using Vintagestory.GameContent;
using ProtoBuf;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace VSRoofing;

public partial class AutoRoofEntity : BlockEntityChisel, IRotatable
{
    /// <summary>
    /// Every save writes this stamp. Initialize compares it with the loaded BuildNumber and forces
    /// a full reconfigure, neighbours included, when the loaded value is non-negative and
    /// different.
    /// </summary>
    private const int BUILD_NUMBER = 1;

    #region Fields and Properties

    public AutoRoofType RoofType { get; protected set; }
    public AutoSlopeCornerType RoofCornerType;
    
    /// <summary>
    /// Allocated with four entries when a ridge is placed, and saved and loaded only for ridge
    /// roofs.
    /// </summary>
    public EaveVariant[] RidgeRoofInfo;
    public EaveVariant SideEaveVariant;
    
    /// <summary>
    /// Used only by Concave and Convex corners. InnerRidge corners use RidgeCornerInfo instead.
    /// </summary>
    public AutoSlopeCornerInfo? CornerInfo { get; protected set; }
    
    private ItemStack _framestack;
    
    //NOTE: Does not account for arbitrary corner connects. While this does limit combinations avaliable, I'm fairly certain it never will matter
    public (AutoSlopeCornerInfo? ExtendsTop, AutoSlopeCornerInfo? ExtendsBottom)? RidgeCornerInfo { get; protected set; }
    /// <summary>
    /// Taken from the placing stack's temporary attributes and saved only when not null.
    /// </summary>
    public ItemStack Offhand;
    
    protected internal MeshData RoofMesh; // All of the faces that make up the main body (not ridges)
    /// <summary>
    /// These meshes, like RoofMesh and the base Mesh, are disposed both when the block is removed
    /// and when it is unloaded.
    /// </summary>
    protected internal MeshData FenceConnectMesh;
    protected internal MeshData PlantMesh;
    
    protected Cuboidf[] SelectionBoxes;
    protected Cuboidf[] CollisionBoxes;
    
    public ITexPositionSource BlockColorTextureSource;

    public bool Locked;
    public bool HardLocked;
    public int SnowCovered;
    
    public ItemStack Plant;

    /// <summary>
    /// Null when FrameStack is null or holds a block rather than an item.
    /// </summary>
    public Item Frame => FrameStack?.Item;

    /// <summary>
    /// Every assignment refreshes the frame variant, including the one made while loading from tree
    /// attributes.
    /// </summary>
    public ItemStack FrameStack
    {
        get => _framestack;
        set
        {
            _framestack = value;
            UpdateFrameVariant();
        }
    }

    /// <summary>
    /// Returns a copy, so editing it does not change the entity. Use the methods below to make
    /// changes.
    /// </summary>
    public List<AutoRoofMaterialCollection> Materials => _materials.ToList();

    /// <summary>
    /// Exposes the live list without copying. The mutators replace the list reference rather than
    /// editing it, so a reference taken earlier keeps its old contents.
    /// </summary>
    internal IReadOnlyList<AutoRoofMaterialCollection> MaterialsReadOnly => _materials;

    /// <summary>
    /// Can only be used server-side.
    /// </summary>
    public void AddMaterial(AutoRoofMaterialCollection material)
    {
        // Builds a new list holding the old layers plus the new one on top, then swaps it in.
        var mats = new List<AutoRoofMaterialCollection>(_materials)
        {
            material
        };

        _materials = mats;

        UpdateRoofVariant();
    }

    /// <summary>
    /// Can only be used server-side.
    /// </summary>
    public void RemoveMaterial()
    {
        var mats = _materials;

        // An empty list returns early, so no variant update happens.
        if (mats.Count == 0) return;
        
        var tmats = new List<AutoRoofMaterialCollection>(mats);
        // Removes the most recently added layer, so layers come off in stack order.
        tmats.RemoveAt(tmats.Count - 1);

        _materials = tmats;
        
        UpdateRoofVariant();
    }

    /// <summary>
    /// Can only be used server-side.
    /// </summary>
    public void ClearMaterials()
    {
        _materials = [];
        UpdateRoofVariant();
    }

    /// <summary>
    /// Can only be used server-side.
    /// </summary>
    public void SetMaterials(List<AutoRoofMaterialCollection> materials)
    {
        // Copies the list so that later edits to the caller's list do not reach the entity.
        _materials = new List<AutoRoofMaterialCollection>(materials);
        UpdateRoofVariant();
    }

    /// <summary>
    /// True only on the client, when the active slot holds an item and the offhand holds something.
    /// Some frame in RoofBlock.Frames must also have a Material wildcard matching the held item's
    /// code and an Offhand wildcard matching the offhand code. On the server the client-world cast
    /// yields null and the side check fails.
    /// </summary>
    public bool BuildingMode
    {
        get
        {
            var hotbar = (Api.World as IClientWorldAccessor)?.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
            var offhand = (Api.World as IClientWorldAccessor)?.Player?.InventoryManager?.OffhandHotbarSlot?.Itemstack;

            if (Api.Side == EnumAppSide.Client
                && hotbar is { Item: not null }
                && offhand is { Collectible: not null } offcollect)
            {
                foreach (var (_, frame) in RoofBlock.Frames)
                {
                    foreach (var mat in frame.Material.Code)
                    {
                        if (WildcardUtil.Match(mat, hotbar.Item.Code))
                        {
                            foreach (var matoff in frame.Offhand.Code)
                            {
                                if (WildcardUtil.Match(matoff, offcollect.Code))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }

    public string FrameVariant => _frameVariant;

    public string RoofVariant => _roofVariant;

    #endregion
    
    #region Variable BE Stuff

    /// <summary>
    /// Placement settings are read only when the block is placed from an item stack. Otherwise only
    /// the base placement runs.
    /// </summary>
    public override void OnBlockPlaced(ItemStack byItemStack = null)
    {
        if (byItemStack?.Item is not null)
        {
            // The stored tool-mode page decides how much of the stack's slope settings is copied
            // into the entity.
            var page = (ToolModePage)byItemStack.Attributes.GetAsInt("vsroofing.page");
            RoofType = (AutoRoofType)byItemStack.Attributes.GetAsInt("vsroofing.roofType");
            
            RoofInfo = default;
            SideEaveVariant = EaveVariant.None;

            switch (page)
            {
                // In Standard mode no slope Info is set and Locked stays false, leaving the shape
                // for reconfiguration to choose. Ridges get four empty eave entries, and other
                // types take the stored eave variant.
                case ToolModePage.Standard:
                    if (RoofType is AutoRoofType.Ridge)
                    {
                        RidgeRoofInfo = new EaveVariant[4];
                    }
                    else
                    {
                        SideEaveVariant = (EaveVariant)byItemStack.Attributes.GetAsInt("vsroofing.eaveVariant");
                    }
                    
                    break;
                // Locked pins the shape to the stack's settings. Slope defaults to 3 and placement
                // to enum value 1 when the attributes are missing.
                case ToolModePage.AdvancedFull:
                    Locked = true;
                    
                    //Decouple the slope variant at placement
                    Info = new AutoSlopeInfo()
                    {
                        Slope = byItemStack.Attributes.GetInt("vsroofing.slope", 3),
                        Placement = (AutoSlopePlacement)byItemStack.Attributes.GetInt("vsroofing.placement", 1)
                    };
                    
                    SideEaveVariant = (EaveVariant)byItemStack.Attributes.GetAsInt("vsroofing.eaveVariant");

                    break;
                
                // The placement is derived from the slope. Slope 3 always gives Middle, and any
                // other slope gives Upper for eaves or Lower for ridges; for example, slope 2 on
                // an eave gives Upper. Other roof types only become Locked.
                case ToolModePage.AdvancedSlopes:
                    Locked = true;
                    
                    //Decouple the slope variant at placement
                    if (RoofType is AutoRoofType.Eave)
                    {
                        Info = new AutoSlopeInfo()
                        {
                            Slope = byItemStack.Attributes.GetInt("vsroofing.slope", 3),
                            Placement = (byItemStack.Attributes.GetInt("vsroofing.slope", 3) == 3 ? AutoSlopePlacement.Middle : AutoSlopePlacement.Upper)
                        };
                        
                        SideEaveVariant = (EaveVariant)byItemStack.Attributes.GetAsInt("vsroofing.eaveVariant");
                    }
                    else if (RoofType is AutoRoofType.Ridge)
                    {
                        Info = new AutoSlopeInfo()
                        {
                            Slope = byItemStack.Attributes.GetInt("vsroofing.slope", 3),
                            Placement = (byItemStack.Attributes.GetInt("vsroofing.slope", 3) == 3 ? AutoSlopePlacement.Middle : AutoSlopePlacement.Lower)
                        };
                        
                        RidgeRoofInfo = new EaveVariant[4];
                    }
                    break;
            }
            
            // A one-count copy of the placing item becomes the frame, and the setter updates the
            // frame variant.
            FrameStack = new ItemStack(byItemStack.Item, 1);
            Offhand = byItemStack.TempAttributes.GetItemstack("offhand");
            
            // Neighbours are reconfigured too, so adjacent roof blocks can adapt to the new one.
            ReconfigureEntity(init: true, reconfigureNeighbors: true);
        }
        
        base.OnBlockPlaced(byItemStack);
    }

    public override void OnPlacementBySchematic(ICoreServerAPI api, IBlockAccessor blockAccessor, BlockPos pos,
        Dictionary<int, Dictionary<int, int>> replaceBlocks, int centerrockblockid, Block layerBlock,
        bool resolveImports)
    {
        base.OnPlacementBySchematic(api, blockAccessor, pos, replaceBlocks, centerrockblockid, layerBlock, resolveImports);
        
        // Schematic placement reconfigures only this block and leaves its neighbours unchanged.
        ReconfigureEntity(init: true, reconfigureNeighbors: false);
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
        
        RoofMesh?.Dispose();
        FenceConnectMesh?.Dispose();
        Mesh?.Dispose();
        PlantMesh?.Dispose();
    }

    public override void HistoryStateRestore()
    {
        base.HistoryStateRestore();
    }

    public override void Initialize(ICoreAPI api)
    {
        //Core side is ready
        base.Initialize(api);

        // Catches data saved under a different build stamp; see BUILD_NUMBER.
        if (BuildNumber >= 0 && BuildNumber != BUILD_NUMBER)
        {
            ReconfigureEntity(init: true, reconfigureNeighbors: true);
        }

        UpdateLightAbsorption();
        
        GenerateCollisionBoxes();
        
        //Complicated, client side only if framestack isn't null
        if (Frame is not null && Api?.Side is EnumAppSide.Client)
        {
            CollectByTypeTextures(api as ICoreClientAPI);
            
            GenerateSelectionBoxes();
        }
    }

    public override void OnBlockUnloaded()
    {
        base.OnBlockUnloaded();
        
        RoofMesh?.Dispose();
        Mesh?.Dispose();
        FenceConnectMesh?.Dispose();
        PlantMesh?.Dispose();
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        //this is the important init
        
        //Base stuff first
        base.FromTreeAttributes(tree, worldAccessForResolve);
        
        //Tons of other stuff
        Locked = tree.GetAsBool("Locked");
        HardLocked = tree.GetAsBool("HardLocked");
        
        // Info is read unconditionally, because ToTreeAttributes always writes it.
        Info = SerializerUtil.Deserialize<AutoSlopeInfo>(tree.GetBytes("Info"));
        
        RoofType = (AutoRoofType)tree.GetAsInt("Type", 0);

        // Both ridge arrays are reset to four empty slots before any reading. Non-ridge roofs, and
        // ridges with missing blobs, therefore still end up with four-entry arrays.
        RidgeInfo = new AutoSlopeInfo?[4];
        RidgeConnectInfo = [(null, null), (null, null), (null, null), (null, null)];
        
        if (RoofType is AutoRoofType.Ridge)
        {
            
            var ridgeinfo = tree.GetBytes("RidgeInfo");

            if (ridgeinfo is not null)
            {
                var dic = SerializerUtil.Deserialize<Dictionary<string, AutoSlopeInfo>>(ridgeinfo)!;

                foreach (var key in dic.Keys)
                {
                    // Keys are face codes, turned back into BlockFacing indexes to mirror how
                    // ToTreeAttributes writes them.
                    RidgeInfo[BlockFacing.FromCode(key).Index] = dic[key];
                }
            }

            var ridgeconnect = tree.GetBytes("RidgeConnectInfo");

            if (ridgeconnect is not null)
            {
                RidgeConnectInfo = SerializerUtil.Deserialize<(AutoSlopeCornerInfo?, AutoSlopeCornerInfo?)[]>(ridgeconnect)!;
            }

            var ridgeroof = tree.GetBytes("RidgeRoofInfo");

            if (ridgeroof is not null)
            {
                RidgeRoofInfo = SerializerUtil.Deserialize<EaveVariant[]>(ridgeroof)!;
            }
        }

        //Corners
        
        RoofCornerType = (AutoSlopeCornerType)tree.GetInt("CornerType");
        // Cleared first so corner data from a previous load cannot survive a change of corner
        // type.
        CornerInfo = null;
        RidgeCornerInfo = null;
        
        if (RoofCornerType is not AutoSlopeCornerType.None)
        {
            //Ridge corner serializes to Dic<string,corner> so we need to be specific
            switch (RoofCornerType)
            {
                // The single "CornerInfo" key holds two different shapes depending on the corner
                // type: one struct here, a cw/ccw dictionary for InnerRidge.
                case AutoSlopeCornerType.Concave or AutoSlopeCornerType.Convex:
                    CornerInfo = SerializerUtil.Deserialize<AutoSlopeCornerInfo>(tree.GetBytes("CornerInfo"));
                    break;
                
                case AutoSlopeCornerType.InnerRidge:
                    AutoSlopeCornerInfo? cw = null, ccw = null;
                    var corner = SerializerUtil.Deserialize<Dictionary<string, AutoSlopeCornerInfo>>(tree.GetBytes("CornerInfo"))!;

                    if (corner.ContainsKey("cw")) cw = corner["cw"];
                    if (corner.ContainsKey("ccw")) ccw = corner["ccw"];
                    
                    RidgeCornerInfo = (cw, ccw);
                    break;
            }
        }
        
        //Grab Frame
        var frameid = tree.GetAsInt("Frame", -1);

        // A missing "Frame" key reads as -1. The error is then logged and FrameStack keeps
        // whatever it held before.
        if (frameid >= 0)
        {
            // The frame is rebuilt from its id as an item with count 1.
            FrameStack = new ItemStack(frameid, EnumItemClass.Item, 1, new TreeAttribute(), worldAccessForResolve);
        }
        else
        {
            //Fallback
            Api?.ModLoader.GetModSystem<VSRoofingModSystem>().Mod.Logger.Error("Fatal error - No Frame");
        }
        
        Offhand = tree.GetItemstack("Offhand");
        Offhand?.ResolveBlockOrItem(worldAccessForResolve);
        
        var roofinfo = tree.GetBytes("RoofInfo");

        if (roofinfo is not null)
        {
            RoofInfo = SerializerUtil.Deserialize<AutoRoofInfo>(roofinfo);
        }
        
        SideEaveVariant = (EaveVariant)tree.GetAsInt("SideEaveVariant");
        
        var materials = tree.GetBytes("Materials");

        if (materials is not null)
        {
            // A failure in any primary or additional stack clears the whole material list rather
            // than keeping a partial one.
            var failed = false;
            var dmats = SerializerUtil.Deserialize<List<AutoRoofMaterialCollection>>(materials);

            foreach (var material in dmats)
            {
                if (!material.Primary.ResolveBlockOrItem(worldAccessForResolve) || material.Primary.Collectible.IsMissing)
                {
                    failed = true;
                    break;
                }
                
                // Each resolved stack is replaced by whatever RoofBlock.ResolveMaterials returns
                // for it.
                material.Primary = RoofBlock.ResolveMaterials(worldAccessForResolve, material.Primary);
                
                if (material.Additional is not null)
                {
                    for (var i = 0; i < material.Additional.Count; i++)
                    {
                        var additional = material.Additional[i];

                        if (!additional.ResolveBlockOrItem(worldAccessForResolve) || additional.Collectible.IsMissing)
                        {
                            failed = true;
                            break;
                        }
                        
                        material.Additional[i] = RoofBlock.ResolveMaterials(worldAccessForResolve, additional);
                    }
                }
            }

            if (failed)
            {
                Api?.ModLoader.GetModSystem<VSRoofingModSystem>().Mod.Logger.Error("Failed to resolve roof material(s). Clearing roof materials.");
                // Both branches go through the public mutators, so the roof variant is recomputed
                // after loading.
                ClearMaterials();
            }
            else
            {
                SetMaterials(dmats);
            }
        }

        SnowCovered = tree.GetAsInt("SnowCovered");

        // Read here and checked later in Initialize against BUILD_NUMBER.
        BuildNumber = tree.GetAsInt("BuildNumber");
        
        Plant = tree.GetItemstack("Plant");
        Plant?.ResolveBlockOrItem(worldAccessForResolve);
        
        //And now essential verification and generation...
        if (Block is RoofBlock rbcheck && rbcheck.Variant.ContainsKey("side"))
        {
            GenerateCollisionBoxes();
            UpdateLightAbsorption();

            if (Api?.Side is EnumAppSide.Client)
            {
                GenerateSelectionBoxes();
                ClearMeshData();
            }
        }
        else
        {
            Api?.ModLoader.GetModSystem<VSRoofingModSystem>().Mod.Logger.Error($"From tree attributes of Roof BE with invalid block: {Block.Code}... WTF VS");
        }
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        
        // Written only when true. Loading treats a missing key as false.
        if (HardLocked) tree.SetBool("HardLocked", true);
        tree.SetBool("Locked", Locked);

        tree.SetBytes("Info", SerializerUtil.Serialize(Info));
        
        // The type and ridge blobs are omitted for the Same type.
        if (RoofType is not AutoRoofType.Same)
        {
            tree.SetInt("Type", (int)RoofType);
            
            if (RoofType is AutoRoofType.Ridge)
            {
                var roofvis = new Dictionary<string, AutoSlopeInfo>();
                
                // Only non-null ridge slots are written, keyed by face code.
                for (var i = 0; i < 4; i++)
                {
                    if (RidgeInfo[i] is null) continue;
                    roofvis[BlockFacing.ALLFACES[i].Code] = RidgeInfo[i]!.Value;
                }
                tree.SetBytes("RidgeInfo", SerializerUtil.Serialize(roofvis));
                
                tree.SetBytes("RidgeConnectInfo", SerializerUtil.Serialize(RidgeConnectInfo));
                tree.SetBytes("RidgeRoofInfo", SerializerUtil.Serialize(RidgeRoofInfo)); // Raw bytes, yay
            }
        }
        
        // The corner type is written only when it is not None. Loading reads a missing key through
        // GetInt and skips the corner blobs when the result is None.
        if (RoofCornerType is not AutoSlopeCornerType.None)
        {
            tree.SetInt("CornerType", (int)RoofCornerType);
            switch (RoofCornerType) 
            {
                case AutoSlopeCornerType.Concave or AutoSlopeCornerType.Convex:
                    tree.SetBytes("CornerInfo", SerializerUtil.Serialize(CornerInfo));
                    break;
                case AutoSlopeCornerType.InnerRidge:
                    var cinfo = new Dictionary<string, AutoSlopeCornerInfo>();

                    // Each side of the ridge corner is stored only if present, so a missing key
                    // means null on load.
                    if (RidgeCornerInfo.HasValue && RidgeCornerInfo.Value.Item1.HasValue)
                        cinfo["cw"] = RidgeCornerInfo.Value.Item1.Value;
                    if (RidgeCornerInfo.HasValue && RidgeCornerInfo.Value.Item2.HasValue)
                        cinfo["ccw"] = RidgeCornerInfo.Value.Item2.Value;
                    
                    tree.SetBytes("CornerInfo", SerializerUtil.Serialize(cinfo));
                    break;
            }
        }
        
        // Reads FrameStack.Id directly, so a frame must be set before saving.
        tree.SetInt("Frame", FrameStack.Id);
        if (Offhand is not null) tree.SetItemstack("Offhand", Offhand);
        
        tree.SetInt("SideEaveVariant", (int)SideEaveVariant);
        
        tree.SetBytes("RoofInfo", SerializerUtil.Serialize(RoofInfo));

        var materials = MaterialsReadOnly;
        // ToList takes a snapshot of the current layers for serialization.
        tree.SetBytes("Materials", SerializerUtil.Serialize(materials.ToList()));
        
        tree.SetInt("SnowCovered", SnowCovered);

        // Always stamps the current build, so a reload of this save will not trigger the
        // reconfigure in Initialize.
        tree.SetInt("BuildNumber", BUILD_NUMBER);
        
        if (Plant is not null) tree.SetItemstack("Plant", Plant);
    }

    #endregion
}
