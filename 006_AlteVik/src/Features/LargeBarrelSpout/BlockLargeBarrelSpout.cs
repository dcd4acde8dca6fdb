/*
 * Implements a bucket-type liquid container that fills a multiblock footprint taken from a
 * rotation preset, with the controller block's BlockEntityBucket.MeshAngle as the source of its
 * facing. Placement checks that every footprint cell can be replaced, stores the mesh angle, and
 * then has the server fill the other cells with child multiblock blocks; removal clears only the
 * children that point back to this controller. Selection and collision boxes are authored once for
 * the south facing, rotated by quarter turns and shifted by a per-facing offset. Static debug
 * hooks can replace the boxes and offsets for every instance. The class also routes held liquid
 * containers between pouring and filling, and builds a block mesh with a liquid content layer.
 */
using System;
using System.Linq;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.LargeBarrelSpout;

/// <summary>
/// Large barrel spout occupying a multiblock footprint. Selection and
/// collision boxes are authored once and rotated to the placement facing.
/// </summary>
public sealed class BlockLargeBarrelSpout : BlockBucket, IMultiBlockColSelBoxes
{
    /// <summary>
    /// When set, this one array replaces both the selection and the collision boxes; null means the
    /// authored arrays are used.
    /// </summary>
    private static Cuboidf[] debugSelectionCollisionBoxes;

    private static readonly MultiblockRotationPreset MultiblockPreset =
        MultiblockRotationUtil.multi2X2X2;

    /// <summary>
    /// The selection box reaches past the unit cell (x up to 1.75, z from -1), so it covers the
    /// neighbouring footprint cells. It is slightly narrower than the collision box.
    /// </summary>
    private static readonly Cuboidf[] AuthoredSelectionBoxes =
    {
        BlockBoxUtil.Box(0.25f, 0.0625f, -1.0f, 1.75f, 1.6875f, 0.9375f)
    };

    private static readonly Cuboidf[] AuthoredCollisionBoxes =
    {
        BlockBoxUtil.Box(0.0f, 0.0625f, -1.0f, 2.0f, 1.6875f, 1.0f)
    };

    /// <summary>
    /// Indexed by FaceToIndex: north 0, east 1, south 2, west 3. This default table stays all zero.
    /// </summary>
    private static readonly Vec3f[] BlockOffsetsByFaceDefault = CreateZeroFaceOffsets();
    /// <summary>
    /// This copy is the live offset table that GetCurrentBlockOffsetForFace reads and the debug
    /// setters write. It starts equal to the zero defaults.
    /// </summary>
    private static readonly Vec3f[] blockOffsetsByFaceDebug = CloneOffsets(BlockOffsetsByFaceDefault);

    /// <summary>
    /// Covers every cell the preset can occupy for any facing, so RemoveFootprint also finds
    /// children left from an earlier facing.
    /// </summary>
    private static readonly Vec3i[] AllPossibleOffsets = MultiblockPreset.GetAllFootprintOffsets();

