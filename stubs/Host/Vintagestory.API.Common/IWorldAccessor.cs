// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public interface IWorldAccessor
    {
        ICoreAPI Api { get; }
        EnumAppSide Side { get; }
        Random Rand { get; }
        /// <summary>The world's seed.</summary>
        int Seed { get; }
        long ElapsedMilliseconds { get; }
        FrameProfilerUtil FrameProfiler { get; }
        /// <summary>The id of the loaded save game (the same on server and client).</summary>
        string SavegameIdentifier { get; }
        IBlockAccessor BlockAccessor { get; }
        /// <summary>A block accessor for many reads in a row.</summary>
        ICachingBlockAccessor GetCachingBlockAccessor(bool synchronize, bool relight);
        /// <summary>A block accessor with these options (the stand-in has one accessor for all).</summary>
        IBlockAccessor GetBlockAccessor(bool synchronize, bool relight, bool strict, bool debug = false);
        int SeaLevel { get; }
        int MapSizeY { get; }
        /// <summary>The sunlight level of a block open to the sky.</summary>
        int SunBrightness { get; }
        IGameCalendar Calendar { get; }
        /// <summary>Where players first spawn.</summary>
        Vintagestory.API.Common.Entities.EntityPos DefaultSpawnPosition { get; }
        Vintagestory.API.Datastructures.ITreeAttribute Config { get; }
        ILogger Logger { get; }
        IClassRegistryAPI ClassRegistry { get; }
        IPlayer[] AllOnlinePlayers { get; }
        IPlayer[] AllPlayers { get; }
        IPlayer PlayerByUid(string playerUid);
        IList<Block> Blocks { get; }
        IList<Item> Items { get; }
        List<CollectibleObject> Collectibles { get; }
        List<EntityProperties> EntityTypes { get; }
        /// <summary>The loaded crafting grid recipes.</summary>
        List<GridRecipe> GridRecipes { get; }
        Block GetBlock(int blockId);
        Block GetBlock(AssetLocation blockCode);
        Item GetItem(int itemId);
        Item GetItem(AssetLocation itemCode);
        /// <summary>The items whose code matches the (wildcard) code.</summary>
        Item[] SearchItems(AssetLocation wildcard);
        EntityProperties GetEntityType(AssetLocation entityCode);
        Entity GetEntityById(long entityId);
        /// <summary>The first block or entity on the line from fromPos to toPos; both stay null when nothing is hit.</summary>
        void RayTraceForSelection(Vec3d fromPos, Vec3d toPos, ref BlockSelection blockSelection, ref EntitySelection entitySelection);
        /// <summary>As above, counting only blocks and entities that the filters (when given) accept.</summary>
        void RayTraceForSelection(Vec3d fromPos, Vec3d toPos, ref BlockSelection blockSelection, ref EntitySelection entitySelection, BlockFilter bfilter = null, EntityFilter efilter = null);
        /// <summary>Traces range blocks from fromPos in the direction of pitch and yaw.</summary>
        void RayTraceForSelection(Vec3d fromPos, float pitch, float yaw, float range, ref BlockSelection blockSelection, ref EntitySelection entitySelection, BlockFilter bfilter = null, EntityFilter efilter = null)
            => RayTraceForSelection(fromPos, fromPos.AheadCopy(range, pitch, yaw), ref blockSelection, ref entitySelection, bfilter, efilter);
        /// <summary>The first block and entity along the ray (from its origin to origin + dir).</summary>
        void RayTraceForSelection(Ray ray, ref BlockSelection blockSelection, ref EntitySelection entitySelection) => RayTraceForSelection(ray.origin, ray.origin + ray.dir, ref blockSelection, ref entitySelection);
        Entity[] GetEntitiesAround(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null);
        Entity GetNearestEntity(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null);
        /// <summary>Shows the blocks highlighted to the player (client side; elsewhere it does nothing).</summary>
        void HighlightBlocks(IPlayer player, int highlightSlotId, System.Collections.Generic.List<BlockPos> blocks, System.Collections.Generic.List<int> colors, Vintagestory.API.Client.EnumHighlightBlocksMode mode = Vintagestory.API.Client.EnumHighlightBlocksMode.Absolute, Vintagestory.API.Client.EnumHighlightShape shape = Vintagestory.API.Client.EnumHighlightShape.Arbitrary, float scale = 1f);
        /// <summary>Highlights the blocks in the default colour.</summary>
        void HighlightBlocks(IPlayer player, int highlightSlotId, System.Collections.Generic.List<BlockPos> blocks, Vintagestory.API.Client.EnumHighlightBlocksMode mode = Vintagestory.API.Client.EnumHighlightBlocksMode.Absolute, Vintagestory.API.Client.EnumHighlightShape shape = Vintagestory.API.Client.EnumHighlightShape.Arbitrary)
            => HighlightBlocks(player, highlightSlotId, blocks, null, mode, shape);
        IPlayer NearestPlayer(double x, double y, double z);
        IPlayer[] GetPlayersAround(Vec3d position, float horRange, float vertRange, ActionConsumable<IPlayer> matches = null);
        void SpawnEntity(Entity entity);
        Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        Entity SpawnItemEntity(ItemStack itemstack, BlockPos pos, Vec3d velocity = null);
        bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer, float pitch, float range = 32, float volume = 1);
        bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer, EnumSoundType soundType, float pitch, float range = 32, float volume = 1);
        /// <summary>Plays the sound at the position in that dimension (the stand-in has one).</summary>
        bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, int dimension) => PlaySoundAt(location, posx, posy, posz, (IPlayer)null);
        bool PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        bool PlaySoundAt(AssetLocation location, IPlayer atPlayer, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        bool PlaySoundAt(AssetLocation location, BlockPos pos, double yOffsetFromCenter, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        bool PlaySoundAt(AssetLocation location, BlockPos pos, double yOffsetFromCenter, IPlayer dualCallByPlayer, float pitch, float range = 32, float volume = 1);
        void SpawnParticles(IParticlePropertiesProvider particlePropertiesProvider, IPlayer dualCallByPlayer = null);
        void PlaySoundFor(AssetLocation location, IPlayer forPlayer, bool randomizePitch = true, float range = 32, float volume = 1);
        void SpawnCubeParticles(Vec3d pos, ItemStack item, float radius, int quantity, float scale = 1, IPlayer dualCallByPlayer = null, Vec3f velocity = null);
        /// <summary>Particles of the block at blockPos, around pos.</summary>
        void SpawnCubeParticles(BlockPos blockPos, Vec3d pos, float radius, int quantity, float scale = 1, IPlayer dualCallByPlayer = null, Vec3f velocity = null);
        ILandClaimAPI Claims { get; }
        CollisionTester CollisionTester { get; }
        void SpawnParticles(float quantity, int color, Vec3d minPos, Vec3d maxPos, Vec3f minVelocity, Vec3f maxVelocity, float lifeLength, float gravityEffect, float minSize = 1, EnumParticleModel model = EnumParticleModel.Quad, IPlayer dualCallByPlayer = null);
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
        long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay);
        void UnregisterCallback(long listenerId);
    }

    public delegate bool ActionConsumable<T>(T t);
    public enum EnumParticleModel { Quad, Cube }
    public interface IParticlePropertiesProvider { }
}
