/*
 * Holds up to four trunk item stacks as a last-in-first-out pile and shows them as stacked log
 * meshes. PushTrunk, PopTrunk and FromItemStack change the list, clear the cached mesh and ask
 * UpdateFillVariant to swap the block to the matching fill variant on the server. OnTesselation
 * rebuilds the mesh only when it was cleared or the trunk count differs from the last meshed
 * count. The list is saved to tree attributes and onto item stacks with one shared key layout.
 * GetWoodType supplies the wood both for log lookup and for the info text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace LoggingMod;

public class BETrunkStorage : BlockEntity
{
    public int TrunkCount => _trunks.Count;
    public bool IsEmpty => _trunks.Count == 0;
    /// <summary>
    /// The limit of four matches the checks in PushTrunk, BuildMesh and GetBlockInfo.
    /// </summary>
    public bool IsFull => _trunks.Count >= 4;

    /// <summary>
    /// Kept in push order, so index 0 is the bottom trunk and the last index is what PopTrunk
    /// returns. It is also the lock object shared by FromTreeAttributes and OnTesselation.
    /// </summary>
    private readonly List<ItemStack> _trunks = new(4);

    /// <summary>
    /// Null means the next tesselation must rebuild. It is volatile so a reset made by a mutating
    /// method is seen by the tesselation code.
    /// </summary>
    private volatile MeshData? _mesh;
    /// <summary>
    /// Starts at -1 so the first tesselation never matches a real count.
    /// </summary>
    private int _lastMeshedCount = -1;

    /// <summary>
    /// When four trunks are already stored the stack is ignored without any signal, so callers
    /// should check IsFull first.
    /// </summary>
    public void PushTrunk(ItemStack trunk)
    {
        if (_trunks.Count < 4)
        {
            _trunks.Add(trunk);
            _mesh = null;
            UpdateFillVariant();
        }
    }

    public ItemStack? PopTrunk()
    {
        // An empty pile returns null instead of throwing.
        if (_trunks.Count == 0) return null;
        var trunk = _trunks[^1];
        _trunks.RemoveAt(_trunks.Count - 1);
        _mesh = null;
        UpdateFillVariant();
        return trunk;
    }

    /// <summary>
    /// Only the server swaps blocks; on the client, or before Api is set, it returns at once.
    /// Example: 2 trunks, wood "pine", side "east" gives
    /// "loggingmod:trunkstorage-pine-2trunk-east"; a null lookup falls back to the oak variant.
    /// </summary>
    private void UpdateFillVariant()
    {
        if (Api is not { Side: EnumAppSide.Server }) return;

        var fillCode = _trunks.Count switch
        {
            0 => "empty",
            1 => "1trunk",
            2 => "2trunk",
            3 => "3trunk",
            _ => "full"
        };
        // The facing comes from the "side" variant and defaults to north.
        var wood = Block.Variant.ContainsKey("side") ? Block.Variant["side"] : "north";
        var woodType = Block.Variant.ContainsKey("wood") ? Block.Variant["wood"] : "oak";

        var newBlock = Api.World.GetBlock(new AssetLocation($"loggingmod:trunkstorage-{woodType}-{fillCode}-{wood}"))
                    ?? Api.World.GetBlock(new AssetLocation($"loggingmod:trunkstorage-oak-{fillCode}-{wood}"));

        // Id 0 is treated as a failed lookup. When the Id matches the current block, no exchange
        // is made.
        if (newBlock is { Id: > 0 } && newBlock.Id != Block.Id)
        {
            Api.World.BlockAccessor.ExchangeBlock(newBlock.Id, Pos);
            // MarkDirty(true) resends the entity data and triggers a redraw after the swap.
            MarkDirty(true);
        }
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Layout: "trunkCount" plus "trunk0" to "trunkN-1". FromTreeAttributes and FromItemStack
        // read the same keys.
        tree.SetInt("trunkCount", _trunks.Count);
        for (var i = 0; i < _trunks.Count; i++)
            tree["trunk" + i] = new ItemstackAttribute(_trunks[i]);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor world)
    {
        base.FromTreeAttributes(tree, world);
        // Shares its lock with OnTesselation so the mesh is not built while the list is being
        // refilled.
        lock (_trunks)
        {
            _trunks.Clear();
            // The count is not capped here, which is why BuildMesh clamps to four.
            var count = tree.GetInt("trunkCount");
            for (var i = 0; i < count; i++)
            {
                // Missing or non-stack entries are skipped, so the list can end up shorter than
                // trunkCount.
                if (tree["trunk" + i] is ItemstackAttribute attr && attr.GetValue() is ItemStack stack)
                {
                    // Binds the stack to its block or item so GetWoodType can read the block
                    // variants.
                    stack.ResolveBlockOrItem(world);
                    _trunks.Add(stack);
                }
            }
            _mesh = null;
        }
    }

    // Writes trunk data into the given item stack
    public void ToItemStack(ItemStack stack)
    {
        // Serializes into a scratch tree and then copies only the count and the trunk keys. This
        // keeps the base block entity attributes off the item stack.
        var serialized = new TreeAttribute();
        ToTreeAttributes(serialized);
        stack.Attributes.SetInt("trunkCount", serialized.GetInt("trunkCount", 0));
        for (var i = 0; i < _trunks.Count; i++)
            stack.Attributes["trunk" + i] = serialized["trunk" + i];
    }

    // Restores trunk data from the given item stack
    public void FromItemStack(ItemStack stack)
    {
        // Unlike FromTreeAttributes, this takes no lock. It uses Api.World, so it needs an
        // initialized entity.
        _trunks.Clear();
        var count = stack.Attributes.GetInt("trunkCount");
        for (var i = 0; i < count; i++)
        {
            if (stack.Attributes["trunk" + i] is ItemstackAttribute attr && attr.GetValue() is ItemStack trunk)
            {
                trunk.ResolveBlockOrItem(Api.World);
                _trunks.Add(trunk);
            }
        }
        _mesh = null;
        // Updates the placed block so its fill variant matches the restored count.
        UpdateFillVariant();
    }

    // Returns clones of the stored trunks
    public ItemStack[] GetStoredTrunks() => _trunks.Select(t => t.Clone()).ToArray();

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tess)
    {
        lock (_trunks)
        {
            // The count comparison also catches list changes that did not clear _mesh.
            if (_mesh == null || _lastMeshedCount != _trunks.Count)
            {
                _mesh = BuildMesh(tess);
                _lastMeshedCount = _trunks.Count;
            }
        }

        if (_mesh != null)
            mesher.AddMeshData(_mesh);

        // Returning false lets the block's own shape be drawn as well, with the logs added on top.
        return false;
    }

    private MeshData? BuildMesh(ITesselatorAPI tess)
    {
        // With no trunks, OnTesselation adds nothing.
        if (_trunks.Count == 0) return null;

        var facing = Block.Variant.ContainsKey("side") ? Block.Variant["side"] : "north";

        var combined = new MeshData(384, 576, false, true, true, true);

        // Log footprint coordinates
        var slotOffsets = new[]
        {
            (0.125f, 0.125f, 0.5f,    0.5625f),
            (0.5f,   0.125f, 0.875f,  0.5625f),
            (0.125f, 0.5625f, 0.5f,   1.0f),
            (0.5f,   0.5625f, 0.875f, 1.0f),
        };
        // These are per-slot shifts along the log axis, so neighbouring log ends do not line up.
        var heightVariation = new[] { 0.05f, -0.04f, -0.06f, 0.03f };

        // Clamps the count because deserialized data can hold more than four entries.
        var count = Math.Min(_trunks.Count, 4);
        for (var i = 0; i < count; i++)
        {
            var trunk = _trunks[i];
            var wood = GetWoodType(trunk);
            // A trunk whose wood cannot be found leaves its slot visibly empty.
            if (wood == null) continue;

            // Strip the grown- prefix — log lookup uses the base wood name
            var baseWood = wood.StartsWith("grown-") ? wood["grown-".Length..] : wood;
            // Tries the horizontal "ns" log first and falls back to the upright "ud" log.
            var logBlock = Api.World.GetBlock(new AssetLocation($"game:log-placed-{baseWood}-ns"));
            if (logBlock == null || logBlock.Id == 0)
                logBlock = Api.World.GetBlock(new AssetLocation($"game:log-placed-{baseWood}-ud"));
            if (logBlock == null || logBlock.Id == 0) continue;

            tess.TesselateBlock(logBlock, out var logMeshX);
            if (logMeshX == null) continue;
            tess.TesselateBlock(logBlock, out var logMeshZ);
            if (logMeshZ == null) continue;

            var (nx0, ny0, nx1, ny1) = slotOffsets[i];

            // Worked example for slot 0: nw = 0.375, nh = 0.4375, centre (0.3125, 0.34375). Each
            // half is stretched to 0.9625 along Z and shifted by ±0.48125, so the two halves
            // together span about two blocks.
            var nw = nx1 - nx0;
            var nh = ny1 - ny0;
            var halfZScale = 1.925f / 2f;
            var halfOffset = 1.925f / 4f;

            var cx = (nx0 + nx1) / 2f;
            var cy = (ny0 + ny1) / 2f;

            var angleY = facing switch
            {
                "north" => (float)Math.PI,
                "east"  => (float)-(Math.PI / 2.0),
                "west"  => (float)(Math.PI / 2.0),
                _        => 0f,
            };

            var stagger = heightVariation[i];

            // Four halves per slot, each pair narrowed slightly on one axis
            AddLogHalf(tess, logBlock, combined, nw, nh * 0.9f, halfZScale, cx, cy, -0.4f, -halfOffset, angleY, facing, stagger, 0f);
            AddLogHalf(tess, logBlock, combined, nw, nh * 0.9f, halfZScale, cx, cy, -0.4f,  halfOffset, angleY, facing, stagger, 0f);
            // The second pair is pushed 0.001 further along Z so its faces do not coincide with
            // the first pair.
            AddLogHalf(tess, logBlock, combined, nw * 0.9f, nh, halfZScale, cx, cy, -0.4f, -halfOffset, angleY, facing, stagger, 0.001f);
            AddLogHalf(tess, logBlock, combined, nw * 0.9f, nh, halfZScale, cx, cy, -0.4f,  halfOffset, angleY, facing, stagger, 0.001f);
        }

        return combined.VerticesCount > 0 ? combined : null;
    }

    /// <summary>
    /// The log is scaled about the block centre, then moved to the slot centre (slot x on X, slot y
    /// on Y), then offset along Z to its half. Only after that is it rotated, so the offsets turn
    /// with the facing. Finally the facing-specific forward shift and the stagger are applied in
    /// world axes.
    /// </summary>
    private static void AddLogHalf(
        ITesselatorAPI tess, Block logBlock, MeshData combined,
        float w, float h, float halfZScale,
        float cx, float cy, float baseZ, float halfOffset, float angleY, string facing, float stagger, float zFightOffset)
    {
        tess.TesselateBlock(logBlock, out var mesh);
        if (mesh == null) return;

        mesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), w, h, halfZScale);
        mesh.Translate(cx - 0.5f, cy - 0.5f, baseZ + zFightOffset);
        mesh.Translate(0f, 0f, halfOffset);
        if (angleY != 0f)
            mesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0f, angleY, 0f);

        // Move to front of frame, rotated to face the selected direction
        switch (facing)
        {
            case "north": mesh.Translate(0f, 0f, -0.925f); break;
            case "south": mesh.Translate(0f, 0f, 0.925f); break;
            case "east":  mesh.Translate(0.1f, 0f, 0f); break;
            case "west":  mesh.Translate(-0.1f, 0f, 0f);  break;
        }

        // Stagger: push apart along the travel axis (logs run along Z for N/S, X for E/W)
        switch (facing)
        {
            case "north": mesh.Translate(0f, 0f, stagger); break;
            case "south": mesh.Translate(0f, 0f, -stagger); break;
            case "east":  mesh.Translate(-stagger, 0f, 0f); break;
            case "west":  mesh.Translate(stagger, 0f, 0f); break;
        }

        combined.AddMeshData(mesh);
    }

    /// <summary>
    /// First choice is the trunk block's "wood" variant. Otherwise it parses the code stored at
    /// slots["0"]. Example: "log-placed-birch-ud" becomes "birch-ud" and then "birch", cut at the
    /// last dash. Requiring lastDash &gt; 0 rejects an empty wood name.
    /// </summary>
    private static string? GetWoodType(ItemStack trunk)
    {
        if (trunk.Block?.Variant?.ContainsKey("wood") == true)
            return trunk.Block.Variant["wood"];

        var logAttrs = trunk.Attributes;
        if (logAttrs == null) return null;
        var slots = logAttrs["slots"] as ITreeAttribute;
        if (slots != null && slots["0"] is ITreeAttribute slot)
        {
            var code = slot.GetString("code");
            if (code != null && code.StartsWith("log-placed-"))
            {
                var woodSize = code["log-placed-".Length..];
                var lastDash = woodSize.LastIndexOf('-');
                if (lastDash > 0) return woodSize[..lastDash];
            }
        }
        return null;
    }

    /// <summary>
    /// Reads the stack size of the item stack stored at slots["0"]. It returns 0 when the
    /// attributes or that entry are missing.
    /// </summary>
    private static int GetLogCount(ItemStack trunk)
    {
        var logAttrs = trunk.Attributes;
        var slots = logAttrs?["slots"] as ITreeAttribute;
        return slots?["0"] is ItemstackAttribute logAttr && logAttr.GetValue() is ItemStack logStack
            ? logStack.StackSize
            : 0;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        base.GetBlockInfo(forPlayer, dsc);

        var count = _trunks.Count;
        const int capacity = 4;

        dsc.AppendLine(Lang.Get("loggingmod:trunkstorage-slots", count, capacity));

        // Lists the top trunk first while numbering by slot. Example with 2 trunks: entry 2, entry
        // 1, then empty slots 3 and 4.
        for (var i = count - 1; i >= 0; i--)
        {
            var wood = GetWoodType(_trunks[i]);
            var size = _trunks[i].Block?.Variant?.ContainsKey("size") == true ? _trunks[i].Block.Variant["size"] : null;
            var logCount = GetLogCount(_trunks[i]);
            // Lang.Get falls back to the raw wood code when there is no translation.
            var woodLabel = wood != null ? Lang.Get("loggingmod:wood-" + wood, wood) : "unknown";
            var sizeLabel = size ?? "?";
            dsc.AppendLine(Lang.Get("loggingmod:trunkstorage-entry", i + 1, woodLabel, sizeLabel, logCount));
        }

        if (count < capacity)
        {
            for (var i = count; i < capacity; i++)
                dsc.AppendLine(Lang.Get("loggingmod:trunkstorage-slot-empty", i + 1));
        }
    }
}
