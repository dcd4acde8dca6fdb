// Stand-in for the host game's API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>The world of one side: players, blocks, items, entities, calendar and an in-memory block accessor.</summary>
    public class WorldImpl : Vintagestory.Server.ServerMain, IServerWorldAccessor, IClientWorldAccessor
    {
        Vintagestory.Server.ServerEventManager eventManager;
        public override Vintagestory.Server.ServerEventManager EventManager => eventManager ??= new Vintagestory.Server.ServerEventManager(api.EventBase);
        readonly CoreAPIBase api;
        long nextEntityId = 1;
        public readonly List<IPlayer> Players = new List<IPlayer>();
        public readonly List<Block> BlockList = new List<Block>();
        public readonly List<Item> ItemList = new List<Item>();
        public readonly List<string> Sounds = new List<string>();
        /// <summary>The sounds loaded on this (client) side, in order.</summary>
        public readonly List<LoadedSound> LoadedSounds = new List<LoadedSound>();
        /// <summary>
        /// Only records the sound parameters in LoadedSounds and returns a wrapper around them;
        /// unlike the game client, no audio file is read or prepared for playback.
        /// </summary>
        public ILoadedSound LoadSound(Vintagestory.API.Client.SoundParams param)
        {
            var sound = new LoadedSound(param);
            LoadedSounds.Add(sound);
            return sound;
        }

        public WorldImpl(CoreAPIBase api)
        {
            this.api = api;
            BlockAccessorImpl = new BlockAccessor(this);
            BlockList.Add(new Block { Code = new AssetLocation("game:air"), BlockId = 0, Replaceable = 9999, SideSolid = new Vintagestory.API.Datastructures.SmallBoolArray(0) });
        }

        public ICoreAPI Api => api;
        public EnumAppSide Side => api.Side;
        public Random Rand { get; set; } = new Random(1);
        /// <summary>The server world's seed; the client world has it from SeedSource (the server it joined).</summary>
        public int Seed => (api as ServerCoreAPI)?.WorldManagerImpl.Seed ?? SeedSource?.Invoke() ?? 0;
        public Func<int> SeedSource;
        /// <summary>The server's sea level; the client world has the same (the stand-in's world manager fixes it).</summary>
        public int SeaLevel => (api as ServerCoreAPI)?.WorldManagerImpl.SeaLevel ?? 110;
        public int MapSizeY => BlockAccessorImpl.MapSizeY;
        public int SunBrightness => Vintagestory.Common.BlockAccessor.SunBrightness;
        public long ElapsedMilliseconds => api.EventBase.ElapsedMilliseconds;
        public FrameProfilerUtil FrameProfiler { get; } = new FrameProfilerUtil();
        /// <summary>Gives the save game's id; the host points both sides at the server's save game.</summary>
        public Func<string> SavegameIdentifierSource;
        public string SavegameIdentifier => SavegameIdentifierSource?.Invoke();
        public BlockAccessor BlockAccessorImpl { get; }
        public IBlockAccessor BlockAccessor => BlockAccessorImpl;
        /// <summary>
        /// Both accessor getters hand back the one shared in-memory accessor and ignore the
        /// synchronize, relight, strict and debug flags, whereas the game builds a separate
        /// accessor configured by those arguments.
        /// </summary>
        public ICachingBlockAccessor GetCachingBlockAccessor(bool synchronize, bool relight) => BlockAccessorImpl;
        public IBlockAccessor GetBlockAccessor(bool synchronize, bool relight, bool strict, bool debug = false) => BlockAccessorImpl;
        public GameCalendar CalendarImpl { get; set; } = new GameCalendar();
        public IGameCalendar Calendar => CalendarImpl;
        EntityPos defaultSpawnPosition;
        /// <summary>The world's spawn: the map's middle above sea level unless set.</summary>
        public EntityPos DefaultSpawnPosition
        {
            get => defaultSpawnPosition ??= new EntityPos(BlockAccessorImpl.MapSizeX / 2.0, SeaLevel + 1, BlockAccessorImpl.MapSizeZ / 2.0);
            set => defaultSpawnPosition = value;
        }
        IClientGameCalendar IClientWorldAccessor.Calendar => CalendarImpl;
        public Vintagestory.API.Datastructures.ITreeAttribute Config { get; } = new Vintagestory.API.Datastructures.TreeAttribute();
        public ILogger Logger => api.Logger;
        public IClassRegistryAPI ClassRegistry => api.ClassRegistry;
        public IPlayer[] AllOnlinePlayers => Players.Where(p => !(p is ServerPlayer sp) || sp.ConnectionState == EnumClientState.Playing).ToArray();
        public IPlayer[] AllPlayers => Players.ToArray();
        public IPlayer PlayerByUid(string playerUid) => Players.FirstOrDefault(p => p.PlayerUID == playerUid);
        public IClientPlayer Player { get; set; }
        /// <summary>The camera shake added and not yet worn off; the stand-in has no camera, so it only adds up.</summary>
        public float CameraShake;
        public void AddCameraShake(float strengh) => CameraShake += strengh;
        public void SetCameraShake(float strengh) => CameraShake = strengh;
        public void ReduceCameraShake(float amount) => CameraShake = System.Math.Max(0, CameraShake - amount);
        /// <summary>
        /// All three overloads return the input color unchanged, where the game tints it by the
        /// climate and season color maps at the given position or rain and temperature values.
        /// </summary>
        public int ApplyColorMapOnRgba(ColorMap climateColorMap, ColorMap seasonColorMap, int color, int posX, int posY, int posZ, bool flipRb = true) => color;
        public int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int rain, int temp, bool flipRb = true) => color;
        public int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int posX, int posY, int posZ, bool flipRb = true) => color;
        public ColorMapData? GetColorMapData(Block block, int posX, int posY, int posZ)
        {
            if (block?.ClimateColorMapResolved == null) return null;
            var climate = BlockAccessor.GetClimateAt(new BlockPos(posX, posY, posZ));
            return climate == null ? null : new ColorMapData { Rainfall = (int)(climate.Rainfall * 255), Temperature = (int)climate.Temperature };
        }
        public CollisionTester CollisionTester { get; } = new CollisionTester();

        /// <summary>The shown block highlights by slot id (nothing is drawn).</summary>
        public readonly Dictionary<int, (List<BlockPos> Blocks, List<int> Colors, EnumHighlightShape Shape)> Highlights = new Dictionary<int, (List<BlockPos>, List<int>, EnumHighlightShape)>();

        /// <summary>
        /// The mode and scale arguments are ignored: positions are stored exactly as given even
        /// when the mode asks for them to be taken relative to the player's selected block, as the
        /// game does, and nothing is sent to a client.
        /// </summary>
        public void HighlightBlocks(IPlayer player, int highlightSlotId, List<BlockPos> blocks, List<int> colors, EnumHighlightBlocksMode mode = EnumHighlightBlocksMode.Absolute, EnumHighlightShape shape = EnumHighlightShape.Arbitrary, float scale = 1f)
        {
            if (blocks == null || blocks.Count == 0) Highlights.Remove(highlightSlotId);
            else Highlights[highlightSlotId] = (new List<BlockPos>(blocks), colors == null ? new List<int>() : new List<int>(colors), shape);
        }

        public void HighlightBlocks(IPlayer player, int highlightSlotId, List<BlockPos> blocks, EnumHighlightBlocksMode mode = EnumHighlightBlocksMode.Absolute, EnumHighlightShape shape = EnumHighlightShape.Arbitrary)
            => HighlightBlocks(player, highlightSlotId, blocks, null, mode, shape);
        public IList<Block> Blocks => BlockList;
        public IList<Item> Items => ItemList;
        public List<CollectibleObject> Collectibles => BlockList.Cast<CollectibleObject>().Concat(ItemList).ToList();
        public List<EntityProperties> EntityTypes { get; } = new List<EntityProperties>();
        public List<GridRecipe> GridRecipes { get; } = new List<GridRecipe>();
        public ConcurrentDictionary<long, Entity> LoadedEntities { get; } = new ConcurrentDictionary<long, Entity>();
        public Dictionary<string, string> RemappedEntities { get; } = new Dictionary<string, string>();

        /// <summary>Gives the block an id and a place in the registry, then runs its OnLoaded.</summary>
        public T AddBlock<T>(T block) where T : Block
        {
            block.BlockId = BlockList.Count;
            BlockList.Add(block);
            block.OnLoaded(api);
            return block;
        }

        public T AddItem<T>(T item) where T : Item
        {
            item.ItemId = ItemList.Count + 1;
            ItemList.Add(item);
            item.OnLoaded(api);
            return item;
        }

        public Block GetBlock(int blockId) => blockId >= 0 && blockId < BlockList.Count ? BlockList[blockId] : null;
        public Block GetBlock(AssetLocation blockCode) => BlockList.FirstOrDefault(b => b.Code == blockCode);
        public Item GetItem(int itemId) => ItemList.FirstOrDefault(i => i.ItemId == itemId);
        public Item GetItem(AssetLocation itemCode) => ItemList.FirstOrDefault(i => i.Code == itemCode);
        public Item[] SearchItems(AssetLocation wildcard) => ItemList.Where(i => i.Code != null && wildcard.WildCardMatch(i.Code)).ToArray();
        public EntityProperties GetEntityType(AssetLocation entityCode) => EntityTypes.FirstOrDefault(t => t.Code == entityCode);
        public Entity GetEntityById(long entityId) => LoadedEntities.TryGetValue(entityId, out var e) ? e : null;

        /// <summary>The first entity box or block selection box that the line meets: entities whose box holds the start (the caster)
        /// and the block the ray starts in are passed over, as a ray leaving a box never enters it. The blocks are visited in steps of
        /// 1/20 block; a block without boxes of its own is a full cube. The selection tells the box hit (index, id), the face it was
        /// entered by and the hit point.</summary>
        public void RayTraceForSelection(Vec3d fromPos, Vec3d toPos, ref BlockSelection blockSelection, ref EntitySelection entitySelection)
            => RayTraceForSelection(fromPos, toPos, ref blockSelection, ref entitySelection, null, null);

        /// <summary>As above; blocks and entities that a given filter rejects don't stop the ray.</summary>
        public void RayTraceForSelection(Vec3d fromPos, Vec3d toPos, ref BlockSelection blockSelection, ref EntitySelection entitySelection, BlockFilter bfilter = null, EntityFilter efilter = null)
        {
            blockSelection = null;
            entitySelection = null;
            var dir = new Vec3d(toPos.X - fromPos.X, toPos.Y - fromPos.Y, toPos.Z - fromPos.Z);
            double nearest = double.MaxValue;
            foreach (var e in LoadedEntities.Values.Where(e => e.Alive && e.CollisionBox != null && (efilter == null || efilter(e))).OrderBy(e => e.EntityId))
            {
                var box = e.CollisionBox;
                if (box.Contains(fromPos.X - e.Pos.X, fromPos.Y - e.Pos.Y, fromPos.Z - e.Pos.Z) || !Enters(box, e.Pos.XYZ, fromPos, dir, out double t, out var face) || t >= nearest) continue;
                nearest = t;
                entitySelection = new EntitySelection { Entity = e, Position = e.Pos.XYZ, Face = face, HitPosition = new Vec3d(fromPos.X + dir.X * t - e.Pos.X, fromPos.Y + dir.Y * t - e.Pos.Y, fromPos.Z + dir.Z * t - e.Pos.Z) };
            }
            var start = fromPos.AsBlockPos;
            BlockPos last = null;
            int steps = (int)Math.Ceiling(dir.Length() * 20);
            for (int i = 0; i <= steps; i++)
            {
                double at = steps == 0 ? 0 : (double)i / steps;
                if (at > nearest) return;
                var pos = new Vec3d(fromPos.X + dir.X * at, fromPos.Y + dir.Y * at, fromPos.Z + dir.Z * at).AsBlockPos;
                if (pos.Equals(last) || pos.Equals(start)) continue;
                last = pos;
                var block = BlockAccessor.GetBlock(pos);
                if (block == null || block.BlockId == 0 || bfilter != null && !bfilter(pos, block)) continue;
                var boxes = block.GetSelectionBoxes(BlockAccessor, pos) ?? Block.DefaultCollisionSelectionBoxes;
                for (int b = 0; b < boxes.Length; b++)
                {
                    if (boxes[b] == null || !Enters(boxes[b], pos.ToVec3d(), fromPos, dir, out double t, out var face) || t >= nearest) continue;
                    nearest = t;
                    blockSelection = new BlockSelection { Position = pos, Face = face, SelectionBoxIndex = b, SelectionBoxId = (boxes[b] as CuboidfWithId)?.Id, Block = block,
                        HitPosition = new Vec3d(fromPos.X + dir.X * t - pos.X, fromPos.Y + dir.Y * t - pos.Y, fromPos.Z + dir.Z * t - pos.Z) };
                }
                if (blockSelection != null)
                {
                    entitySelection = null;
                    return;
                }
            }
        }

        /// <summary>Where (0 to 1 along dir) the line from the start meets the box placed at the offset, and the face it comes in by.</summary>
        static bool Enters(Cuboidf box, Vec3d offset, Vec3d from, Vec3d dir, out double t, out BlockFacing face)
        {
            t = 0;
            face = null;
            double exit = 1;
            double[] o = { from.X - offset.X, from.Y - offset.Y, from.Z - offset.Z }, d = { dir.X, dir.Y, dir.Z };
            BlockFacing[] low = { BlockFacing.WEST, BlockFacing.DOWN, BlockFacing.NORTH };
            for (int axis = 0; axis < 3; axis++)
            {
                double lo = box[axis], hi = box[axis + 3];
                if (d[axis] == 0)
                {
                    if (o[axis] < lo || o[axis] > hi) return false;
                    continue;
                }
                double a = (lo - o[axis]) / d[axis], b = (hi - o[axis]) / d[axis];
                var entering = d[axis] > 0 ? low[axis] : low[axis].Opposite;
                if (a > b) (a, b) = (b, a);
                if (a >= t && (face == null || a > t)) { t = a; face = entering; }
                exit = Math.Min(exit, b);
                if (t > exit) return false;
            }
            return face != null;
        }

        public Entity[] GetEntitiesAround(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null)
            => LoadedEntities.Values.Where(e => e.SidedPos.HorDistanceTo(position) <= horRange && Math.Abs(e.SidedPos.Y - position.Y) <= vertRange && (matches == null || matches(e))).OrderBy(e => e.EntityId).ToArray();

        public Entity GetNearestEntity(Vec3d position, float horRange, float vertRange, ActionConsumable<Entity> matches = null)
            => GetEntitiesAround(position, horRange, vertRange, matches).OrderBy(e => e.SidedPos.SquareDistanceTo(position)).FirstOrDefault();

        /// <summary>The online players whose entity stands in the box of the given half width and half height around the position.</summary>
        public IPlayer[] GetPlayersAround(Vec3d position, float horRange, float vertRange, ActionConsumable<IPlayer> matches = null)
            => AllOnlinePlayers.Where(p => p.Entity != null && Math.Abs(p.Entity.SidedPos.X - position.X) <= horRange && Math.Abs(p.Entity.SidedPos.Z - position.Z) <= horRange
                && Math.Abs(p.Entity.SidedPos.Y - position.Y) <= vertRange && (matches == null || matches(p))).ToArray();

        public IPlayer NearestPlayer(double x, double y, double z)
            => AllOnlinePlayers.Where(p => p.Entity != null).OrderBy(p => p.Entity.SidedPos.SquareDistanceTo(x, y, z)).FirstOrDefault();

        /// <summary>Gives the entity an id, initializes it on this side and loads it; the spawn event fires.</summary>
        public void SpawnEntity(Entity entity)
        {
            if (entity.EntityId == 0) entity.EntityId = nextEntityId++;
            else nextEntityId = Math.Max(nextEntityId, entity.EntityId + 1);
            if (entity.Api == null) entity.Initialize(entity.Properties ?? GetEntityType(entity.Code)?.Clone() ?? new EntityProperties { Code = entity.Code }, api, 0);
            // A spawn placed by its Pos alone (ServerPos left at the origin) keeps that place.
            if (entity.ServerPos.X == 0 && entity.ServerPos.Y == 0 && entity.ServerPos.Z == 0) entity.ServerPos.SetFrom(entity.Pos);
            else entity.Pos.SetFrom(entity.ServerPos);
            LoadedEntities[entity.EntityId] = entity;
            entity.OnEntitySpawn();
            entity.AfterInitialized(true);
            // The client draws the entity with the renderer class its type names.
            if (api is ClientCoreAPI capi && entity.Properties?.Client?.RendererName is string rn && api.Registered.EntityRendererClassNameToTypeMapping.TryGetValue(rn, out var rt))
                entity.Properties.Client.Renderer = (Vintagestory.API.Client.EntityRenderer)Activator.CreateInstance(rt, entity, capi);
            api.EventBase.TriggerEntitySpawn(entity);
        }

        public Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            var e = new EntityItem { Itemstack = itemstack, Code = new AssetLocation("game:item") };
            e.ServerPos.SetPos(position);
            if (velocity != null) e.ServerPos.Motion.Set(velocity);
            SpawnEntity(e);
            return e;
        }

        public Entity SpawnItemEntity(ItemStack itemstack, BlockPos pos, Vec3d velocity = null) => SpawnItemEntity(itemstack, pos.ToCenter(), velocity);

        /// <summary>
        /// A simplified blast that damages entities and clears blocks within the radius: cleared
        /// blocks become air with no item drops, so blockDropChanceMultiplier and
        /// ignitedByPlayerUid have no effect, unlike the game, where blasted blocks can drop as
        /// items.
        /// </summary>
        public void CreateExplosion(BlockPos pos, EnumBlastType blastType, double destructionRadius, double injureRadius, float blockDropChanceMultiplier = 1f, string ignitedByPlayerUid = null)
        {
            var center = pos.ToVec3d().Add(0.5, 0.5, 0.5);
            foreach (var e in GetEntitiesAround(center, (float)injureRadius, (float)injureRadius, e => e.Alive))
            {
                double dist = e.ServerPos.XYZ.DistanceTo(center);
                if (dist <= injureRadius) e.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Explosion, SourcePos = center, Type = EnumDamageType.BluntAttack }, (float)(injureRadius - dist + 1));
            }
            if (blastType == EnumBlastType.EntityBlast) return;
            int r = (int)Math.Ceiling(destructionRadius);
            for (int dx = -r; dx <= r; dx++) for (int dy = -r; dy <= r; dy++) for (int dz = -r; dz <= r; dz++)
            {
                if (dx * dx + dy * dy + dz * dz > destructionRadius * destructionRadius) continue;
                var p = pos.AddCopy(dx, dy, dz);
                var block = BlockAccessor.GetBlock(p);
                if (block.BlockId == 0 || (blastType == EnumBlastType.OreBlast && block.Code?.Path.StartsWith("ore") != true)) continue;
                BlockAccessor.SetBlock(0, p);
            }
        }

        public void DespawnEntity(Entity entity, EntityDespawnData reason)
        {
            entity.OnEntityDespawn(reason);
            entity.State = EnumEntityState.Despawned;
            entity.Properties?.Client?.Renderer?.Dispose();
            LoadedEntities.TryRemove(entity.EntityId, out _);
            api.EventBase.TriggerEntityDespawn(entity, reason);
        }

        /// <summary>
        /// Every PlaySoundAt overload only appends the sound's location to Sounds and returns true;
        /// position, pitch, range, volume and the player argument are ignored, whereas the game
        /// plays or sends the sound to nearby players.
        /// </summary>
        public bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        public bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer, float pitch, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        public bool PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer, EnumSoundType soundType, float pitch, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        public bool PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        public bool PlaySoundAt(AssetLocation location, IPlayer atPlayer, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        public bool PlaySoundAt(AssetLocation location, BlockPos pos, double yOffsetFromCenter, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        public bool PlaySoundAt(AssetLocation location, BlockPos pos, double yOffsetFromCenter, IPlayer dualCallByPlayer, float pitch, float range = 32, float volume = 1) { Sounds.Add(location?.ToString()); return true; }
        /// <summary>Particles draw nothing here; the count of spawns and the last spawn description are kept.</summary>
        public int ParticleSpawnCount;
        public IParticlePropertiesProvider LastParticles;
        public void SpawnParticles(IParticlePropertiesProvider particlePropertiesProvider, IPlayer dualCallByPlayer = null) { ParticleSpawnCount++; LastParticles = particlePropertiesProvider; }
        public void PlaySoundFor(AssetLocation location, IPlayer forPlayer, bool randomizePitch = true, float range = 32, float volume = 1) => Sounds.Add(location?.ToString());
        /// <summary>
        /// Both cube particle overloads have empty bodies, so unlike the game nothing is spawned,
        /// and ParticleSpawnCount and LastParticles are left unchanged.
        /// </summary>
        public void SpawnCubeParticles(Vec3d pos, ItemStack item, float radius, int quantity, float scale = 1, IPlayer dualCallByPlayer = null, Vec3f velocity = null) { }
        public void SpawnCubeParticles(BlockPos blockPos, Vec3d pos, float radius, int quantity, float scale = 1, IPlayer dualCallByPlayer = null, Vec3f velocity = null) { }
        public LandClaims ClaimsImpl { get; } = new LandClaims();
        public ILandClaimAPI Claims => ClaimsImpl;
        /// <summary>
        /// This overload does nothing and, unlike the provider overload above, is not counted in
        /// ParticleSpawnCount, while the game spawns the described particles.
        /// </summary>
        public void SpawnParticles(float quantity, int color, Vec3d minPos, Vec3d maxPos, Vec3f minVelocity, Vec3f maxVelocity, float lifeLength, float gravityEffect, float minSize = 1, EnumParticleModel model = EnumParticleModel.Quad, IPlayer dualCallByPlayer = null) { }

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0) => api.EventBase.RegisterGameTickListener(onGameTick, millisecondInterval, initialDelayOffsetMs);
        public void UnregisterGameTickListener(long listenerId) => api.EventBase.UnregisterGameTickListener(listenerId);
        public long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay) => api.EventBase.RegisterCallback(onDelayedCallback, millisecondDelay);
        public void UnregisterCallback(long listenerId) => api.EventBase.UnregisterCallback(listenerId);
    }
}
