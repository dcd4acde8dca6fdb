/*
 * Defines a station block that is placed facing the player, with its model turned to the nearest
 * quarter turn, and whose interaction, hit boxes and client particles depend on its
 * BlockEntityStationSanctumRM. OnLoaded reads the shape and texture attributes that
 * GetOrCreateMesh later needs. DoPlaceBlock stores the snapped angle in the block entity, and the
 * selection and collision boxes are rotated by that same angle around the block centre. The
 * selection boxes keep fixed positions in their list, so each core slot always has the same index,
 * and a core slot that cannot be used gets an empty box.
 */
using Vintagestory.API.Common;
using System;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.API.Common.Entities;
using System.Text;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Config;
using Vintagestory.API.Util;
using System.Text.Json.Serialization;
using dravolor.src.common.blockentity.station;

namespace dravolor.src.common.block.station;

public class BlockStationSanctumRM : BlockStationGenericRM
{
    /// <summary>
    /// Filled by LoadTypes from the block's "textures" attribute. GetOrCreateMesh reads its
    /// "manastoneoff" entry.
    /// </summary>
    Dictionary<string, CompositeTexture> textures;
    /// <summary>
    /// Filled by LoadTypes from the "shape" attribute. GetOrCreateMesh clones it, so this stored
    /// copy stays unchanged.
    /// </summary>
    CompositeShape cshape;

    /// <summary>
    /// Offsets that move the selection boxes so they line up with the model. X and Z move the core
    /// slots, and Y raises the upper boxes.
    /// </summary>
    public float GetModelOffsetX = 0.06f;
    public float GetModelOffsetZ = 0.02f;
    public float GetModelOffsetY = 0.45999998f;

    /// <summary>
    /// Uses `new` to hide the base class's NAME, so this class reports its own class name.
    /// </summary>
    public static new string NAME { get; } = nameof(BlockStationSanctumRM);