    /// <summary>
    /// Content shapes are loaded lazily by GenMellariaMesh and kept per block instance; a failed
    /// load stays null and is retried on the next call.
    /// </summary>
    private Shape opaqueContentShape;
    private Shape liquidContentShape;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // Set before the side check, so server and client agree on it.
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        // Interaction help is only needed on the client and is fetched or created once under this
        // key.
        this.interactions = StorageInteractionUtil.GetOrCreateLiquidAddRemoveInteractions(
            api,
            this,
            "largebarrelspout-liquid");
    }

    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel)
    {
        ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
        if (!hotbarSlot.Empty)
        {
            // Held items that flag handleLiquidContainerInteract get the first chance to act. If
            // they prevent the default, the barrel does nothing more; otherwise handling continues
            // below.
            bool handlesOwnLiquidTransfer = hotbarSlot.Itemstack?.Collectible
                .Attributes?.IsTrue("handleLiquidContainerInteract") == true;
            if (handlesOwnLiquidTransfer)
            {
                EnumHandHandling handHandling = EnumHandHandling.NotHandled;
                hotbarSlot.Itemstack.Collectible.OnHeldInteractStart(
                    hotbarSlot,
                    byPlayer.Entity,
                    blockSel,
                    null,
                    true,
                    ref handHandling);
                if (handHandling is EnumHandHandling.PreventDefault or
                    EnumHandHandling.PreventDefaultAction)
                {
                    return true;
                }
            }
        }

        // Empty hands and items that are not liquid containers fall back to the base bucket
        // behaviour.
        if (hotbarSlot.Empty || hotbarSlot.Itemstack?.Collectible is not ILiquidInterface)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        CollectibleObject heldObject = hotbarSlot.Itemstack.Collectible;
        // With the take-single modifier, pouring from the held item is skipped. With the
        // put-single modifier, filling the held item is skipped. A held item that is both source
        // and sink is poured first and only filled if the pour moved nothing.
        bool singleWhole = StorageInteractionUtil.IsLiquidTakeSingleModifier(byPlayer);
        bool singleTransfer = StorageInteractionUtil.IsLiquidPutSingleModifier(byPlayer);
        if (!singleWhole && heldObject is ILiquidSource source)
        {
            if (!source.AllowHeldLiquidTransfer)
            {
                return false;
            }

            ItemStack heldContent = source.GetContent(hotbarSlot.Itemstack);
            if (heldContent != null)
            {
                // Pours one transfer step with the modifier and otherwise up to the whole held
                // capacity; for example, a 10 L container with a 1 L step offers 1 L or 10 L, and
                // the barrel accepts what fits.
                float litres = singleTransfer ? source.TransferSizeLitres : source.CapacityLitres;
                int moved = TryPutLiquid(blockSel.Position, heldContent, litres);
                if (moved > 0)
                {
                    // The split helper handles stacked held containers and runs the take on the
                    // affected stack, removing exactly the amount the barrel accepted.
                    this.SplitStackAndPerformAction(
                        byPlayer.Entity,
                        hotbarSlot,
                        stack =>
                        {
                            source.TryTakeContent(stack, moved);
                            return moved;
                        });
                    base.DoLiquidMovedEffects(
                        byPlayer,
                        heldContent,
                        moved,
                        BlockLiquidContainerBase.EnumLiquidDirection.Pour);
                    return true;
                }
            }
        }

        if (!singleTransfer && heldObject is ILiquidSink sink)
        {
            if (!sink.AllowHeldLiquidTransfer)
            {
                return false;
            }

            ItemStack ownContentStack = base.GetContent(blockSel.Position);
            if (ownContentStack == null)
            {
                return false;
            }

            // Cloned before the barrel is drained, so the fill effects still see the liquid that
            // was moved.
            ItemStack movedContent = ownContentStack.Clone();
            float litres = StorageInteractionUtil.GetLiquidTakeLitres(
                sink,
                hotbarSlot.Itemstack,
                ownContentStack,
                singleWhole);
            // A non-positive amount means the held item cannot take any of this liquid, so the
            // interaction ends unhandled.
            if (litres <= 0)
            {
                return false;
            }

            // Fills the held item first and then drains the barrel by the amount actually
            // accepted, so a partial fill removes only that much.
            int moved = this.SplitStackAndPerformAction(
                byPlayer.Entity,
                hotbarSlot,
                stack => sink.TryPutLiquid(stack, ownContentStack, litres));
            if (moved > 0)
            {
                this.TryTakeContent(blockSel.Position, moved);
                base.DoLiquidMovedEffects(
                    byPlayer,
                    movedContent,
                    moved,
                    BlockLiquidContainerBase.EnumLiquidDirection.Fill);
                return true;
            }
        }

        return false;
    }

    public override bool CanPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel,
        ref string failureCode)
    {
        if (!base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
        {
            return false;
        }

        BlockFacing facing = ResolvePlacementFacing(byPlayer, blockSel);
        // Each footprint cell except the controller cell must be replaceable by this block, or
        // placement fails with "notenoughspace".
        foreach (Vec3i offset in GetFootprintOffsets(facing))
        {
            if (offset.X == 0 && offset.Y == 0 && offset.Z == 0)
            {
                continue;
            }

            BlockPos pos = blockSel.Position.AddCopy(offset);
            if (!world.BlockAccessor.GetBlock(pos).IsReplacableBy(this))
            {
                failureCode = "notenoughspace";
                return false;
            }
        }

        return true;
    }

    public override bool DoPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        BlockSelection blockSel,
        ItemStack byItemStack)
    {
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack))
        {
            return false;
        }

        // Without a bucket block entity, placement still succeeds but no facing is stored and no
        // footprint is built.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityBucket)
        {
            return true;
        }

        // Recomputes the same facing CanPlaceBlock checked, so the footprint built here matches
        // the cells that were validated.
        BlockFacing facing = ResolvePlacementFacing(byPlayer, blockSel);
        // For example, a player standing east of the hit point gives facing east and a mesh angle
        // of PI/2.
        float meshAngle = GetMeshAngleForFacing(facing);

        if (world.BlockAccessor.GetBlockEntity(
            blockSel.Position) is BlockEntityBucket barrel)
        {
            barrel.MeshAngle = meshAngle;
        }

        // Marks the entity dirty so the new MeshAngle is saved and sent, and later facing lookups
        // read it.
        world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);

        if (world.Side == EnumAppSide.Server)
        {
            // Footprint blocks are placed only on the server.
            RefreshFootprint(world, blockSel.Position, facing);
        }

        return true;
    }

    public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
    {
        if (world.Side == EnumAppSide.Server)
        {
            // Only child cells whose control position is this controller are cleared, so the parts
            // of adjacent multiblocks stay.
            RemoveFootprint(world, pos);
        }

        base.OnBlockRemoved(world, pos);
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetBoxesForFacing(blockAccessor, pos, selection: true);
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetBoxesForFacing(blockAccessor, pos, selection: false);
    }

    /// <summary>
    /// The offset leads from the queried child cell to the controller. The boxes are computed at
    /// the controller and shifted by that offset, so they are expressed relative to the child cell.
    /// </summary>
    public Cuboidf[] MBGetSelectionBoxes(
        IBlockAccessor blockAccessor,
        BlockPos pos,
        Vec3i offset)
    {
        BlockPos sourcePos = pos.AddCopy(offset);
        Cuboidf[] boxes = GetBoxesForFacing(blockAccessor, sourcePos, selection: true);
        return BlockBoxUtil.OffsetBoxes(boxes, offset);
    }

    public Cuboidf[] MBGetCollisionBoxes(
        IBlockAccessor blockAccessor,
        BlockPos pos,
        Vec3i offset)
    {
        BlockPos sourcePos = pos.AddCopy(offset);
        Cuboidf[] boxes = GetBoxesForFacing(blockAccessor, sourcePos, selection: false);
        return BlockBoxUtil.OffsetBoxes(boxes, offset);
    }

    /// <summary>
    /// Rebuilds the footprint for an existing controller on the server, taking the facing from the
    /// stored mesh angle.
    /// </summary>
    internal void EnsureFootprint(ICoreAPI api, BlockPos controllerPos)
    {
        if (api == null || api.Side != EnumAppSide.Server)
        {
            return;
        }

        RefreshFootprint(
            api.World,
            controllerPos,
            ResolveFacing(api.World.BlockAccessor, controllerPos));
    }

    /// <summary>
    /// Returns the block mesh plus a liquid layer for the given content. Whenever the content has
    /// no liquid properties or its shape cannot be loaded, it logs an error and returns the plain
    /// block mesh.
    /// </summary>
    internal MeshData GenMellariaMesh(
        ICoreClientAPI capi,
        ItemStack contentStack,
        BlockPos pos,
        MellariaBlockVariantMeshCache variantMesh)
    {
        // Cloned so that merging the content mesh below does not alter the mesh the cache handed
        // out; with no cached mesh, an empty one is used.
        MeshData mesh = variantMesh.GetOrCreateBlockMesh(capi, this, pos)?.Clone()
            ?? new MeshData(true);

        if (contentStack == null)
        {
            return mesh;
        }

        WaterTightContainableProps containableProperties =
            BlockLiquidContainerBase.GetContainableProps(contentStack);
        if (containableProperties == null)
        {
            capi.World.Logger.Error(
                "Contents ('{0}') has no liquid properties, contents of liquid container {1} will be invisible.",
                contentStack.GetName(),
                Code);
            return mesh;
        }

        ContainerTextureSource texturesource = new(
            capi,
            contentStack,
            containableProperties.Texture);
        // Opaque contents and liquids use different shapes, each cached in its own field after the
        // first successful load.
        Shape shape = containableProperties.IsOpaque
            ? opaqueContentShape
            : liquidContentShape;
        AssetLocation shapeLocation = containableProperties.IsOpaque
            ? contentShapeLoc
            : liquidContentShapeLoc;

        if (shape == null)
        {
            shape = Vintagestory.API.Common.Shape.TryGet(
                capi,
                shapeLocation
                    .WithPathAppendixOnce(".json")
                    .WithPathPrefixOnce("shapes/"));

            if (containableProperties.IsOpaque)
            {
                opaqueContentShape = shape;
            }
            else
            {
                liquidContentShape = shape;
            }
        }

        if (shape == null)
        {
            capi.World.Logger.Error(
                "Content shape {0} not found. Contents of liquid container {1} will be invisible.",
                shapeLocation,
                Code);
            return mesh;
        }

        capi.Tesselator.TesselateShape(
            GetType().Name,
            shape,
            out MeshData contentMesh,
            texturesource,
            new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ),
            containableProperties.GlowLevel);

        // Raises the content by litres times the rise per litre, capped at liquidMaxYTranslate.
        // For example, a stack of 500 at 100 items per litre is 5 L, so it rises 5 ×
        // liquidYTranslatePerLitre unless that exceeds the cap.
        contentMesh.Translate(
            0.0f,
            GameMath.Min(
                liquidMaxYTranslate,
                contentStack.StackSize /
                containableProperties.ItemsPerLitre *
                liquidYTranslatePerLitre),
            0.0f);

        // Tints by scaling each colour byte by the matching colormap byte, taken in BGRA order by
        // index % 4; for example, 200 scaled by 128 gives 200 × 128 / 255 = 100.
        if (containableProperties.ClimateColorMap != null)
        {
            int color = capi.World.ApplyColorMapOnRgba(
                containableProperties.ClimateColorMap,
                null,
                -1,
                pos.X,
                pos.Y,
                pos.Z,
                false);
            byte[] colorBytes = ColorUtil.ToBGRABytes(color);
            for (int index = 0; index < contentMesh.Rgba.Length; index++)
            {
                contentMesh.Rgba[index] = (byte)(
                    contentMesh.Rgba[index] * colorBytes[index % 4] / 255);
            }
        }

        // Only the content mesh's vertex flags change, and this happens before merging, so the
        // block mesh's vertices keep theirs.
        for (int index = 0; index < contentMesh.FlagsCount; index++)
        {
            contentMesh.Flags[index] &= ~(1 << 12);
        }

        mesh.AddMeshData(contentMesh);
        // Custom data is sized to the merged vertex count: one int per vertex, all set to
        // 0x10000000, and two floats per vertex left at zero.
        mesh.CustomInts = new CustomMeshDataPartInt(mesh.FlagsCount) { Count = mesh.FlagsCount };
        mesh.CustomInts.Values.Fill(0x10000000);
        mesh.CustomFloats = new CustomMeshDataPartFloat(mesh.FlagsCount * 2) { Count = mesh.FlagsCount * 2 };

        return mesh;
    }

    /// <summary>
    /// Clearing first means a changed facing leaves no children at the old cells before the new
    /// ones are placed.
    /// </summary>
    private void RefreshFootprint(
        IWorldAccessor world,
        BlockPos controllerPos,
        BlockFacing facing)
    {
        RemoveFootprint(world, controllerPos);
        EnsureFootprint(world, controllerPos, facing);
    }

    private void EnsureFootprint(
        IWorldAccessor world,
        BlockPos controllerPos,
        BlockFacing facing)
    {
        foreach (Vec3i offset in GetFootprintOffsets(facing))
        {
            if (offset.X == 0 && offset.Y == 0 && offset.Z == 0)
            {
                continue;
            }

            BlockPos pos = controllerPos.AddCopy(offset);
            Block occupied = world.BlockAccessor.GetBlock(pos);
            // Cells that already hold any multiblock part, or that cannot be replaced, are skipped
            // without error, so this can run again on an existing footprint.
            if (occupied is BlockMultiblock || !occupied.IsReplacableBy(this))
            {
                continue;
            }

            // The child block code comes from the cell's offset. An unknown code or block id 0
            // leaves the cell unchanged.
            Block childBlock = world.GetBlock(GetMonolithicOffsetCode(offset));
            if (childBlock != null && childBlock.Id > 0)
            {
                world.BlockAccessor.SetBlock(childBlock.Id, pos);
            }
        }
    }

    private void RemoveFootprint(IWorldAccessor world, BlockPos controllerPos)
    {
        foreach (Vec3i offset in AllPossibleOffsets)
        {
            BlockPos pos = controllerPos.AddCopy(offset);
            if (world.BlockAccessor.GetBlock(pos) is BlockMultiblock multiblock &&
                multiblock.GetControlBlockPos(pos).Equals(controllerPos))
            {
                world.BlockAccessor.SetBlock(0, pos);
            }
        }
    }

    /// <summary>
    /// Reads the facing from the block entity's mesh angle (south when there is none), rotates the
    /// current boxes by that facing's quarter turns and applies the per-facing offset. With no
    /// rotation the boxes are cloned, so callers never receive the static arrays.
    /// </summary>
    private static Cuboidf[] GetBoxesForFacing(
        IBlockAccessor blockAccessor,
        BlockPos pos,
        bool selection)
    {
        BlockFacing facing = ResolveFacing(blockAccessor, pos);
        Cuboidf[] authored = GetCurrentBoxes(selection);
        int quarterTurns = FacingToQuarterTurns(facing);
        Cuboidf[] rotated = quarterTurns == 0
            ? BlockBoxUtil.CloneBoxes(authored)
            : MultiblockPreset.GetBoxesForQuarterTurns(authored, quarterTurns);
        Vec3f blockOffset = GetCurrentBlockOffsetForFace(facing.Code);

        // Offsets below the IsZero tolerance are skipped to avoid another copy.
        return IsZero(blockOffset)
            ? rotated
            : BlockBoxUtil.OffsetBoxes(rotated, blockOffset.X, blockOffset.Y, blockOffset.Z);
    }

    /// <summary>
    /// Returns copies, preferring the debug override over the authored selection boxes.
    /// </summary>
    internal static Cuboidf[] GetBoxesForDebug()
    {
        return BlockBoxUtil.CloneBoxes(debugSelectionCollisionBoxes ?? AuthoredSelectionBoxes);
    }

    internal static Cuboidf[] GetDefaultBoxesForDebug()
    {
        return BlockBoxUtil.CloneBoxes(AuthoredSelectionBoxes);
    }

    /// <summary>
    /// A null or empty array clears the override. Otherwise a copy is stored, so later edits to the
    /// caller's array have no effect.
    /// </summary>
    internal static void SetBoxesFromDebug(Cuboidf[] boxes)
    {
        debugSelectionCollisionBoxes = boxes is null || boxes.Length == 0
            ? null
            : BlockBoxUtil.CloneBoxes(boxes);
    }

    internal static void ResetBoxesDebug()
    {
        debugSelectionCollisionBoxes = null;
    }

    internal static Vec3f GetBlockOffsetForDebug(string facing)
    {
        return GetCurrentBlockOffsetForFace(facing).Clone();
    }

    /// <summary>
    /// Returns a new vector, so callers cannot change the default table.
    /// </summary>
    internal static Vec3f GetDefaultBlockOffsetForDebug(string facing)
    {
        Vec3f source = BlockOffsetsByFaceDefault[FaceToIndex(facing)];
        return new Vec3f(
            source.X,
            source.Y,
            source.Z);
    }

    /// <summary>
    /// Writes a copy into the live table. Unrecognised facing strings land on index 0, the north
    /// slot.
    /// </summary>
    internal static void SetBlockOffsetFromDebug(string facing, Vec3f offset)
    {
        blockOffsetsByFaceDebug[FaceToIndex(facing)] =
            new Vec3f(
                offset.X,
                offset.Y,
                offset.Z);
    }

    internal static void ResetBlockOffsetDebug(string facing)
    {
        // Because the defaults are all zero, a reset makes that facing's boxes unshifted.
        SetBlockOffsetFromDebug(facing, GetDefaultBlockOffsetForDebug(facing));
    }

    internal static string GetFacingCodeForDebug(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return ResolveFacing(blockAccessor, pos).Code;
    }

    private static Vec3f[] CreateZeroFaceOffsets()
    {
        return new[]
        {
            new Vec3f(0.0f, 0.0f, 0.0f),
            new Vec3f(0.0f, 0.0f, 0.0f),
            new Vec3f(0.0f, 0.0f, 0.0f),
            new Vec3f(0.0f, 0.0f, 0.0f)
        };
    }

    private static Vec3f[] CloneOffsets(Vec3f[] source)
    {
        Vec3f[] result = new Vec3f[source.Length];
        for (int index = 0; index < source.Length; index++)
        {
            Vec3f item = source[index];
            result[index] = new Vec3f(item.X, item.Y, item.Z);
        }
        return result;
    }

    private static Cuboidf[] GetCurrentBoxes(bool selection)
    {
        return debugSelectionCollisionBoxes
            ?? (selection ? AuthoredSelectionBoxes : AuthoredCollisionBoxes);
    }

    private static Vec3f GetCurrentBlockOffsetForFace(string facing)
    {
        return blockOffsetsByFaceDebug[FaceToIndex(facing)];
    }

    /// <summary>
    /// North and any unknown string both map to 0.
    /// </summary>
    private static int FaceToIndex(string facing)
    {
        return facing switch
        {
            "east" => 1,
            "south" => 2,
            "west" => 3,
            _ => 0
        };
    }

    private static bool IsZero(Vec3f value)
    {
        return System.Math.Abs(value.X) < 0.0001f &&
            System.Math.Abs(value.Y) < 0.0001f &&
            System.Math.Abs(value.Z) < 0.0001f;
    }

    /// <summary>
    /// Without a player or selection the block faces south. Otherwise the block faces the player:
    /// dx and dz run from the hit point to the player, and atan2(dx, dz) is rounded to a quarter
    /// turn. A player due east gives atan2(+, 0) = PI/2, which is east.
    /// </summary>
    private static BlockFacing ResolvePlacementFacing(IPlayer byPlayer, BlockSelection blockSel)
    {
        if (byPlayer?.Entity == null || blockSel == null)
        {
            return BlockFacing.SOUTH;
        }

        // Undoes the one-face placement offset, so the hit point is measured from the block that
        // was clicked.
        BlockPos selectedPos = blockSel.DidOffset
            ? blockSel.Position.AddCopy(blockSel.Face.Opposite)
            : blockSel.Position;
        double dx = byPlayer.Entity.Pos.X -
            (selectedPos.X + blockSel.HitPosition.X);
        double dz = byPlayer.Entity.Pos.Z -
            (selectedPos.Z + blockSel.HitPosition.Z);
        float meshAngle = (float)System.Math.Round((float)System.Math.Atan2(dx, dz) / GameMath.PIHALF) * GameMath.PIHALF;
        return GetFacingFromMeshAngle(meshAngle);
    }

    private static BlockFacing ResolveFacing(IBlockAccessor blockAccessor, BlockPos pos)
    {
        float meshAngle =
            blockAccessor.GetBlockEntity(pos) is BlockEntityBucket barrel
                ? barrel.MeshAngle
                : 0.0f;
        return GetFacingFromMeshAngle(meshAngle);
    }

    private static BlockFacing GetFacingFromMeshAngle(float meshAngle)
    {
        // Converts radians to whole quarter turns modulo 4. For example, -PI/2 becomes -1, which
        // wraps to 3 and gives west.
        int quarterTurn = GameMath.Mod((int)System.Math.Round(meshAngle * GameMath.RAD2DEG / 90.0), 4);
        return quarterTurn switch
        {
            0 => BlockFacing.SOUTH,
            1 => BlockFacing.EAST,
            2 => BlockFacing.NORTH,
            _ => BlockFacing.WEST
        };
    }

    /// <summary>
    /// These counts run opposite to the mesh-angle order (east 3, west 1) and are passed to the
    /// preset's box rotation; south and unknown codes need no rotation.
    /// </summary>
    private static int FacingToQuarterTurns(BlockFacing facing)
    {
        return facing.Code switch
        {
            "east" => 3,
            "north" => 2,
            "west" => 1,
            _ => 0
        };
    }

    private static float GetMeshAngleForFacing(BlockFacing facing)
    {
        return facing.Code switch
        {
            "south" => 0.0f,
            "east" => GameMath.PIHALF,
            "north" => GameMath.PI,
            _ => GameMath.PIHALF * 3.0f
        };
    }

    private static AssetLocation GetMonolithicOffsetCode(Vec3i offset)
    {
        return MultiblockPreset.GetMonolithicOffsetCode(offset);
    }

    private static Vec3i[] GetFootprintOffsets(BlockFacing facing)
    {
        string presetFacing = GetFootprintPresetFacing(facing.Code);
        return MultiblockPreset.GetFootprintOffsets(presetFacing);
    }

    /// <summary>
    /// The footprint preset is keyed one step round from the block facing, so south uses the
    /// preset's "west" layout; unknown codes also fall back to "west".
    /// </summary>
    private static string GetFootprintPresetFacing(string facing)
    {
        return facing switch
        {
            "south" => "west",
            "east" => "south",
            "north" => "east",
            "west" => "north",
            _ => "west"
        };
    }
}
