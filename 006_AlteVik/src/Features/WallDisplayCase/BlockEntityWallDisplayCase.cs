/*
 * Runs a wall-mounted display case that holds up to four items in a 2x2 grid on the face of the
 * block, along with the block class that sends right-clicks to it. With an empty hand, a click
 * takes an item out. With a held item marked "displaycaseable", a click puts it into the slot
 * matching the clicked selection box and stores a per-slot rotation snapped to quarter turns
 * toward the player. The per-slot rotations and the centre-placement flag are saved in tree
 * attributes and drive genTransformationMatrices, while OnTransformed remaps slots and rotations
 * when the structure is rotated. Item meshes come from a custom displayedShape, a contained mesh
 * source or the default mesh, then get the display transforms turned for the case's facing
 * variant.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.WallDisplayCase;

public sealed class BlockEntityWallDisplayCase : BlockEntityDisplay, IRotatable
{
    private readonly InventoryDisplayed inventory;
    /// <summary>
    /// Per-slot rotation in radians, indexed like the inventory slots.
    /// </summary>
    private readonly float[] rotations = new float[4];
    /// <summary>
    /// Set from the most recent successful insert: true when the item went into an empty case near
    /// its centre. All slots are then drawn at the centre, and TryTake takes from any filled slot.
    /// </summary>
    private bool haveCenterPlacement;

    public override string InventoryClassName => "walldisplaycase";
    public override InventoryBase Inventory => inventory;
    public override string AttributeTransformCode => "onWallDisplayTransform";

    public BlockEntityWallDisplayCase()
    {
        inventory = new InventoryDisplayed(this, 4, "walldisplaycase-0", null, null);
    }

    /// <summary>
    /// An empty hand returns TryTake's result; every other path returns true, so the click is used
    /// up even when nothing is placed.
    /// </summary>
    public bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
    {
        ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;

        if (slot.Empty)
        {
            return TryTake(byPlayer, blockSel);
        }

        CollectibleObject collectible = slot.Itemstack?.Collectible;
        bool canDisplay = collectible?.Attributes != null && collectible.Attributes["displaycaseable"].AsBool(false);

        // The sound is read before TryPut, because TryPut moves the item out and may leave the
        // hotbar slot empty.
        AssetLocation placeSound = slot.Itemstack?.Block?.Sounds?.Place ?? GlobalConstants.DefaultBuildSound;
        if (canDisplay && TryPut(slot, blockSel, byPlayer))
        {
            Api.World.PlaySoundAt(placeSound, byPlayer.Entity, byPlayer);
            return true;
        }

        (Api as ICoreClientAPI)?.TriggerIngameError(this, "doesnotfit", Lang.Get("This item does not fit into the display case."));
        return true;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        base.GetBlockInfo(forPlayer, sb);
        sb.AppendLine();

        if (forPlayer?.CurrentBlockSelection == null) return;

        int index = forPlayer.CurrentBlockSelection.SelectionBoxIndex;
        if (index >= Inventory.Count) return;

        if (!Inventory[index].Empty)
        {
            sb.AppendLine(Inventory[index].Itemstack?.GetName() ?? Lang.Get("Empty"));
        }
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);

        haveCenterPlacement = tree.GetBool("haveCenterPlacement", false);

        // Keys rotation0 to rotation3 must match the ones written in ToTreeAttributes.
        for (int i = 0; i < rotations.Length; i++)
            rotations[i] = tree.GetFloat($"rotation{i}", 0f);

        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);

        tree.SetBool("haveCenterPlacement", haveCenterPlacement);

        for (int i = 0; i < rotations.Length; i++)
            tree.SetFloat($"rotation{i}", rotations[i]);
    }

    public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
    {
        // Slots 0 and 1 are the top row (left, right) and slots 2 and 3 the bottom row, so the
        // order 0,1,3,2 walks the grid in a ring: top-left, top-right, bottom-right, bottom-left.
        int[] transformedSlotIndices = [0, 1, 3, 2];
        float[] newRotations = new float[4];

        ITreeAttribute invTree = tree.GetTreeAttribute("inventory");
        inventory.FromTreeAttributes(invTree);

        ItemSlot[] rotatedSlots = new ItemSlot[4];
        int step = degreeRotation / 90 % 4;
        // The old rotations and slot references are copied first, because the loop below
        // overwrites both arrays in place.
        for (int i = 0; i < 4; i++)
        {
            newRotations[i] = tree.GetFloat($"rotation{i}", 0f);
            rotatedSlots[i] = inventory[i];
        }

        for (int i = 0; i < 4; i++)
        {
            // GameMath.Mod keeps the index in 0..3 for negative values. For example, with step 1
            // and i 0, srcIndex is 3, so ring position 0 (slot 0) takes the item and rotation from
            // ring position 3 (slot 2).
            int srcIndex = GameMath.Mod(i - step, 4);

            // Subtracting the structure rotation in radians keeps each item's orientation
            // consistent after the case turns.
            rotations[transformedSlotIndices[i]] = newRotations[transformedSlotIndices[srcIndex]] - degreeRotation * GameMath.DEG2RAD;
            inventory[transformedSlotIndices[i]] = rotatedSlots[transformedSlotIndices[srcIndex]];

            // The new rotations are written back into the tree as well, so loading from it gives
            // the remapped values.
            tree.SetFloat($"rotation{transformedSlotIndices[i]}", rotations[transformedSlotIndices[i]]);
        }

        inventory.ToTreeAttributes(invTree);
        tree["inventory"] = invTree;
    }

    protected override float[][] genTransformationMatrices()
    {
        float[][] tfMatrices = new float[4][];

        float facingYRotationDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);

        for (int i = 0; i < 4; i++)
        {
            // Slot centres sit at a quarter inset on each axis: even slots on the left, slots 0
            // and 1 on top.
            float x = i % 2 == 0 ? 0.3125f : 0.6875f;
            float y = i < 2 ? 0.6875f : 0.3125f;
            float z = 0.06875f;

            // The hash gives 0..29, so the jitter runs from -15 to 14 degrees. It is fixed per
            // block position and slot because i*50 shifts the Y input.
            int randomRot = GameMath.MurmurHash3Mod(Pos.X, Pos.Y + i * 50, Pos.Z, 30) - 15;

            JsonObject attrObj = Inventory[i]?.Itemstack?.Collectible?.Attributes;
            // The attribute defaults to true, so only an explicit false turns the jitter off.
            if (attrObj != null && !attrObj["randomizeInDisplayCase"].AsBool(true))
                randomRot = 0;

            float degZ = rotations[i] * GameMath.RAD2DEG + 45 + randomRot;

            // Centre placement puts all four slots at the middle of the face.
            if (haveCenterPlacement)
            {
                x = 0.5f;
                y = 0.5f;
            }

            // Steps: move to the block centre, turn to the case facing, offset to the slot, tip 90
            // degrees about X to lay the item against the wall, spin by degZ, scale to 0.75, then
            // shift the model origin back.
            tfMatrices[i] = new Matrixf()
                .Translate(0.5f, 0, 0.5f)
                .RotateYDeg(facingYRotationDeg)
                .Translate(x - 0.5f, y, z - 0.5f)
                .RotateXDeg(90)
                .RotateZDeg(degZ)
                .Scale(0.75f, 0.75f, 0.75f)
                .Translate(-0.5f, 0, -0.5f).Values;
        }

        return tfMatrices;
    }

    protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        // A cached mesh is returned as is, so the transforms below run only once per cache key.
        MeshData mesh = getMesh(slot);
        if (mesh != null) return mesh;

        ItemStack stack = slot.Itemstack;
        if (stack?.Collectible == null) return base.getOrCreateMesh(slot, index);

        // The shape path resolves in the domain of the item's own code.
        CompositeShape customShape = stack.Collectible.Attributes?["displayedShape"].AsObject<CompositeShape>(null, stack.Collectible.Code.Domain);

        if (customShape != null)
        {
            // The key depends only on the shape, so every case showing the same displayedShape
            // shares one tessellated mesh.
            string cacheKey = "displayedShape-" + (customShape)?.ToString();
            mesh = ObjectCacheUtil.GetOrCreate(capi, cacheKey, () =>
                capi.TesselatorManager.CreateMesh(
                    "displayed item shape",
                    customShape,
                    new TextureSourceBuilder((shape, _) => new ContainedTextureSource(
                        capi,
                        capi.BlockTextureAtlas,
                        shape.Textures,
                        $"For displayed item {stack.Collectible.Code}"
                    ))));
        }
        else
        {
            IContainedMeshSource meshsource = stack.Collectible.GetCollectibleInterface<IContainedMeshSource>();
            if (meshsource != null)
                mesh = meshsource.GenMesh(slot, capi.BlockTextureAtlas, Pos);
        }

        // Cloning keeps the facing transforms from changing the shared or cached source mesh.
        mesh = (mesh ?? getDefaultMesh(stack)).Clone();
        ApplyWallDisplayTransforms(stack, mesh);

        string key = getMeshCacheKey(slot);
        MeshCache[key] = mesh;

        return mesh;
    }

    protected override string getMeshCacheKey(ItemSlot slot)
    {
        // The facing suffix keeps separate meshes for one item in cases that face different ways,
        // since ApplyWallDisplayTransforms turns meshes by facing. A missing code counts as
        // "north".
        return $"{base.getMeshCacheKey(slot)}|{Block?.Code?.EndVariant() ?? "north"}";
    }

    private bool TryPut(ItemSlot slot, BlockSelection blockSel, IPlayer player)
    {
        int index = blockSel.SelectionBoxIndex;

        // Centring needs an empty case and a hit within 0.1 of the face centre on both X and Y.
        bool centered = Inventory.Empty && Math.Abs(blockSel.HitPosition.X - 0.5) < 0.1 && Math.Abs(blockSel.HitPosition.Y - 0.5) < 0.1;

        // The height is 0 when the item has no attributes, and 0.25 when the minHeight value is
        // absent.
        float height = slot.Itemstack?.ItemAttributes?["displaycase"]["minHeight"]?.AsFloat(0.25f) ?? 0f;

        // If the block is not a BlockDisplayCase, the comparison with null is false and no item is
        // rejected here.
        if (height > (Block as BlockDisplayCase)?.height)
        {
            (Api as ICoreClientAPI)?.TriggerIngameError(this, "tootall", Lang.Get("This item is too tall to fit in this display case."));
            return false;
        }

        if (!Inventory[index].Empty) return false;
        if (slot.TryPutInto(Api.World, Inventory[index], 1) <= 0) return false;

        // Set after the slot checks, so only a successful insert changes the centring mode.
        haveCenterPlacement = centered;

        // For an offset selection, the case block is the neighbour on the opposite face.
        BlockPos place = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;

        double xdiff = player.Entity.Pos.X - ((float)place.X + blockSel.HitPosition.X);
        double zdiff = player.Entity.Pos.Z - ((float)place.Z + blockSel.HitPosition.Z);

        float angle = (float)Math.Atan2(xdiff, zdiff);
        double snapRad = (float)(System.Math.PI / 2);
        // The player's bearing is rounded to the nearest quarter turn. For example, angle 1.0
        // divided by 1.5708 is 0.64, which rounds to 1 and gives π/2.
        rotations[index] = (int)Math.Round(angle / snapRad) * (float)snapRad;

        MarkDirty();
        return true;
    }

    private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
    {
        int index = blockSel.SelectionBoxIndex;

        // In centre mode the last filled slot wins, whichever selection box was clicked.
        if (haveCenterPlacement)
        {
            for (int i = 0; i < Inventory.Count; i++)
                if (!Inventory[i].Empty) index = i;
        }

        if (Inventory[index].Empty) return false;

        ItemStack stack = Inventory[index].TakeOut(1);

        if (byPlayer.InventoryManager.TryGiveItemstack(stack))
            Api.World.PlaySoundAt(stack.Block?.Sounds?.Place ?? GlobalConstants.DefaultBuildSound, byPlayer.Entity, byPlayer);

        // Whatever is left in the stack after the give attempt is dropped at the block centre.
        if (stack.StackSize > 0)
            Api.World.SpawnItemEntity(stack, Pos.ToVec3d().Add(0.5, 0.5, 0.5));

        // The emptied slot's mesh is refreshed before the dirty mark is sent to clients.
        updateMesh(index);
        MarkDirty(true);

        return true;
    }

    private void ApplyWallDisplayTransforms(ItemStack stack, MeshData mesh)
    {
        // The wall-specific transform comes first, with the general display transform as fallback.
        ModelTransform transform =
            stack.Collectible.Attributes?["onWallDisplayTransform"].AsObject<ModelTransform>()
            ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();

        if (transform != null)
        {
            // Working on a clone leaves the transform parsed from attributes unchanged for later
            // meshes.
            ModelTransform clone = transform.Clone();
            clone.EnsureDefaultValues();
            RotateTransformForCaseFacing(clone);
            mesh.ModelTransform(clone);
        }

        // Flat items (no shape, or a voxelized texture) are turned 90 degrees about X, scaled to a
        // third and moved down.
        if (stack.Class == EnumItemClass.Item && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private void RotateTransformForCaseFacing(ModelTransform transform)
    {
        float deltaDeg = this.GetTransformFacingDeltaDeg();
        // No turn is needed at a zero delta, which covers "east" and any unknown variant.
        if (Math.Abs(deltaDeg) < 0.001f) return;

        float deltaRad = deltaDeg * GameMath.DEG2RAD;
        float tx = transform.Translation.X;
        float tz = transform.Translation.Z;
        float cos = GameMath.Cos(deltaRad);
        float sin = GameMath.Sin(deltaRad);

        // This is a plain rotation of the translation in the XZ plane. For example, with a delta
        // of 90, the translation (1, 0) becomes (0, 1).
        transform.Translation.X = tx * cos - tz * sin;
        transform.Translation.Z = tx * sin + tz * cos;
        transform.Rotation.Y += deltaDeg;
    }

    private float GetTransformFacingDeltaDeg()
    {
        // The facing comes from the last variant of the block code.
        return Block?.Code?.EndVariant() switch
        {
            "north" => 90f,
            "south" => -90f,
            "west" => 180f,
            _ => 0f
        };
    }
}

/// <summary>
/// Passes interactions to the wall case entity when one is present at the position, and otherwise
/// uses the base display-case handling.
/// </summary>
public sealed class BlockWallDisplayCase : BlockDisplayCase
{
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // Enabled after base loading so that interacting with the placed case takes priority.
        PlacedPriorityInteract = true;
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityWallDisplayCase be)
        {
            return be.OnInteract(byPlayer, blockSel);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
}