    public BlockStationSanctumRM() : base()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Must run before GetOrCreateMesh is called, because that method reads cshape and
        // textures.
        LoadTypes();
        PartialSelection = true;
    }

    public void LoadTypes()
    {
        cshape = Attributes["shape"].AsObject<CompositeShape>();
        textures = Attributes["textures"].AsObject<Dictionary<string, CompositeTexture>>();
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string type = inSlot.Itemstack.Collectible.FirstCodePart();

        if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
        {
            if (inSlot.Itemstack.Block != null)
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + type + "-1"));
            }
        } else
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        }
        dsc.AppendLine(Lang.Get(""));
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        var dummy = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationSanctumRM;
        // When a sanctum block entity is present, its result replaces the base handling.
        if (dummy != null) return dummy.OnInteract(byPlayer, blockSel);

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
    {
        var blockEntity = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);

        if (blockEntity)
        {
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationSanctumRM beb)
            {
                // When placement was offset, the hit point belongs to the neighbouring block, so
                // the position steps back against the face.
                var largerBlockPos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                double dx = byPlayer.Entity.Pos.X - (largerBlockPos.X + blockSel.HitPosition.X);
                double dz = (float)byPlayer.Entity.Pos.Z - (largerBlockPos.Z + blockSel.HitPosition.Z);
                // Atan2(dx, dz) gives the horizontal angle from the hit point towards the player,
                // in the range −π to π.
                double angleHor = (float)Math.Atan2(dx, dz);

                float roundRad = GameMath.PI / 2;
                // Snaps the angle to the nearest multiple of π/2. For example, 2.0 rad / 1.5708 ≈
                // 1.27, which rounds to 1, giving π/2.
                float rotAngleRad = ((int)Math.Round(angleHor / roundRad)) * roundRad;
                beb.MeshAngleRad = rotAngleRad;
                // MeshAngleRad is set before OnBlockPlaced, so the block entity already knows its
                // facing when it handles the placed stack.
                beb.OnBlockPlaced(byItemStack);
            }
        }
        return blockEntity;
    }
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Drops exactly one picked stack and ignores dropQuantityMultiplier.
        return new ItemStack[] { OnPickBlock(world, pos) };
    }
    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var beb = blockAccessor.GetBlockEntity(pos) as BlockEntityStationSanctumRM;
        if (beb?.UsableSlots != null)
        {
            List<Cuboidf> result = new List<Cuboidf>();
            // Three zero-size boxes at the centre hold indices 0 to 2, so the boxes after them
            // keep fixed indices.
            result.Add(new Cuboidf(0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f));
            result.Add(new Cuboidf(0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f));
            result.Add(new Cuboidf(0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f));
            // Index 3 is a thin slab across the whole block. With Y offset 0.46 it runs from y
            // 0.425 to 0.505.
            result.Add(new Cuboidf(0f, 0.425f, 0f, 1f, 0.0625f + GetModelOffsetY - 0.0175f, 1f));
            // Index 4 runs from y 0.46 to 0.945 and reaches only to z 0.75.
            result.Add(new Cuboidf(0f, 0f + GetModelOffsetY, 0f, 1f, 0.5f + GetModelOffsetY + 0.04f - 0.055f, 0.75f));

            if (beb.IsSoulbound)
            {
                // Add core slots
                for (int i = 0; i < 14; i++)
                {
                    if (!beb.UsableSlots.Contains(i))
                    {
                        // An empty box keeps the index of later slots in place, so box 5 + i
                        // always matches core slot i.
                        result.Add(new Cuboidf());
                    }
                    else
                    {
                        // Seven slots per row, each 2/16 wide. For i = 9: column 2, so dx = 0.25 +
                        // 0.06875 + 0.06 = 0.37875. Row 1 gives dy = 0.46875 + 0.46 = 0.92875.
                        float dx = ((i % 7) * 2f) / 16f + 0.06875f + GetModelOffsetX;
                        float dy = (i / 7 * 7.5f) / 16f + GetModelOffsetY;
                        float dz = 0.40625f + GetModelOffsetZ;

                        // Each slot is 2/16 wide and 6/16 tall, measured from dy + 1/16. In depth
                        // it runs from 0.5425 to dz + 0.40625 = 0.8325.
                        Cuboidf coreSlot = new Cuboidf(dx, dy + 0.0625f, 0.5425f,
                                                       dx + (2 / 16f), dy + (7 / 16f), dz + (6 / 16f + 0.03125f) );
                        result.Add(coreSlot);
                    }
                }
            }

            for (int i = 0; i < result.Count; i++)
            {
                // Rotates every box around the block centre by the placement angle, converted to
                // degrees.
                result[i] = result[i].RotatedCopy(0, beb?.MeshAngleRad * GameMath.RAD2DEG ?? 0f, 0, new Vec3d(0.5, 0.5, 0.5));
            }

            return result.ToArray();
        }
        // Used when there is no block entity or it has no usable slots: one full-height box of
        // half depth, rotated the same way.
        return new Cuboidf[] { new Cuboidf(0, 0, 0, 1, 1, 0.5f).RotatedCopy(0, beb?.MeshAngleRad * GameMath.RAD2DEG ?? 0f, 0, new Vec3d(0.5, 0.5, 0.5)) };
    }
    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var beb = blockAccessor.GetBlockEntity(pos) as BlockEntityStationSanctumRM;
        // A full cube, so the rotation does not change its shape.
        return new Cuboidf[] { new Cuboidf(0, 0, 0, 1, 1, 1).RotatedCopy(0, (beb?.MeshAngleRad ?? 0) * GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5)) };
    }
    public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
    {
        if (Code.Path.Contains("-normal"))
        {
            var beb = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationSanctumRM;
            if (beb != null)
            {
                // 0xff is 255, so this colour is far above the usual 0 to 1 range. It applies only
                // to "-normal" variants that have a block entity. All other cases get opaque
                // black.
                return new Vec4f(0f, 0xff, 0xff, 1f);
            }
        }
        return new Vec4f(0, 0, 0, 1);
    }

    public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
    {
        ItemStack stack = base.OnPickBlock(world, pos);
        return stack;
    }

    public virtual MeshData GetOrCreateMesh(string type, string material, ITexPositionSource overrideTexturesource = null)
    {
        // The cache is kept per api under one shared key, and each entry is stored as type + "-" +
        // material.
        Dictionary<string, MeshData> meshDatas = ObjectCacheUtil.GetOrCreate(api, "BookshelfMeshes", () => { return new Dictionary<string, MeshData>(); });
        var ab = api as ICoreClientAPI;

        string key = type + "-" + material;
        MeshData meshdata;

        // An override texture source always rebuilds the mesh and skips the cache, because the
        // result depends on that source.
        if (overrideTexturesource != null || !meshDatas.TryGetValue(key, out meshdata))
        {
            // An empty mesh is created here so there is something to return if the shape asset
            // cannot be found.
            meshdata = new MeshData(4, 3, false, true, true, true);
            CompositeShape shape = cshape.Clone();
            shape.Base.WithPathAppendixOnce(".json").WithPathPrefixOnce("shapes/");
            // Casts the api to the client API, so this method only works on the client side.
            var beb = ab.Assets.TryGet(shape.Base)?.ToObject<Shape>();

            ITexPositionSource texsource = overrideTexturesource;
            if (texsource == null)
            {
                var shapeTexSource = new ShapeTextureSource(ab, beb, shape.Base.ToString());
                CompositeTexture manastoneTexture = textures["manastoneoff"];
                manastoneTexture.Base = new AssetLocation("game:block/metal/plate/lead");
                // The shape's "manastone" texture is mapped to the "manastoneoff" entry, whose
                // base is set to the lead plate texture.
                shapeTexSource.textures["manastone"] = manastoneTexture;
                texsource = shapeTexSource;
            }

            if (beb == null)
            {
                return meshdata;
            }

            ab.Tesselator.TesselateShape("Bookshelf block", beb, out meshdata, texsource);
            if (overrideTexturesource == null)
            {
                // Only meshes built with the default textures are cached.
                meshDatas[key] = meshdata;
            }
        }

        return meshdata;
    }


    public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
    {
        base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
    }

    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        bool result = base.ShouldReceiveClientParticleTicks(world, player, pos, out bool isWindAffectedx);
        // Always asks for particle ticks, with no wind effect, whatever the base class returns.
        isWindAffected = false;
        return true;
    }

    #pragma warning disable VSSDK006
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        var dummy = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationSanctumRM;
        if (dummy != null)
        {
            // Only a soulbound station spawns the particle effect, and it does so on every async
            // particle tick.
            if (dummy.IsSoulbound)
            {
                ParticlesRM.SpawnParticleSanctumUpgradeReady1(manager, api.World, pos, true);
            }
        }
        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
    #pragma warning restore VSSDK006

    public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
    {
        base.OnBeforeRender(capi, itemstack, target, ref renderinfo);
    }

}
