/*
 * Holds one TreeTrunkInventory and draws its log over the block. The mesh is a single narrowed
 * upright log when the block code contains "splittinglog", and two overlapping stretched logs
 * otherwise. The mesh is cached under a wood-and-facing key. InvalidateMesh clears it after
 * loading or after TakeOne. GetSelfDrop writes the inventory onto the dropped block stack.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace LoggingMod;

public class BEWorkstation : BlockEntity
{
    public TreeTrunkInventory Inventory { get; private set; } = null!;

    private volatile MeshData? _logMesh;
    private string? _lastMeshedWoodType;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // ??= keeps an inventory already built by FromTreeAttributes, which may have run before
        // Initialize.
        Inventory ??= new TreeTrunkInventory(api, Pos);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        Inventory?.ToTreeAttributes(tree);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);
        // Each load builds a fresh inventory from the resolving world's Api. The cached mesh is
        // then dropped so it matches the loaded contents.
        Inventory = new TreeTrunkInventory(worldAccessForResolve.Api, Pos);
        Inventory.FromTreeAttributes(tree);
        InvalidateMesh();
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // Returning false keeps the block's own mesh, so an empty station shows just the bare
        // block.
        if (Inventory == null || Inventory.Empty) return false;

        var woodType = Inventory.WoodType;
        if (woodType == null) return false;

        var facing = Block.Variant.ContainsKey("side") ? Block.Variant["side"] : "north";
        // Example key: "oak-east". A change of either wood or facing forces a rebuild.
        var key = $"{woodType}-{facing}";

        if (_logMesh == null || _lastMeshedWoodType != key)
        {
            _logMesh = BuildLogMesh(tessThreadTesselator, woodType, facing);
            _lastMeshedWoodType = key;
        }

        if (_logMesh != null)
            mesher.AddMeshData(_logMesh);

        return false;
    }

    private MeshData? BuildLogMesh(ITesselatorAPI tess, string woodType, string facing)
    {
        // The mesh style is chosen from the block code path alone.
        var isSplittingLog = Block.Code.Path.Contains("splittinglog");

        if (isSplittingLog)
        {
            return BuildSplittingLogMesh(tess, woodType);
        }

        return BuildSawhorseLogMesh(tess, woodType, facing);
    }

    // Single upright log, narrowed
    private MeshData? BuildSplittingLogMesh(ITesselatorAPI tess, string woodType)
    {
        var baseWood = woodType.StartsWith("grown-") ? woodType["grown-".Length..] : woodType;
        var logBlock = Api.World.GetBlock(new AssetLocation($"game:log-placed-{baseWood}-ud"));
        if (logBlock == null || logBlock.Id == 0) return null;

        tess.TesselateBlock(logBlock, out var logMesh);
        if (logMesh == null) return null;

        // Scale to 0.375 width, lift by 0.375
        logMesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.375f, 1f, 0.375f);
        logMesh.Translate(0f, 0.375f, 0f);

        return logMesh;
    }

    // Two logs, scaled differently and overlapping
    private MeshData? BuildSawhorseLogMesh(ITesselatorAPI tess, string woodType, string facing)
    {
        var baseWood = woodType.StartsWith("grown-") ? woodType["grown-".Length..] : woodType;
        var logBlock = Api.World.GetBlock(new AssetLocation($"game:log-placed-{baseWood}-ns"));
        if (logBlock == null || logBlock.Id == 0)
            logBlock = Api.World.GetBlock(new AssetLocation($"game:log-placed-{baseWood}-ud"));
        if (logBlock == null || logBlock.Id == 0) return null;

        tess.TesselateBlock(logBlock, out var logMeshA);
        if (logMeshA == null) return null;

        tess.TesselateBlock(logBlock, out var logMeshB);
        if(logMeshB == null) return null;

        // Scale takes X, Y, Z, so A is 0.55 wide by 0.4675 tall and B the reverse. Both are
        // stretched 1.8 along Z, and the mesh shows the union of the two boxes.
        const float heightScale = 1.8f; // log length
        const float scaleAX = 0.55f; // log lateral
        const float scaleAZ = 0.46750003f; // log fore-aft
        const float scaleBX = 0.46750003f; // log lateral
        const float scaleBZ = 0.55f; // log fore-aft
        const float logAYOffset = 1.2125f; // vertical position
        const float logAZOffset = -0.49375f; // axial position

        logMeshA.Scale(new Vec3f(0.5f, 0.5f, 0.5f), scaleAX, scaleAZ, heightScale);
        // Moves the log up 0.7125 and along Z by -0.49375. B is offset another 0.001 so coplanar
        // faces do not flicker.
        logMeshA.Translate(0f, logAYOffset - 0.5f, logAZOffset);

        logMeshB.Scale(new Vec3f(0.5f, 0.5f, 0.5f), scaleBX, scaleBZ, heightScale);
        logMeshB.Translate(0f, logAYOffset - 0.5f, logAZOffset + 0.001f);

        // Rotate both logs to the block's facing
        var angleY = facing switch
        {
            "north" => (float)Math.PI,
            "east"  => (float)-(Math.PI / 2.0),
            "west"  => (float)(Math.PI / 2.0),
            _        => 0f,
        };

        if (angleY != 0f)
        {
            logMeshA.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0f, angleY, 0f);
            logMeshB.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0f, angleY, 0f);
        }

        // North south nudge
        if ((Block.Code.Path.StartsWith("sawhorsestandard") || Block.Code.Path.StartsWith("sawhorseadvanced"))
            && (facing == "north" || facing == "south"))
        {
            var nudge = facing == "north" ? -1f : 1f;
            logMeshA.Translate(0f, 0f, nudge);
            logMeshB.Translate(0f, 0f, nudge);
        }

        // B is merged into A, and A becomes the cached mesh.
        logMeshA.AddMeshData(logMeshB);
        return logMeshA;
    }

    public void InvalidateMesh()
    {
        _logMesh = null;
        _lastMeshedWoodType = null;
    }

    public void TakeOne()
    {
        if (Inventory.Empty) return;
        // MarkDirty(true) syncs the reduced inventory and redraws. InvalidateMesh makes the next
        // tesselation rebuild.
        Inventory.DecrementOne();
        InvalidateMesh();
        MarkDirty(true);
    }

    public ItemStack GetSelfDrop()
    {
        if (Inventory.Empty)
            return new ItemStack(Block, 1);

        // A non-empty inventory is serialized into the stack attributes, so the contents travel
        // with the dropped block.
        var stack = new ItemStack(Block, 1);
        Inventory.ToTreeAttributes(stack.Attributes);
        return stack;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        base.GetBlockInfo(forPlayer, dsc);

        if (Inventory == null || Inventory.Empty)
        {
            dsc.AppendLine(Lang.Get("loggingmod:workstation-empty"));
            return;
        }

        var woodType = Inventory.WoodType ?? "unknown";
        dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-wood", Lang.Get("loggingmod:wood-" + woodType, woodType)));
        dsc.AppendLine(Lang.Get("loggingmod:treetrunk-info-logs", Inventory.LogCount));
    }
}
