/*
 * Drives a fuel-burning stove block that heats the Eternal Stew pot placed directly above it.
 * Player interactions flow into the stove block entity: an empty hand opens an info dialog on the
 * client, and fuel goes into the entity on the server. Holding a firestarter for three seconds
 * ignites a fuelled stove. On the client, particle definitions are built once at load and then
 * emitted each async tick while the entity reports burning. That same tick can add steam over the
 * pot, based on the pot's stew temperature and contents. Breaking the stove also breaks a pot
 * standing on it.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace EternalStew;

public class BlockEternalStewStove : Block, IIgnitable
{
    /// <summary>
    /// Client-only set of 16 emitters built by InitializeParticles; it stays null on the server, so
    /// the particle tick falls back to ParticleProperties.
    /// </summary>
    private AdvancedParticleProperties[] bakedParticles;
    private static readonly AssetLocation FuelAddSound = new AssetLocation("sounds/block/fire-add");
    private static readonly AssetLocation IgniteSound = new AssetLocation("sounds/block/fireignite");
    /// <summary>
    /// Shared steam template: each spawn works on a clone, so its per-spawn position and colour
    /// never touch this static instance. The strongly negative linear opacity evolve fades puffs
    /// out quickly.
    /// </summary>
    private static readonly SimpleParticleProperties PotSteamTemplate = new SimpleParticleProperties(
        0.8f,
        1.0f,
        ColorUtil.ToRgba(235, 235, 235, 170),
        new Vec3d(),
        new Vec3d(),
        new Vec3f(-0.01f, 0.12f, -0.01f),
        new Vec3f(0.03f, 0.20f, 0.03f),
        2.6f,
        0f,
        0.32f,
        0.58f,
        EnumParticleModel.Quad) {
        WithTerrainCollision = false,
        WindAffected = true,
        VertexFlags = 128,
        ParticleModel = EnumParticleModel.Quad,
        SelfPropelled = true,
        Async = true,
        OpacityEvolve = new EvolvingNatFloat(EnumTransformFunction.LINEAR, -220f)
    };

    /// <summary>
    /// Both the inventory name and the placed name come from one lang key, whatever the stack or
    /// position.
    /// </summary>
    public override string GetHeldItemName(ItemStack itemStack)
    {
        return Lang.Get("eternalstew:stove-name");
    }

    public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
    {
        return Lang.Get("eternalstew:stove-name");
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Particles are only built on the client, because only the client renders them.
        if (api.Side == EnumAppSide.Client)
        {
            InitializeParticles();
        }
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        // Without the stove entity at this position, nothing can be handled, so the interaction is
        // refused.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityEternalStewStove stove)
        {
            return false;
        }

        ItemSlot hotbarSlot = byPlayer?.InventoryManager?.ActiveHotbarSlot;
        ItemStack heldStack = hotbarSlot?.Itemstack;

        // Empty-hand use opens the info dialog.
        if (hotbarSlot == null || hotbarSlot.Empty)
        {
            // Returns true on both sides, so the empty-hand click counts as handled even though
            // only the client shows anything.
            return TryOpenInfoDialog(world, byPlayer, blockSel.Position);
        }

        // Holding an allowed fuel item: add it to the fuel box.
        if (heldStack != null && IsAllowedFuel(heldStack))
        {
            // Server is authoritative; the client only reports the interaction as handled.
            if (world.Side == EnumAppSide.Client)
            {
                return true;
            }

            // If TryAddFuel refuses the item, execution falls through and the interaction returns
            // false, as it does for any held item that is not fuel.
            if (stove.TryAddFuel(hotbarSlot))
            {
                world.PlaySoundAt(
                    FuelAddSound,
                    blockSel.Position.X,
                    blockSel.Position.Y,
                    blockSel.Position.Z,
                    byPlayer,
                    true,
                    32,
                    1f);
                return true;
            }
        }

        return false;
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
        // The pot is broken first, on the server only, so it drops its own items instead of being
        // left floating over an empty cell.
        if (world.Side == EnumAppSide.Server)
        {
            BlockPos potPos = pos.UpCopy();
            if (world.BlockAccessor.GetBlock(potPos) is BlockEternalStewPot)
            {
                world.BlockAccessor.BreakBlock(potPos, byPlayer, dropQuantityMultiplier);
            }
        }

        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }

    /// <summary>
    /// Decides what the fuel box accepts; used by the interaction handler and reachable from other
    /// types in the assembly.
    /// </summary>
    internal static bool IsAllowedFuel(ItemStack stack)
    {
        // A stack with no item, no collectible or no code collapses to an empty path and is
        // rejected.
        string path = stack?.Collectible?.Code?.Path ?? string.Empty;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        // Mark custom fuels with `{ "eternalstewStoveFuel": true }` in item attributes.
        JsonObject attributes = stack.ItemAttributes;
        // An item flagged by attribute still needs a positive burn duration. A missing
        // CombustibleProps compares as false, so such an item is refused even when flagged.
        if (attributes?["eternalstewStoveFuel"].AsBool() == true)
        {
            return stack.Collectible?.CombustibleProps?.BurnDuration > 0f;
        }

        // Otherwise accept firewood, peat and coal-type fuels.
        return path.IndexOf("firewood", StringComparison.OrdinalIgnoreCase) >= 0
            || path.IndexOf("peat", StringComparison.OrdinalIgnoreCase) >= 0
            || path.IndexOf("coal", StringComparison.OrdinalIgnoreCase) >= 0
            || path.IndexOf("charcoal", StringComparison.OrdinalIgnoreCase) >= 0
            || path.IndexOf("lignite", StringComparison.OrdinalIgnoreCase) >= 0
            || path.IndexOf("anthracite", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private bool TryOpenInfoDialog(IWorldAccessor world, IPlayer player, BlockPos pos)
    {
        // The server has no dialog to open but still reports the interaction as handled.
        if (world == null || world.Side != EnumAppSide.Client)
        {
            return true;
        }

        ICoreClientAPI clientApi = world.Api as ICoreClientAPI;
        EternalStewSystem system = clientApi?.ModLoader?.GetModSystem<EternalStewSystem>();
        // If the mod system cannot be found, the click is still swallowed rather than passed on.
        if (system == null)
        {
            return true;
        }

        string invName = GetPlacedBlockName(world, pos);
        system.ShowBlockInfoDialog(pos, invName, player);
        return true;
    }

    public override bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
    {
        if (!base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode))
        {
            return false;
        }

        Block belowBlock = world.BlockAccessor.GetBlock(blockSel.Position.DownCopy());
        // Only the top face of the block below matters. A slab or other block whose top is not
        // solid makes placement fail with the "require-solid-ground" code.
        if (!belowBlock.SideSolid[BlockFacing.UP.Index])
        {
            failureCode = "require-solid-ground";
            return false;
        }

        return true;
    }

    public override bool CanAttachBlockAt(IBlockAccessor blockAccessor, Block block, BlockPos pos, BlockFacing onBlockFace, Cuboidi attachmentArea = null)
    {
        // Cooking containers may always sit on top of the stove.
        if (onBlockFace == BlockFacing.UP && block is BlockCookingContainer)
        {
            // This lets a pot be placed on the stove even if the stove's shape does not report a
            // solid top face.
            return true;
        }

        return base.CanAttachBlockAt(blockAccessor, block, pos, onBlockFace, attachmentArea);
    }

    public override void OnAsyncClientParticleTick(
        IAsyncParticleManager manager,
        BlockPos pos,
        float windAffectednessAtPos,
        float secondsTicking)
    {
        // Stove particles and pot steam appear only while the entity reports burning; the base
        // block particles run on every tick regardless.
        if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityEternalStewStove stove && stove.IsBurning)
        {
            stove.RenderParticleTick(manager, pos, windAffectednessAtPos, secondsTicking, bakedParticles ?? ParticleProperties);
            TrySpawnPotSteam(manager, pos);
        }

        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }

    EnumIgniteState IIgnitable.OnTryIgniteBlock(EntityAgent byEntity, BlockPos pos, float secondsIgniting)
    {
        // Ignition is refused when there is no stove entity, when it is already burning, or when
        // it has no fuel.
        if (byEntity?.World?.BlockAccessor?.GetBlockEntity(pos) is not BlockEntityEternalStewStove stove ||
            stove.IsBurning ||
            !stove.HasFuel)
        {
            return EnumIgniteState.NotIgnitable;
        }

        // For example, at 2.5 s the stove reports Ignitable so the player keeps holding; from 3 s
        // on it reports IgniteNow.
        return secondsIgniting >= 3f
            ? EnumIgniteState.IgniteNow
            : EnumIgniteState.Ignitable;
    }

    void IIgnitable.OnTryIgniteBlockOver(EntityAgent byEntity, BlockPos pos, float secondsIgniting, ref EnumHandling handling)
    {
        // This uses the same 3-second threshold as OnTryIgniteBlock, so nothing happens if the
        // player lets go early.
        if (secondsIgniting < 3f)
        {
            return;
        }

        if (byEntity?.World?.BlockAccessor?.GetBlockEntity(pos) is not BlockEntityEternalStewStove stove)
        {
            return;
        }

        // The default handling is suppressed once the threshold is reached, even if TryIgnite then
        // fails; the sound plays only on success.
        handling = EnumHandling.PreventDefault;
        IPlayer player = (byEntity as EntityPlayer)?.Player;
        if (stove.TryIgnite(player))
        {
            byEntity.World?.PlaySoundAt(
                IgniteSound,
                pos.X,
                pos.Y,
                pos.Z,
                player,
                true,
                32f,
                1f);
        }
    }

    EnumIgniteState IIgnitable.OnTryIgniteStack(EntityAgent byEntity, BlockPos pos, ItemSlot slot, float secondsIgniting)
    {
        // Held stacks can never be lit from the stove.
        return EnumIgniteState.NotIgnitable;
    }

    private void InitializeParticles()
    {
        // Baking needs at least four source emitters (smoke, fire, orange, embers). With fewer,
        // the raw list is used unchanged.
        if (ParticleProperties == null || ParticleProperties.Length < 4)
        {
            bakedParticles = ParticleProperties;
            return;
        }

        bakedParticles = new AdvancedParticleProperties[16];
        // These are four bands along the stove's inner edges (west, east, north, south in block
        // units); each smoke emitter is spread over one band.
        Cuboidf[] firePositions =
        {
            new Cuboidf(0.125f, 0.0f, 0.125f, 0.3125f, 0.5f, 0.875f),
            new Cuboidf(0.7125f, 0.0f, 0.125f, 0.875f, 0.5f, 0.875f),
            new Cuboidf(0.125f, 0.0f, 0.125f, 0.875f, 0.5f, 0.3125f),
            new Cuboidf(0.125f, 0.0f, 0.7125f, 0.875f, 0.5f, 0.875f)
        };

        for (int i = 0; i < 4; i++)
        {
            AdvancedParticleProperties smokeParticles = ParticleProperties[0].Clone();
            Cuboidf firePos = firePositions[i];
            // Centre each smoke emitter on its band, using half the band's width and length as the
            // variance; height is fixed near 0.3.
            smokeParticles.PosOffset[0].avg = firePos.MidX;
            smokeParticles.PosOffset[0].var = firePos.Width / 2f;
            smokeParticles.PosOffset[1].avg = 0.3f;
            smokeParticles.PosOffset[1].var = 0.05f;
            smokeParticles.PosOffset[2].avg = firePos.MidZ;
            smokeParticles.PosOffset[2].var = firePos.Length / 2f;
            smokeParticles.Quantity.avg = 0.5f;
            smokeParticles.Quantity.var = 0.2f;
            smokeParticles.LifeLength.avg = 0.8f;
            bakedParticles[i] = smokeParticles;
        }

        // Indices 4–7 hold four identical fire copies that sit lowest and live 0.3 s, keeping
        // their source X/Z offsets.
        for (int i = 4; i < 8; i++)
        {
            AdvancedParticleProperties fireParticles = ParticleProperties[1].Clone();
            fireParticles.PosOffset[1].avg = 0.06f;
            fireParticles.PosOffset[1].var = 0.02f;
            fireParticles.Quantity.avg = 0.5f;
            fireParticles.Quantity.var = 0.2f;
            fireParticles.LifeLength.avg = 0.3f;
            fireParticles.VertexFlags = 128;
            bakedParticles[i] = fireParticles;
        }

        // Indices 8–11 hold orange flame copies, slightly higher and shorter-lived.
        for (int i = 8; i < 12; i++)
        {
            AdvancedParticleProperties orangeParticles = ParticleProperties[2].Clone();
            orangeParticles.PosOffset[1].avg = 0.09f;
            orangeParticles.PosOffset[1].var = 0.02f;
            orangeParticles.Quantity.avg = 0.5f;
            orangeParticles.Quantity.var = 0.2f;
            orangeParticles.LifeLength.avg = 0.18f;
            orangeParticles.VertexFlags = 192;
            bakedParticles[i] = orangeParticles;
        }

        // Indices 12–15 hold ember copies, the highest and sparsest, with the shortest life.
        for (int i = 12; i < 16; i++)
        {
            AdvancedParticleProperties embersParticles = ParticleProperties[3].Clone();
            embersParticles.PosOffset[1].avg = 0.12f;
            embersParticles.PosOffset[1].var = 0.03f;
            embersParticles.Quantity.avg = 0.2f;
            embersParticles.Quantity.var = 0.1f;
            embersParticles.LifeLength.avg = 0.12f;
            embersParticles.VertexFlags = 255;
            bakedParticles[i] = embersParticles;
        }
    }

    private void TrySpawnPotSteam(IAsyncParticleManager manager, BlockPos stovePos)
    {
        BlockPos potPos = stovePos.UpCopy();
        BlockEntityEternalStewPot pot = manager.BlockAccess.GetBlockEntity(potPos) as BlockEntityEternalStewPot;
        EsStewData stew = pot?.Stew;
        if (stew == null)
        {
            return;
        }

        // The pot counts as having food if it has pending ingredients, liquid above the epsilon,
        // any satiety mass or any servings left; an empty pot never steams.
        bool hasFood = pot.HasPendingIngredients
            || stew.BaseLiquidLitres > EsStewData.LiquidEpsilon
            || stew.TotalSatietyMass > 0.0001f
            || stew.ServingsRemaining > 0;

        bool hotEnough = stew.CurrentTempF >= 60f;
        if (!hasFood || !hotEnough)
        {
            return;
        }

        // The heat factor is 0 just below 55°F and reaches 1 at 100°F. For example, at 82°F it is
        // (82−60+5)/45 = 0.6, giving a per-tick chance of 0.06 + 0.216 = 0.276. At 60°F the chance
        // is about 0.10, and from 100°F on it is capped at 0.42.
        float heat = GameMath.Clamp((stew.CurrentTempF - 60f + 5f) / 45f, 0f, 1f);
        double chancePerTick = 0.06 + (heat * 0.36);
        if (api.World.Rand.NextDouble() > chancePerTick)
        {
            return;
        }

        SimpleParticleProperties steam = PotSteamTemplate.Clone(api.World);
        // Puffs start near the pot's centre, a bit above half height, and are spread up to
        // 0.15–0.17 further by AddPos.
        steam.MinPos = potPos.ToVec3d().Add(0.46, 0.54, 0.48);
        steam.AddPos.Set(0.15, 0.17, 0.15);
        Random rand = api.World.Rand;
        // The hue is fixed while saturation (20–59), value (200–239) and alpha (110–199) vary per
        // puff, because Next(40) yields 0–39.
        steam.Color = ColorUtil.HsvToRgba(115, 20 + rand.Next(40), 200 + rand.Next(40), 110 + rand.Next(90));
        manager.Spawn(steam);
    }
}
