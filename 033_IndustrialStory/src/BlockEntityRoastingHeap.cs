using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    /// <summary>
    /// State of a <see cref="BlockRoastingHeap"/> pile:
    ///
    ///   * <see cref="Burning"/>     - the firewood pile is lit; once a second it ignites other heaps
    ///                                 touching this one on any of its six sides.
    ///   * <see cref="Burnt"/>       - after <see cref="BurnHours"/> in-game hours of burning, the firewood
    ///                                 collapses into a woodash layer mesh; it still holds roastables but
    ///                                 no longer radiates heat.
    ///   * <see cref="Roastables"/>  - items sitting directly on top. When the pile turns to ash,
    ///                                 anything with a <c>SmeltedStack</c> is turned into it.
    ///
    /// Implements <see cref="ITexPositionSource"/> for its own tesselation pass and
    /// <see cref="IHeatSource"/> for nearby heat receivers.
    /// </summary>
    public partial class BlockEntityRoastingHeap : BlockEntity, ITexPositionSource, IHeatSource
    {
        /// <summary>Firewood voxels that make up the full heap.</summary>
        public const int FirewoodCount = 16;

        /// <summary>Maximum roastable stacks per heap.</summary>
        public const int MaxRoastables = 12;

        /// <summary>In-game hours of continuous burning before the firewood collapses into ash.</summary>
        public const double BurnHours = 12;

        /// <summary>Voxel height of the unburnt firewood pile mesh.</summary>
        private const int FirewoodVoxels = 8;

        private List<ItemStack> roastables = new();
        private int ashLayers;
        private bool burning;
        private bool burnt;

        /// <summary>In-game calendar hours when ignition started. Compared
        /// against <see cref="BurnHours"/> in later ticks.</summary>
        private double burnStartHours;

        /// <summary>Y-axis rotation of the pile mesh.</summary>
        private float meshAngle;

        /// <summary>True once the client has received the heap's data. Until then the
        /// heap tesselates nothing.</summary>
        private bool dataReceived;

        /// <summary>
        /// Keyed by block position and shared across threads; each entry is removed by the entity
        /// at that position once it initializes on the client.
        /// </summary>
        internal static readonly ConcurrentDictionary<BlockPos, float> PendingMeshAngles = new();

        private static readonly Vec3f CenterOrigin = new Vec3f(0.5f, 0f, 0.5f);

        public bool Burning => burning;
        public bool Burnt => burnt;

        /// <summary>True if a fresh fire can be lit here. Once burnt, additional ignition is a no-op
        /// since we've already replaced the firewood with ash.</summary>
        public bool CanIgnite => !burning && !burnt;

        /// <summary>True if a roastable may still be added. Bounded by <see cref="MaxRoastables"/>.</summary>
        public bool CanAddRoastable => !burning && !burnt && roastables.Count < MaxRoastables;

        private int PileVoxels
        {
            get
            {
                if (!burnt) return FirewoodVoxels;
                // Each ash layer is two voxels, so ashLayers 2..4 from ConvertToAsh gives 4..8
                // voxels; the clamp keeps a loaded zero or oversized count inside 2..16.
                return GameMath.Clamp(ashLayers * 2, 2, FirewoodCount);
            }
        }

        private float PileTopY => PileVoxels / 16f;

        // -------------------------------------------------------------------
        //  Texture source + tesselation
        // -------------------------------------------------------------------

        /// <summary>Client API grabbed at Initialize; null on the server.</summary>
        private ICoreClientAPI capi;

        private ILoadedSound ambientSound;

        public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                // Every face of the block shape gets the same texture, chosen by state; the
                // requested code is ignored.
                string code = burning ? "ember" : burnt ? "ash" : "firewood";
                return capi.BlockTextureAtlas.Positions[Block.Textures[code].Baked.TextureSubId];
            }
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            // Only the client has a tesselator; false lets the engine fall back to the default
            // handling.
            if (capi == null) return false;
            // Returning true with no mesh keeps the default block mesh from being drawn while the
            // heap has no state yet, so it never flashes as unburnt firewood before sync.
            if (!dataReceived) return true;

            AddPileMesh(mesher);
            AddItemMeshes(mesher);
            return true;
        }

        private void AddPileMesh(ITerrainMeshPool mesher)
        {
            MeshData mesh = null;
            if (burnt)
            {
                Shape ashShape = capi.TesselatorManager.GetCachedShape(
                    new AssetLocation("game:block/basic/layers/" + GameMath.Clamp(ashLayers * 2, 2, FirewoodCount) + "voxel"));
                if (ashShape == null) return;
                capi.Tesselator.TesselateShape("roastingheap-ash", ashShape, out mesh, this);
            }
            else
            {
                Shape firewoodShape = Shape.TryGet(capi, new AssetLocation("game:shapes/block/wood/firewoodpile.json"));
                if (firewoodShape == null) return;
                // Always 8, the half-height firewood pile; the clamp only guards the range the
                // shape accepts.
                int voxels = GameMath.Clamp(FirewoodVoxels, 1, FirewoodCount);
                var firewoodTextureSource = new FirewoodTextureSource(capi, firewoodShape);
                capi.Tesselator.TesselateShape("roastingheap-firewood", firewoodShape, out mesh, firewoodTextureSource,
                    null, 0, 0, 0, voxels);
            }

            if (mesh == null) return;

            if (meshAngle != 0f)
            {
                // Rotation is about the block centre, so the pile spins in place instead of
                // swinging out of its cell.
                mesh.Rotate(CenterOrigin, 0f, meshAngle, 0f);
            }

            // Glowing embers while lit.
            if (burning)
            {
                for (int i = 0; i < mesh.FlagsCount; i++)
                    mesh.Flags[i] |= 196;
            }

            mesher.AddMeshData(mesh, 1);
        }

        // -------------------------------------------------------------------
        //  Initialization & server logic
        // -------------------------------------------------------------------

        public override void Initialize(ICoreAPI api)
        {
            // Fetched before base.Initialize so the burning behavior's delegates can be wired
            // below before any fire tick runs; ShouldBurn and OnCanBurn read this heap's own
            // state, so fire only lives while the heap is burning.
            var burningBehavior = GetBehavior<BEBehaviorBurning>();
            base.Initialize(api);
            capi = api as ICoreClientAPI;

            // The block's placement code can stash the angle under this position before the entity
            // exists on the client; taking it here lets the first tesselation use the right
            // rotation without waiting for a sync.
            if (api.Side == EnumAppSide.Client && PendingMeshAngles.TryRemove(Pos, out float cachedAngle))
            {
                meshAngle = cachedAngle;
                dataReceived = true;
            }
            if (burningBehavior != null)
            {
                burningBehavior.ShouldBurn = () => burning;
                burningBehavior.OnCanBurn = (pos) => pos == Pos && burning;
                burningBehavior.OnFireTick = OnFireTick;
                burningBehavior.OnFireDeath = OnFireDeath;
                burningBehavior.FuelPos = Pos.Copy();
                burningBehavior.FirePos = Pos.UpCopy(1);
            }

            // Client restoring a still-burning heap (re-entered chunk view range):
            // start the looping flame sound.
            if (burning && api.Side == EnumAppSide.Client)
            {
                StartAmbientSound();
            }
        }

        /// <summary>Sets the pile's mesh rotation and syncs it.</summary>
        public void SetMeshAngle(float angle)
        {
            meshAngle = angle;
            MarkDirty(true);
        }

        /// <summary>Add one roastable item slot here; returns false if already at cap.
        /// Stack is clone-once because the player holds the original.</summary>
        public bool TryAddRoastable(ItemStack stack)
        {
            if (stack == null || !CanAddRoastable) return false;
            // Only one item is taken from the offered stack; the caller keeps and reduces its own
            // stack.
            var clone = stack.Clone();
            clone.StackSize = 1;
            roastables.Add(clone);
            Api.World.PlaySoundAt(new AssetLocation("game:sounds/player/build"), Pos, 0, null, true, 32);
            MarkDirty(true);
            return true;
        }

        /// <summary>Marks the heap burning and places the fire through the burning behavior.</summary>
        public void TryIgnite()
        {
            if (!CanIgnite) return;
            burning = true;
            // Start time is in calendar hours, so burning keeps counting across unloads and time
            // skips; a heap loaded after twelve hours collapses on its first fire tick.
            burnStartHours = Api.World.Calendar.TotalHours;
            // The fire sits one block above the heap, with the heap itself as the fuel position.
            GetBehavior<BEBehaviorBurning>()?.OnFirePlaced(Pos.UpCopy(1), Pos.Copy(), null, false);
            MarkDirty(true);
        }

        private float fireTickAccum;
        private void OnFireTick(float dt)
        {
            if (!burning) return;
            // Accumulate dt and only act once a second.
            fireTickAccum += dt;
            // Ticks arrive many times a second; this limits neighbour lookups and the burn-time
            // check to about once per second. Leftover time past one second is dropped, not
            // carried.
            if (fireTickAccum < 1f) return;
            fireTickAccum = 0;

            // Spread to heaps on all six sides.
            foreach (var face in BlockFacing.ALLFACES)
            {
                // Neighbours already burning or burnt ignore this through CanIgnite, so two
                // touching heaps do not keep restarting each other.
                if (Api.World.BlockAccessor.GetBlockEntity(Pos.AddCopy(face)) is BlockEntityRoastingHeap heap)
                    heap.TryIgnite();
            }

            if (Api.World.Calendar.TotalHours - burnStartHours >= BurnHours)
            {
                ConvertToAsh();
            }
        }

        private void OnFireDeath(bool consumeFuel)
        {
            // A burnt heap has already handled its own fire shutdown in ConvertToAsh. This branch
            // covers fire put out early, which leaves the firewood unburnt and able to be lit
            // again.
            if (!burnt && burning)
            {
                burning = false;
                MarkDirty(true);
            }
        }

        private void ConvertToAsh()
        {
            burnt = true;
            burning = false;
            // Random 2..4 layers, so a collapsed heap shows and drops 4, 6 or 8 ash.
            ashLayers = 2 + Api.World.Rand.Next(3); // each woodash layer = 2 voxels
            // Anything with a smelted form becomes that form when the firewood collapses into ash.
            for (int i = 0; i < roastables.Count; i++)
                roastables[i] = RoastItem(roastables[i]);
            // State is flipped before killing the fire, so the OnFireDeath callback this can
            // trigger sees burnt and does nothing.
            GetBehavior<BEBehaviorBurning>()?.KillFire(false);
            MarkDirty(true);
        }

        /// <summary>Convert a cookable into its <c>SmeltedStack</c>, divided by its smelted ratio;
        /// stacks without a smelted form are returned unchanged.</summary>
        private ItemStack RoastItem(ItemStack stack)
        {
            var cprops = stack.Collectible.CombustibleProps;
            if (cprops?.SmeltedStack?.ResolvedItemstack != null)
            {
                // A ratio of zero or less is treated as 1 to avoid dividing by zero.
                int ratio = cprops.SmeltedRatio > 0 ? cprops.SmeltedRatio : 1;
                var smelted = cprops.SmeltedStack.ResolvedItemstack.Clone();
                // Each roastable holds one item, so with a ratio of 4 this gives 1/4 = 0, raised
                // to 1. Every roastable item with a smelted form yields at least one output.
                smelted.StackSize = Math.Max(1, stack.StackSize / ratio);
                return smelted;
            }
            return stack;
        }

        /// <summary>IHeatSource implementation. Returns a fixed strength while burning.</summary>
        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            if (!burning) return 0;
            return 7f;
        }

        /// <summary>Server-side: spawns the firewood (or ash) and all roastables as item entities.</summary>
        public void DropContents()
        {
            // Item entities are spawned by the server only; on the client this is a no-op, so
            // drops are not duplicated.
            if (Api.Side != EnumAppSide.Server) return;

            Vec3d dropPos = Pos.ToVec3d().Add(0.5, 0.25, 0.5);
            if (burnt)
            {
                Item ash = Api.World.GetItem(new AssetLocation("industrialstory:woodash"));
                if (ash != null)
                    Api.World.SpawnItemEntity(new ItemStack(ash, ashLayers * 2), dropPos);
            }
            else
            {
                Item firewood = Api.World.GetItem(new AssetLocation("game:firewood"));
                if (firewood != null)
                    Api.World.SpawnItemEntity(new ItemStack(firewood, FirewoodCount), dropPos);
            }

            foreach (var roastable in roastables)
            {
                if (roastable != null)
                    Api.World.SpawnItemEntity(roastable.Clone(), dropPos);
            }
        }

        // -------------------------------------------------------------------
        //  Sound
        // -------------------------------------------------------------------

        private void StartAmbientSound()
        {
            if (capi == null) return;
            // Guards against a second looping instance when sync and Initialize both ask to start
            // it.
            if (ambientSound == null || !ambientSound.IsPlaying)
            {
                ambientSound = capi.World.LoadSound(new SoundParams
                {
                    Location = new AssetLocation("game:sounds/effect/embers.ogg"),
                    ShouldLoop = true,
                    Position = Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    Volume = 1f
                });
                ambientSound?.Start();
            }
        }

        private void StopAmbientSound()
        {
            ambientSound?.Stop();
            ambientSound?.Dispose();
            ambientSound = null;
        }

        // -------------------------------------------------------------------
        //  Persistence & info
        // -------------------------------------------------------------------

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // Kept so the client only starts or stops the flame sound when burning actually
            // changes, not on every resync.
            bool wasBurning = burning;

            ashLayers = tree.GetInt("ashLayers");
            burning = tree.GetBool("burning");
            burnt = tree.GetBool("burnt");
            burnStartHours = tree.GetDouble("burnStartHours");
            meshAngle = tree.GetFloat("meshAngle");

            int count = tree.GetInt("roastableCount");
            // The count is read back as written; null or unresolvable entries are skipped, so the
            // list may come back shorter than the saved count.
            roastables = new List<ItemStack>(count);
            for (int i = 0; i < count; i++)
            {
                ItemStack stack = tree.GetItemstack("roastable" + i);
                if (stack != null)
                {
                    // Stacks from the tree only carry codes; they must be resolved against the
                    // world before their Collectible is read for roasting or rendering.
                    if (stack.ResolveBlockOrItem(worldForResolving))
                        roastables.Add(stack);
                }
            }

            if (worldForResolving?.Side == EnumAppSide.Client) dataReceived = true;
            if (Api?.Side == EnumAppSide.Client)
            {
                dataReceived = true;
                // Forces a retesselation so a change in state, angle or roastables shows up right
                // away.
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
                if (burning && !wasBurning) StartAmbientSound();
                if (!burning && wasBurning) StopAmbientSound();
            }
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("ashLayers", ashLayers);
            tree.SetBool("burning", burning);
            tree.SetBool("burnt", burnt);
            tree.SetDouble("burnStartHours", burnStartHours);
            tree.SetFloat("meshAngle", meshAngle);
            tree.SetInt("roastableCount", roastables.Count);
            for (int i = 0; i < roastables.Count; i++)
            {
                tree.SetItemstack("roastable" + i, roastables[i]);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            if (burning)
            {
                // Truncated to whole hours; once past the burn time it can go negative before the
                // next tick converts the heap, so it is clamped to zero.
                int hoursLeft = (int)(burnStartHours + BurnHours - Api.World.Calendar.TotalHours);
                dsc.AppendLine(Lang.Get("industrialstory:roastingheap-burning", Math.Max(0, hoursLeft)));
            }
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            StopAmbientSound();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            StopAmbientSound();
        }

        // -------------------------------------------------------------------
        //  Texture sources
        // -------------------------------------------------------------------

        private class FirewoodTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly Shape shape;

            public FirewoodTextureSource(ICoreClientAPI capi, Shape shape)
            {
                this.capi = capi;
                this.shape = shape;
            }

            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    // Firewood textures come from the shape file itself, not from this block's
                    // texture set.
                    if (shape.Textures != null && shape.Textures.TryGetValue(textureCode, out AssetLocation location))
                    {
                        capi.BlockTextureAtlas.GetOrInsertTexture(location, out _, out TextureAtlasPosition texPos);
                        if (texPos != null) return texPos;
                    }
                    return capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }
        }

        private class DisplayItemTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly CollectibleObject obj;
            private readonly Shape shape;

            public DisplayItemTextureSource(ICoreClientAPI capi, CollectibleObject obj, Shape shape)
            {
                this.capi = capi;
                this.obj = obj;
                this.shape = shape;
            }

            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    // Texture lookup order is the item's or block's own code, then its "all"
                    // entry, then the shape's own mapping, then the code itself as an asset path.
                    IDictionary<string, CompositeTexture> textures = obj is Item item
                        ? item.Textures
                        : (obj as Block).Textures;

                    AssetLocation location = null;
                    if (textures != null && textures.TryGetValue(textureCode, out CompositeTexture tex))
                        location = tex.Baked?.BakedName;
                    if (location == null && textures != null && textures.TryGetValue("all", out tex))
                        location = tex.Baked?.BakedName;
                    if (location == null)
                        shape?.Textures?.TryGetValue(textureCode, out location);
                    if (location == null)
                        location = new AssetLocation(textureCode);

                    TextureAtlasPosition texPos = capi.BlockTextureAtlas[location];
                    if (texPos == null)
                        capi.BlockTextureAtlas.GetOrInsertTexture(location, out _, out texPos);

                    return texPos ?? capi.BlockTextureAtlas.UnknownTexturePosition;
                }
            }
        }
    }
}
