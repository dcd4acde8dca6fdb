// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class Block : CollectibleObject
    {
        /// <summary>The block's textures by face or texture code.</summary>
        public System.Collections.Generic.Dictionary<string, Vintagestory.API.Client.CompositeTexture> Textures = new System.Collections.Generic.Dictionary<string, Vintagestory.API.Client.CompositeTexture>();
        /// <summary>The name of the block placed at the position.</summary>
        public virtual string GetPlacedBlockName(IWorldAccessor world, BlockPos pos) => Code?.ToString();

        /// <summary>The text shown when looking at the placed block: its block entity's info.</summary>
        public virtual string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            var sb = new System.Text.StringBuilder();
            world.BlockAccessor.GetBlockEntity(pos)?.GetBlockInfo(forPlayer, sb);
            foreach (var b in BlockBehaviors) sb.Append(b.GetPlacedBlockInfo(world, pos, forPlayer));
            return sb.ToString();
        }
        /// <summary>An entity stands inside the block (server).</summary>
        public virtual void OnEntityInside(IWorldAccessor world, Entities.Entity entity, BlockPos pos) { }

        public int BlockId;
        public ColorMap ClimateColorMapResolved;
        public ColorMap SeasonColorMapResolved;
        public override int Id => BlockId;
        public override EnumItemClass ItemClass => EnumItemClass.Block;
        public string EntityClass;
        public BlockBehavior[] BlockBehaviors = new BlockBehavior[0];
        public BlockEntityBehaviorType[] BlockEntityBehaviors = new BlockEntityBehaviorType[0];
        public override bool IsLiquid() => LiquidCode != null;
        public string LiquidCode;
        /// <summary>The block lives in the fluid layer (water, ice ...).</summary>
        public bool ForFluidsLayer;
        /// <summary>Its selection box is less than the whole block.</summary>
        public bool PartialSelection;
        /// <summary>How long (s) it takes to break at mining speed 1.</summary>
        public float Resistance = 2;
        /// <summary>The tool tier needed to get its drops.</summary>
        public int RequiredMiningTier;
        /// <summary>How fast entities walk on or in it.</summary>
        public float WalkSpeedMultiplier = 1;
        public int Replaceable;
        /// <summary>The placed block handles a right click before the held item does.</summary>
        public bool PlacedPriorityInteract;
        public int LiquidLevel;
        public EnumBlockMaterial BlockMaterial;
        /// <summary>How well plants grow on the block (0: not at all).</summary>
        public int Fertility;
        EnumMatterState? matterState;
        /// <summary>Gas for air (id 0), liquid for liquids, else solid, unless set.</summary>
        public EnumMatterState MatterState { get => matterState ?? (IsLiquid() ? EnumMatterState.Liquid : BlockId == 0 ? EnumMatterState.Gas : EnumMatterState.Solid); set => matterState = value; }
        /// <summary>Client: the block's tint at a position (the stand-in has no textures: white).</summary>
        public virtual int GetColor(Vintagestory.API.Client.ICoreClientAPI capi, BlockPos pos) => ColorUtil.WhiteArgb;
        public BlockSounds Sounds = new BlockSounds();
        /// <summary>Null: a full cube where the block is solid.</summary>
        public Cuboidf[] CollisionBoxes;
        public virtual EnumBlockMaterial GetBlockMaterial(IBlockAccessor blockAccessor, BlockPos pos, ItemStack stack = null) => BlockMaterial;
        public AdvancedParticleProperties[] ParticleProperties;
        /// <summary>Which faces are solid (all six unless the block says otherwise).</summary>
        public Vintagestory.API.Datastructures.SmallBoolArray SideSolid = new Vintagestory.API.Datastructures.SmallBoolArray(Vintagestory.API.Datastructures.SmallBoolArray.OnAllSides);
        public CompositeShape Shape;
        /// <summary>How the block is drawn (a plain cube unless it says otherwise).</summary>
        public Vintagestory.API.Client.EnumDrawType DrawType = Vintagestory.API.Client.EnumDrawType.Cube;
        public Vintagestory.API.Client.CompositeTexture FirstTextureInventory { get { foreach (var t in Textures.Values) return t; return null; } }
        /// <summary>Which faces hide the face of a neighbour that touches them (all six unless the block says otherwise).</summary>
        public Vintagestory.API.Datastructures.SmallBoolArray SideOpaque = new Vintagestory.API.Datastructures.SmallBoolArray(Vintagestory.API.Datastructures.SmallBoolArray.OnAllSides);

        /// <summary>Called by the chunk mesher for a block drawn from its JSON shape, with the mesh made so far; the block may change it.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void OnJsonTesselation(ref Vintagestory.API.Client.MeshData sourceMesh, ref int[] lightRgbsByCorner, BlockPos pos, Block[] chunkExtBlocks, int extIndex3d) { }

        /// <summary>Air, water, plants and the like (replaceable 6000 or more) give way to a placed block.</summary>
        public virtual bool IsReplacableBy(Block block) => Replaceable >= 6000;

        /// <summary>The target must give way to this block and the player may build there.</summary>
        public virtual bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
        {
            if (!world.BlockAccessor.GetBlock(blockSel.Position).IsReplacableBy(this)) { failureCode = "notreplaceable"; return false; }
            if (byPlayer != null && !world.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak)) { failureCode = "claimed"; return false; }
            return true;
        }

        /// <summary>[0]: the horizontal direction from the player towards the block; [1]: UP when the player's eyes are above the block's centre, else DOWN.</summary>
        public static BlockFacing[] SuggestedHVOrientation(IPlayer byPlayer, BlockSelection blockSel)
        {
            var p = byPlayer.Entity.Pos;
            var t = blockSel.Position;
            double dx = p.X - (t.X + 0.5), dz = p.Z - (t.Z + 0.5), dy = p.Y + byPlayer.Entity.LocalEyePos.Y - (t.Y + 0.5);
            var hor = System.Math.Abs(dx) > System.Math.Abs(dz) ? (dx > 0 ? BlockFacing.WEST : BlockFacing.EAST) : (dz > 0 ? BlockFacing.NORTH : BlockFacing.SOUTH);
            return new[] { hor, dy > 0 ? BlockFacing.UP : BlockFacing.DOWN };
        }

        public virtual Vintagestory.API.Common.WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer) => new Vintagestory.API.Common.WorldInteraction[0];

        /// <summary>The code of this block turned by angle degrees (schematic rotation); a block without orientation keeps its code.</summary>
        public virtual AssetLocation GetRotatedBlockCode(int angle) => Code;
        public virtual AssetLocation GetHorizontallyFlippedBlockCode(EnumAxis axis) => Code;

        public virtual Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => CollisionBoxes;
        public Cuboidf[] SelectionBoxes;
        public virtual Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => SelectionBoxes ?? CollisionBoxes;
        /// <summary>True when each selection box of the block can be aimed at on its own.</summary>
        public virtual bool DoPartialSelection(IWorldAccessor world, BlockPos pos) => false;
        /// <summary>A colour of the block's face for particles; the stand-in has no textures, so -1 (white).</summary>
        public virtual int GetRandomColor(Vintagestory.API.Client.ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1) => -1;

        /// <summary>How much heat or sound the face keeps in a room: 1 for a solid side, else 0.</summary>
        public virtual int GetRetention(BlockPos pos, BlockFacing facing, EnumRetentionType type) => SideSolid[facing.Index] ? 1 : 0;
        /// <summary>How high the face holds back liquids: 1 for a solid side, else 0.</summary>
        public virtual float GetLiquidBarrierHeightOnSide(BlockFacing face, BlockPos pos) => SideSolid[face.Index] ? 1f : 0f;
        public virtual bool SideIsSolid(BlockPos pos, int faceIndex) => SideSolid[faceIndex];
        /// <summary>Whether the given block can be attached to this block's face: the face must be solid.</summary>
        public virtual bool CanAttachBlockAt(IBlockAccessor blockAccessor, Block block, BlockPos pos, BlockFacing blockFace, Cuboidi attachmentArea = null) => SideSolid[blockFace.Index];

        public virtual bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            bool result = false;
            foreach (var b in BlockBehaviors)
            {
                var h = EnumHandling.PassThrough;
                bool r = b.OnBlockInteractStart(world, byPlayer, blockSel, ref h);
                if (h != EnumHandling.PassThrough) result = r;
                if (h == EnumHandling.PreventSubsequent) break;
            }
            return result;
        }

        public virtual bool OnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) => false;
        public virtual void OnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel) { }
        /// <summary>The player let go early or looked away; true lets the interaction end.</summary>
        public virtual bool OnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason) => true;

        /// <summary>One step of mining the block: the resistance left after dt seconds of work (the stand-in mines at speed 1).</summary>
        public virtual float OnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter) => remainingResistance - dt;

        /// <summary>Each behaviour hears of the break first and may prevent the drops and removal.</summary>
        public virtual void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            bool preventDefault = false;
            foreach (var b in BlockBehaviors)
            {
                var h = EnumHandling.PassThrough;
                b.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier, ref h);
                if (h == EnumHandling.PreventSubsequent) return;
                preventDefault |= h == EnumHandling.PreventDefault;
            }
            if (!preventDefault) SpawnDropsAndRemoveBlock(world, pos, byPlayer, dropQuantityMultiplier);
        }

        /// <summary>The harvest of a broken block: its block entity hears of it, the server spawns the drops (not for a creative player), then the block becomes air.</summary>
        public virtual void SpawnDropsAndRemoveBlock(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (EntityClass != null) world.BlockAccessor.GetBlockEntity(pos)?.OnBlockBroken(byPlayer);
            if (world.Side == EnumAppSide.Server && (byPlayer == null || byPlayer.WorldData?.CurrentGameMode != EnumGameMode.Creative))
            {
                foreach (var drop in GetDrops(world, pos, byPlayer, dropQuantityMultiplier) ?? new ItemStack[0])
                    if (drop != null) world.SpawnItemEntity(drop, pos.ToVec3d().Add(0.5, 0.5, 0.5));
            }
            SpawnBlockBrokenParticles(pos, byPlayer);
            world.BlockAccessor.SetBlock(0, pos);
        }

        /// <summary>Particles of the broken block (the stand-in shows none).</summary>
        public virtual void SpawnBlockBrokenParticles(BlockPos pos, IPlayer byPlayer = null) { }

        public virtual void OnBlockPlaced(IWorldAccessor world, BlockPos blockPos, ItemStack byItemStack = null)
        {
            if (EntityClass != null) world.BlockAccessor.SpawnBlockEntity(EntityClass, blockPos, byItemStack);
        }

        public virtual void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
        {
            foreach (var b in BlockBehaviors)
            {
                var h = EnumHandling.PassThrough;
                b.OnBlockRemoved(world, pos, ref h);
                if (h == EnumHandling.PreventSubsequent) return;
            }
            world.BlockAccessor.RemoveBlockEntity(pos);
        }

        /// <summary>How long the block takes to break at the position (its Resistance).</summary>
        public virtual float GetResistance(IBlockAccessor blockAccessor, BlockPos pos) => Resistance;

        public virtual bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            world.BlockAccessor.SetBlock(BlockId, blockSel.Position, byItemStack);
            return true;
        }

        public virtual bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
            => DoPlaceBlock(world, byPlayer, blockSel, itemstack);

        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            if (Drops == null) return new[] { new ItemStack(this) };
            var stacks = new System.Collections.Generic.List<ItemStack>();
            foreach (var drop in Drops)
            {
                var stack = drop?.GetNextItemStack(dropQuantityMultiplier);
                if (stack != null) stacks.Add(stack);
                if (drop?.LastDrop == true) break;
            }
            return stacks.ToArray();
        }
        /// <summary>The block's drops (null: the block itself).</summary>
        public BlockDropItemStack[] Drops;
        /// <summary>The chunk render pass the block is drawn in.</summary>
        public Vintagestory.API.Client.EnumChunkRenderPass RenderPass;
        /// <summary>Adds the line with the tool tier needed to mine it.</summary>
        public virtual void AddMiningTierInfo(System.Text.StringBuilder sb)
        {
            if (RequiredMiningTier > 0) sb.AppendLine(Vintagestory.API.Config.Lang.Get("Requires tool tier {0} to break", RequiredMiningTier));
        }

        /// <summary>An entity touched the block on its facing side (called by the world's physics; the stand-in calls it nowhere).</summary>
        public virtual void OnEntityCollide(IWorldAccessor world, Entities.Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact) { }
        /// <summary>Client: called each frame while a player aims at the placed block.</summary>
        public virtual void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick) { }
        /// <summary>Client: whether the block near a player gets OnAsyncClientParticleTick calls (the stand-in renders no particles).</summary>
        public virtual bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected) { isWindAffected = false; return false; }
        public virtual void OnAsyncClientParticleTick(Vintagestory.API.Client.IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking) { }

        public virtual void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos) { }
        /// <summary>Sets a state of a block that has one (e.g. "active" of a powered block); plain blocks have none.</summary>
        public virtual void SetBlockState(IBlockAccessor blockAccessor, BlockPos pos, string state, bool value) { }

        /// <summary>The block itself, one of its behaviors, its block entity or one of that one's behaviors, whichever first is a T; else null.</summary>
        public virtual T GetInterface<T>(IWorldAccessor world, BlockPos pos) where T : class
        {
            if (this is T self) return self;
            foreach (var b in BlockBehaviors) if (b is T tb) return tb;
            var be = world?.BlockAccessor.GetBlockEntity(pos);
            if (be is T tbe) return tbe;
            return be?.GetBehavior<T>();
        }

        public T GetBehavior<T>() where T : BlockBehavior
        {
            foreach (var b in BlockBehaviors) if (b is T t) return t;
            return null;
        }

        /// <summary>The behavior of that type on the block entity at the position, or null.</summary>
        public T GetBEBehavior<T>(BlockPos pos) where T : BlockEntityBehavior => api?.World.BlockAccessor.GetBlockEntity(pos)?.GetBehavior<T>();
        /// <summary>The texture whose colour stands for the block (particles, map); -1 for none.</summary>
        public int TextureSubIdForBlockColor = -1;
        /// <summary>The whole-block box blocks have when they name none.</summary>
        public static Cuboidf[] DefaultCollisionSelectionBoxes = new Cuboidf[] { Cuboidf.Default() };
        /// <summary>How the block grows when it is a crop, else null.</summary>
        public BlockCropProperties CropProps;
        public T GetBlockEntity<T>(BlockPos pos) where T : BlockEntity => api?.World.BlockAccessor.GetBlockEntity(pos) as T;

        /// <summary>The stack a player picks from the placed block: one of this block.</summary>
        public virtual ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos) => new ItemStack(this);

        /// <summary>How much light the block takes away (0 to 32).</summary>
        public int LightAbsorption;
        /// <summary>Density in kg/m³; below 1000 its particles float.</summary>
        public int MaterialDensity = 9999;
        public virtual int GetLightAbsorption(IBlockAccessor blockAccessor, BlockPos pos) => LightAbsorption;

        /// <summary>World generation places the block where the spot below can hold it.</summary>
        public virtual bool TryPlaceBlockForWorldGen(IBlockAccessor blockAccessor, BlockPos pos, BlockFacing onBlockFace, IRandom worldgenRandom, Vintagestory.ServerMods.NoObf.BlockPatchAttributes attributes = null)
        {
            if (!blockAccessor.GetBlock(pos).IsReplacableBy(this)) return false;
            blockAccessor.SetBlock(BlockId, pos);
            return true;
        }

        /// <summary>World generation places the block under water when the water there is deep enough.</summary>
        public virtual bool TryPlaceBlockForWorldGenUnderwater(IBlockAccessor blockAccessor, BlockPos pos, BlockFacing onBlockFace, IRandom worldgenRandom, int minWaterDepth, int maxWaterDepth, Vintagestory.ServerMods.NoObf.BlockPatchAttributes attributes = null)
        {
            blockAccessor.SetBlock(BlockId, pos);
            return true;
        }

        /// <summary>A creature may spawn on a block whose top side is solid.</summary>
        public virtual bool CanCreatureSpawnOn(IBlockAccessor blockAccessor, BlockPos pos, Entities.EntityProperties type, Entities.BaseSpawnConditions sc)
            => SideSolid[BlockFacing.UP.Index];
        public virtual int GetLightAbsorption(IWorldChunk chunk, BlockPos pos) => LightAbsorption;
        /// <summary>Whether liquid can't flow into the block's space: true for a block solid on all sides.</summary>
        public virtual bool DisplacesLiquids(IBlockAccessor blockAccess, BlockPos pos) => System.Linq.Enumerable.All(System.Linq.Enumerable.Range(0, 6), i => SideSolid[i]);
        public virtual bool SideIsSolid(IBlockAccessor blockAccessor, BlockPos pos, int faceIndex) => SideIsSolid(pos, faceIndex);
        /// <summary>Particles collide with the collision boxes.</summary>
        public virtual Cuboidf[] GetParticleCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => GetCollisionBoxes(blockAccessor, pos);
        /// <summary>Client: the colour of the outline drawn around the aimed-at block.</summary>
        public virtual Vec4f GetSelectionColor(Vintagestory.API.Client.ICoreClientAPI capi, BlockPos pos) => new Vec4f(0, 0, 0, 0.5f);
        public virtual BlockSounds GetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack = null) => Sounds;
        /// <summary>Client: the breaking decal's mesh (the stand-in draws none).</summary>
        public virtual void GetDecal(IWorldAccessor world, BlockPos pos, Vintagestory.API.Client.ITexPositionSource decalTexSource, ref Vintagestory.API.Client.MeshData decalModelData, ref Vintagestory.API.Client.MeshData blockModelData) { }
        public virtual int GetColorWithoutTint(Vintagestory.API.Client.ICoreClientAPI capi, BlockPos pos) => ColorUtil.WhiteArgb;
        /// <summary>Whether the face darkens its neighbours (ambient occlusion): an opaque face does.</summary>
        public virtual bool DoEmitSideAo(Vintagestory.API.Client.IGeometryTester caller, BlockFacing facing) => SideOpaque[facing.Index];
        public virtual bool DoEmitSideAoByFlag(Vintagestory.API.Client.IGeometryTester caller, Vec3iAndFacingFlags vec, int flags) => System.Linq.Enumerable.All(System.Linq.Enumerable.Range(0, 6), i => SideOpaque[i]);

        /// <summary>Whether the world calls OnServerGameTick for the block at random (extra is handed on to it).</summary>
        public virtual bool ShouldReceiveServerGameTicks(IWorldAccessor world, BlockPos pos, System.Random offThreadRandom, out object extra) { extra = null; return false; }
        public virtual void OnServerGameTick(IWorldAccessor world, BlockPos pos, object extra = null) { }
        /// <summary>Snow may lie on a block with a solid top.</summary>
        public virtual bool AllowSnowCoverage(IWorldAccessor world, BlockPos blockPos) => SideSolid[BlockFacing.UP.Index];
        /// <summary>The block to show under the given snow level: a block without snow variants stays itself.</summary>
        public virtual Block GetSnowCoveredVariant(BlockPos pos, float snowLevel) => this;
        /// <summary>Swaps in the block for the new snow level.</summary>
        public virtual void PerformSnowLevelUpdate(IBlockAccessor ba, BlockPos pos, Block newBlock, float snowLevel)
        {
            if (newBlock.Id != Id) ba.ExchangeBlock(newBlock.Id, pos);
        }
    }
}
