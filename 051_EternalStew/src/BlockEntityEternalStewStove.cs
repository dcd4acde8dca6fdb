/*
 * A stove block entity that burns queued fuel items to heat toward a target temperature and
 * reports that heat to whatever uses it as a heat source. TryAddFuel adds each item's burn
 * duration to a seconds buffer and also queues it as one fuel chunk. A 100 ms tick drains the
 * buffer at a rate taken from the pot block entity directly above, or at half rate without one.
 * The chunk queue drains in step, and the stove heats while burning and cools otherwise. The queue
 * plus the partly burned chunk set how many log elements are drawn, the piece count in the info
 * text and the cap on adding fuel. On the client the same state drives a cached fuel mesh, a
 * looping fire sound and flame particles, and burning needs both buffered fuel and the lit flag
 * that TryIgnite sets.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace EternalStew
{
    public class BlockEntityEternalStewStove : BlockEntity, IHeatSource
    {
        /// <summary>
        /// Total seconds of burn left. This is the real fuel amount; the chunk queue only mirrors
        /// it for drawing and piece counting.
        /// </summary>
        private float storedFuelSeconds = 0f;
        private float furnaceTemperature = 20f;
        /// <summary>
        /// Upper clamp for heating. TryAddFuel can raise it, and nothing in this class lowers it.
        /// </summary>
        private float targetTemperature = 600f;
        private bool isLit = false;
        /// <summary>
        /// Last HasFuel value pushed to the renderer, compared in UpdateFuelVisualState to detect a
        /// change.
        /// </summary>
        private bool hadFuelVisual;
        /// <summary>
        /// Seconds left in the fuel piece now burning. Zero means the next queued piece is dequeued
        /// when consumption continues.
        /// </summary>
        private float drainingChunkSeconds;
        /// <summary>
        /// Burn durations of pieces not yet started, oldest first.
        /// </summary>
        private readonly Queue<float> fuelVisualChunks = new();
        private int lastRenderedFuelLogs;
        private System.Random prng;
        /// <summary>
        /// -1 means nothing has been logged yet, so the first throttled log is not held back.
        /// </summary>
        private long lastRetentionLogMs = -1;
        private const long RetentionLogIntervalMs = 2000;
        /// <summary>
        /// Element names in the oven fuel shape. Only the first N are tesselated to show N logs.
        /// </summary>
        private static readonly string[] OvenFuelElements = new[]
        {
            "firewood1",
            "firewood2",
            "firewood3",
            "firewood4",
            "firewood5",
            "firewood6",
        };

        private const float HeatGainPerSecond = 6f;
        private const float CoolRatePerSecond = 2f;
        /// <summary>
        /// Below this amount the stove counts as empty, which absorbs the float remainders left by
        /// repeated subtraction.
        /// </summary>
        private const float FuelEpsilon = 0.0001f;
        private const int MaxFuelVisualLogs = 6;
        private bool fuelMeshDirty = true;
        private MeshData fuelMesh;
        private ILoadedSound ambientSound;
        private bool ambientPlaying;
        /// <summary>
        /// Cap on fuel pieces, read from config on each use, or 32 when no config is loaded.
        /// </summary>
        private static int MaxFuelItems => EsConfig.Current?.MaxFuelItems ?? 32;

        private const string FuelSecondsAttrKey = "es_fuelSeconds";
        private const string TempAttrKey = "es_temp";
        private const string TargetTempAttrKey = "es_targetTemp";
        private const string IsLitAttrKey = "es_isLit";
        private const string ActiveFuelChunkAttrKey = "es_activeFuelChunk";
        private const string FuelChunksAttrKey = "es_fuelChunks";

        public float CurrentTemperatureC => furnaceTemperature;
        public float TargetTemperatureC => targetTemperature;
        public float FuelBufferSeconds => storedFuelSeconds;
        public bool IsBurning => isLit;
        public bool HasFuel => storedFuelSeconds > 0f;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Seed mixes the position hash with the clock ticks truncated to int, so stoves loaded
            // together still get different flame patterns.
            prng = new System.Random((Pos?.GetHashCode() ?? 0) ^ (int)DateTime.Now.Ticks);
            // Trackers start from the loaded state so the first tick only flags a real change.
            hadFuelVisual = HasFuel;
            lastRenderedFuelLogs = GetVisualLogCount();
            fuelMeshDirty = true;
            RegisterGameTickListener(OnTick, 100);
            UpdateAmbientSoundState();
            LogRetention("initialize", force: true);
        }

        private void OnTick(float dt)
        {
            bool dirty = false;
            if (isLit && storedFuelSeconds > 0f)
            {
                // With the 100 ms tick and a 0.5 multiplier, about 0.05 s of fuel burns per tick.
                float burnRateMult = ResolveBurnRateMultiplier();
                // The amount consumed is capped at what is stored, so the buffer and the chunks
                // never drain past zero.
                float fuelConsumed = Math.Min(storedFuelSeconds, dt * burnRateMult);
                storedFuelSeconds = Math.Max(0f, storedFuelSeconds - fuelConsumed);
                ConsumeVisualFuel(fuelConsumed);
                // Heating runs at a fixed 6°C per second whatever the burn rate, so a 0.1 s tick
                // adds 0.6°C up to the target.
                furnaceTemperature = GameMath.Clamp(furnaceTemperature + (HeatGainPerSecond * dt), 20f, targetTemperature);
                dirty = true;

                // Near-empty clears the buffer, the chunks and the lit flag together; the stove
                // needs a new TryIgnite after refuelling.
                if (storedFuelSeconds <= FuelEpsilon)
                {
                    ClearFuelState();
                }
            }
            else
            {
                float prevTemp = furnaceTemperature;
                // Cooling removes 0.2°C per 0.1 s tick down to 20°C. The 0.01 threshold stops a
                // cold stove from resyncing every tick.
                furnaceTemperature = GameMath.Clamp(furnaceTemperature - (CoolRatePerSecond * dt), 20f, targetTemperature);
                if (Math.Abs(prevTemp - furnaceTemperature) > 0.01f)
                {
                    dirty = true;
                }

                // Any tick without burning drops the lit flag, so a lit stove whose buffer is zero
                // goes out here.
                isLit = false;
            }

            if (dirty)
            {
                LogRetention("tick-dirty");
                MarkDirty();
            }

            // Runs every tick, so chunk changes reach the mesh and the sound even when dirty is
            // false.
            UpdateFuelVisualState();
            UpdateAmbientSoundState();
        }

        public bool TryAddFuel(ItemSlot sourceSlot)
        {
            if (sourceSlot == null || sourceSlot.Itemstack == null) return false;
            if (!BlockEternalStewStove.IsAllowedFuel(sourceSlot.Itemstack)) return false;

            CombustibleProperties combustibleProps = sourceSlot.Itemstack.Collectible?.CombustibleProps;
            if (combustibleProps == null || combustibleProps.BurnDuration <= 0f) return false;

            // Pieces are the queued chunks plus the one partly burned. A buffer without chunks
            // counts as one piece, so 3 queued plus a burning one gives 4, and adding is refused
            // once the count reaches the cap.
            int currentPieces = fuelVisualChunks.Count + (drainingChunkSeconds > 0f ? 1 : 0);
            if (currentPieces == 0 && storedFuelSeconds > 0f)
            {
                currentPieces = 1;
            }

            if (currentPieces >= MaxFuelItems) return false;

            // The full burn duration goes into both the buffer and a new chunk, which keeps the
            // two totals matched.
            storedFuelSeconds += combustibleProps.BurnDuration;
            fuelVisualChunks.Enqueue(combustibleProps.BurnDuration);
            // Fuel without a max temperature counts as 700°C, so it lifts the default 600°C target
            // to 700°C. The target is never lowered here.
            targetTemperature = Math.Max(targetTemperature, combustibleProps.MaxTemperature > 0 ? combustibleProps.MaxTemperature : 700f);

            // Only one item is taken per call.
            sourceSlot.TakeOut(1);
            sourceSlot.MarkDirty();
            MarkDirty();
            UpdateFuelVisualState();
            return true;
        }

        public bool TryIgnite(IPlayer byPlayer)
        {
            // The player argument is not used. Igniting fails if the stove is already lit or has
            // no fuel.
            if (isLit || storedFuelSeconds <= 0f) return false;

            isLit = true;
            MarkDirty();
            UpdateAmbientSoundState();
            return true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            // Missing keys keep the current field values, but the active chunk falls back to 0
            // instead.
            storedFuelSeconds = tree.GetFloat(FuelSecondsAttrKey, storedFuelSeconds);
            furnaceTemperature = tree.GetFloat(TempAttrKey, furnaceTemperature);
            targetTemperature = tree.GetFloat(TargetTempAttrKey, targetTemperature);
            isLit = tree.GetBool(IsLitAttrKey, isLit);
            drainingChunkSeconds = tree.GetFloat(ActiveFuelChunkAttrKey, 0f);
            fuelVisualChunks.Clear();

            // The queue is stored as a count plus keys c0 to cN-1, matching ToTreeAttributes.
            // Entries that are not positive are dropped.
            TreeAttribute queueTree = tree[FuelChunksAttrKey] as TreeAttribute;
            if (queueTree != null)
            {
                int count = queueTree.GetInt("count", 0);
                for (int i = 0; i < count; i++)
                {
                    float chunk = queueTree.GetFloat("c" + i, 0f);
                    if (chunk > 0f)
                    {
                        fuelVisualChunks.Enqueue(chunk);
                    }
                }
            }

            // An empty buffer wipes any loaded chunks and the lit flag, so a saved lit stove with
            // no fuel loads unlit.
            if (storedFuelSeconds <= FuelEpsilon)
            {
                ClearFuelState();
            }
            else if (fuelVisualChunks.Count == 0 && drainingChunkSeconds <= 0f)
            {
                // Legacy save migration: older stoves only had aggregate fuel seconds.
                // Promote that total into one visual chunk so the fuel pile reflects the real stored amount.
                drainingChunkSeconds = storedFuelSeconds;
            }
            // This path also applies updates sent to the client, so the visuals and sound are
            // re-evaluated here.
            UpdateFuelVisualState();
            UpdateAmbientSoundState();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat(FuelSecondsAttrKey, storedFuelSeconds);
            tree.SetFloat(TempAttrKey, furnaceTemperature);
            tree.SetFloat(TargetTempAttrKey, targetTemperature);
            tree.SetBool(IsLitAttrKey, isLit);

            // An empty queue or an unused active chunk has its key removed, which
            // FromTreeAttributes reads back as empty.
            if (fuelVisualChunks.Count > 0)
            {
                var queueTree = new TreeAttribute();
                queueTree.SetInt("count", fuelVisualChunks.Count);
                int index = 0;
                foreach (float chunk in fuelVisualChunks)
                {
                    queueTree.SetFloat("c" + index, chunk);
                    index++;
                }
                tree[FuelChunksAttrKey] = queueTree;
            }
            else
            {
                tree.RemoveAttribute(FuelChunksAttrKey);
            }

            if (drainingChunkSeconds > 0f)
            {
                tree.SetFloat(ActiveFuelChunkAttrKey, drainingChunkSeconds);
            }
            else
            {
                tree.RemoveAttribute(ActiveFuelChunkAttrKey);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            dsc.AppendLine($"Temp: {furnaceTemperature:0.#}°C (Target: {targetTemperature:0.#}°C)");
            dsc.AppendLine($"Status: {(isLit ? "Lit" : "Extinct")}");
            dsc.AppendLine($"Fuel items: {GetFuelPieceCount()}/{MaxFuelItems}");
            dsc.AppendLine($"Fuel buffer: {storedFuelSeconds:0.#}s");
            // The burn rate is looked up live, so it changes when the pot above is placed or
            // removed.
            dsc.AppendLine($"Burn rate: {ResolveBurnRateMultiplier():0.###}x");
        }

        /// <summary>
        /// Counts pieces the same way as TryAddFuel, but returns 0 below the fuel epsilon. Unlike
        /// GetVisualLogCount it is not clamped to six.
        /// </summary>
        private int GetFuelPieceCount()
        {
            if (storedFuelSeconds <= FuelEpsilon) return 0;
            int pieces = fuelVisualChunks.Count + (drainingChunkSeconds > 0f ? 1 : 0);
            if (pieces == 0 && storedFuelSeconds > 0f)
            {
                pieces = 1;
            }

            return pieces;
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            bool baseMeshRendered = base.OnTesselation(mesher, tesselator);
            // The fuel mesh is only added on the client and while there is fuel. A clone is added
            // so the cached mesh itself is not handed to the mesher.
            if (Api is ICoreClientAPI && storedFuelSeconds > 0f)
            {
                MeshData mesh = GetFuelMesh(tesselator);
                if (mesh != null)
                {
                    mesher.AddMeshData(mesh.Clone());
                }
            }

            return baseMeshRendered;
        }

        private MeshData GetFuelMesh(ITesselatorAPI tesselator)
        {
            var capi = Api as ICoreClientAPI;
            if (capi == null) return null;
            // The cached mesh is reused until Initialize or UpdateFuelVisualState sets the dirty
            // flag.
            if (!fuelMeshDirty && fuelMesh != null) return fuelMesh;

            var shapeLoc = new AssetLocation("game", "shapes/block/clay/ovenfuel.json");
            Shape shape = Shape.TryGet(capi, shapeLoc);
            if (shape == null) return null;

            var textureSource = new OvenFuelTextureSource(capi, shape);
            int visibleLogs = GameMath.Clamp(GetVisualLogCount(), 0, MaxFuelVisualLogs);
            if (visibleLogs <= 0)
            {
                // Zero logs caches null and clears the flag, so repeated tesselation does not
                // reload the shape.
                fuelMesh = null;
                fuelMeshDirty = false;
                return null;
            }

            // With 4 visible logs, only elements firewood1 to firewood4 are tesselated.
            string[] visibleElements = OvenFuelElements.Take(visibleLogs).ToArray();
            capi.Tesselator.TesselateShape("eternalstew-ovenfuel", shape, out MeshData mesh, textureSource, null, 0, 0, 0, null, visibleElements);

            var pos = Api.World.BlockAccessor.GetBlock(Pos);
            string side = pos?.Variant?["side"];
            // The mesh turns about the block centre by the block's side variant. East turns 270°,
            // south 180° and west 90°; any other value or no variant turns 0°.
            float stoveRotationY = side switch
            {
                "east" => 270f,
                "south" => 180f,
                "west" => 90f,
                _ => 0f,
            };
            if (stoveRotationY != 0f)
            {
                mesh.Rotate(new Vec3f(0.5f, 0f, 0.5f), 0f, GameMath.DEG2RAD * stoveRotationY, 0f);
            }

            fuelMesh = mesh;
            fuelMeshDirty = false;
            return fuelMesh;
        }

        private void UpdateFuelVisualState()
        {
            bool hasFuel = HasFuel;
            int logsVisible = GetVisualLogCount();
            // The mesh is rebuilt only when fuel presence or the visible log count changes.
            // Because the count caps at six, burning through pieces beyond six changes nothing on
            // screen.
            if (hasFuel != hadFuelVisual || logsVisible != lastRenderedFuelLogs)
            {
                hadFuelVisual = hasFuel;
                lastRenderedFuelLogs = logsVisible;
                fuelMeshDirty = true;
                // This can run from FromTreeAttributes before Initialize has set Api, so the
                // redraw request is skipped then.
                if (Api != null)
                {
                    LogRetention("fuel-visual-dirty");
                    MarkDirty(true);
                }
            }
        }

        private void UpdateAmbientSoundState()
        {
            var capi = Api as ICoreClientAPI;
            if (capi == null) return;

            // Runs on the client only. The sound loads on first need and stays loaded while
            // stopped, and ambientPlaying makes Start and Stop happen only on transitions.
            bool shouldPlay = isLit && storedFuelSeconds > 0f;
            if (shouldPlay && ambientSound == null)
            {
                ambientSound = capi.World.LoadSound(new SoundParams
                {
                    Location = new AssetLocation("game:sounds/environment/fireplace"),
                    ShouldLoop = true,
                    Range = 8f,
                    ReferenceDistance = 2f,
                    Volume = 0.45f,
                    Position = new Vec3f(Pos.X + 0.5f, Pos.Y + 0.25f, Pos.Z + 0.5f)
                });
            }

            if (ambientSound == null) return;
            // The position is set on every call.
            ambientSound.SetPosition(new Vec3f(Pos.X + 0.5f, Pos.Y + 0.25f, Pos.Z + 0.5f));

            if (shouldPlay && !ambientPlaying)
            {
                ambientSound.Start();
                ambientPlaying = true;
            }
            else if (!shouldPlay && ambientPlaying)
            {
                ambientSound.Stop();
                ambientPlaying = false;
            }
        }

        private void DisposeAmbientSound()
        {
            if (ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
            }

            // Clearing the sound and the flag lets a later UpdateAmbientSoundState load the sound
            // again.
            ambientPlaying = false;
        }

        private void ConsumeVisualFuel(float seconds)
        {
            if (seconds <= 0f) return;

            // Takes fuel from chunks oldest first. With 0.03 left in the active chunk, [40] queued
            // and 0.05 to burn, it takes 0.03, dequeues 40 and takes 0.02, leaving 39.98. If the
            // queue runs out, it stops with seconds still left.
            while (seconds > 0f)
            {
                if (drainingChunkSeconds <= 0f)
                {
                    if (fuelVisualChunks.Count == 0)
                    {
                        break;
                    }

                    drainingChunkSeconds = fuelVisualChunks.Dequeue();
                }

                float consume = Math.Min(drainingChunkSeconds, seconds);
                drainingChunkSeconds -= consume;
                seconds -= consume;

                // Tiny remainders snap to zero so a sliver does not count as a whole piece.
                if (drainingChunkSeconds < FuelEpsilon)
                {
                    drainingChunkSeconds = 0f;
                }
            }
        }

        private void ClearFuelState()
        {
            storedFuelSeconds = 0f;
            isLit = false;
            drainingChunkSeconds = 0f;
            fuelVisualChunks.Clear();
        }

        private int GetVisualLogCount()
        {
            if (storedFuelSeconds <= FuelEpsilon) return 0;
            int logs = fuelVisualChunks.Count;
            if (drainingChunkSeconds > 0f)
            {
                logs += 1;
            }

            if (logs == 0 && storedFuelSeconds > 0f)
            {
                logs = 1;
            }

            // Eight pieces, 7 queued plus 1 burning, clamp to 6 logs.
            return GameMath.Clamp(logs, 0, MaxFuelVisualLogs);
        }

        public void RenderParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking, AdvancedParticleProperties[] particles)
        {
            if (!IsBurning || storedFuelSeconds <= 0f || particles == null || particles.Length == 0)
            {
                return;
            }

            if (prng == null)
            {
                prng = new System.Random((Pos?.GetHashCode() ?? 0) ^ (int)DateTime.Now.Ticks);
            }

            // Fuel buffer capped at 90 s, used by ShouldSkipParticle as a spawn chance.
            float fuelWindow = GameMath.Clamp(storedFuelSeconds, 0f, 90f);
            int logs = Math.Max(1, GetVisualLogCount());
            // With more than three logs the flames sit higher: base Y rises by 3/32 instead of
            // 1/32.
            bool veryFullStock = logs > 3;

            var speed = new double[4];
            var width = new float[4];

            // Indices 0 to 3 are base flames that roll random offsets. Higher indices reuse the
            // offsets of flame 0 or 1 through i % 2, and those arrays are new on every call.
            for (int i = 0; i < particles.Length; i++)
            {
                if (ShouldSkipParticle(i, fuelWindow))
                {
                    continue;
                }

                // With fewer than three logs, upper flames whose borrowed width is above the
                // threshold are dropped. With 2 logs the threshold is 0.54, so only the 0.66 to
                // 0.74 width band is cut; with 1 log it is 0.34, so only the lowest band is kept.
                if (i >= 4 && logs < 3)
                {
                    bool included = false;
                    float threshold = logs * 0.2f + 0.14f;
                    if (!included && width[i % 2] > threshold)
                    {
                        continue;
                    }
                }

                var particle = particles[i];
                if (particle == null)
                {
                    continue;
                }

                // Wind is turned off for every flame spawned here.
                particle.WindAffectednesAtPos = 0f;
                particle.basePos.X = pos.X;
                particle.basePos.Y = pos.Y + (veryFullStock ? 0.09375f : 0.03125f);
                particle.basePos.Z = pos.Z;
                if (i >= 4)
                {
                    particle.basePos.Z += width[i % 2];
                    particle.basePos.X += speed[i % 2];
                    particle.basePos.Y += (veryFullStock ? 4 : 3) / 32f;
                    particle.basePos.X -= veryFullStock ? 0.08f : 0.12f;
                }
                else
                {
                    // The X offset falls in 0.33 to 0.73. The Z offset is 0.26 plus 0, 0.2 or 0.4
                    // plus up to 0.08.
                    speed[i] = prng.NextDouble() * 0.4f + 0.33f;
                    width[i] = 0.26f + (prng.Next(0, 3) * 0.2f) + ((float)prng.NextDouble() * 0.08f);
                }

                manager.Spawn(particle);
            }
        }

        private bool ShouldSkipParticle(int index, float fuelWindow)
        {
            // Indices 0 to 3 are never skipped. Index 12 and up is kept with chance (window+1)/90,
            // so about half at 45 s of fuel.
            if (index >= 12 && prng.Next(0, 90) > fuelWindow)
            {
                return true;
            }

            // Indices 8 to 11 are always kept once fuel is above 11 s.
            if (index >= 8 && index < 12 && prng.Next(0, 12) > fuelWindow)
            {
                return true;
            }

            // Every index from 4 up is also dropped on a one-in-six roll.
            if (index >= 4 && prng.Next(0, 6) == 0)
            {
                return true;
            }

            return false;
        }

        public override void OnBlockUnloaded()
        {
            // The forced log runs before the base unload, while Api and Pos are still set.
            LogRetention("unloaded", force: true);
            base.OnBlockUnloaded();
            DisposeAmbientSound();
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            DisposeAmbientSound();
        }

        /// <summary>IHeatSource: heat that ramps with temp, up to 8 at the target temperature.</summary>
        public float GetHeatStrength(IWorldAccessor world, BlockPos heatSourcePos, BlockPos heatReceiverPos)
        {
            // Scale: linear from 20°C (cold) to target temp, max ~8 units at target
            float targetC = Math.Max(targetTemperature, 21f);
            // Heat runs in a straight line from 0 at 20°C to 8 at the target. At 310°C with a
            // 600°C target, 290/580 × 8 = 4; the floor of 21 keeps the divisor from reaching zero.
            float frac = (furnaceTemperature - 20f) / (targetC - 20f);
            return Math.Max(frac * 8f, 0f);
        }

        private void LogRetention(string reason, bool force = false)
        {
            // Logs only when the debug flag is on and only on the server. Calls without force are
            // throttled to one every 2000 ms.
            if (!EsDebugFlags.LogChunkRetention)
            {
                return;
            }

            var api = Api;
            if (api == null || api.Side != EnumAppSide.Server || api.World == null || Pos == null)
            {
                return;
            }

            long now = api.World.ElapsedMilliseconds;
            if (!force && lastRetentionLogMs > 0 && now - lastRetentionLogMs < RetentionLogIntervalMs)
            {
                return;
            }

            lastRetentionLogMs = now;
            Vec3i chunkCoord = GetChunkCoord(Pos);
            api.Logger.Notification(
                "[EternalStew] Stove {0} pos={1},{2},{3} chunk={4},{5},{6} lit={7} fuel={8:0.#} temp={9:0.#}C",
                reason,
                Pos.X,
                Pos.Y,
                Pos.Z,
                chunkCoord.X,
                chunkCoord.Y,
                chunkCoord.Z,
                isLit,
                storedFuelSeconds,
                furnaceTemperature);
        }

        private static Vec3i GetChunkCoord(BlockPos pos)
        {
            if (pos == null)
            {
                return new Vec3i();
            }

            // Floor division keeps negative coordinates in the right chunk: X = -1 gives chunk -1,
            // where plain integer division would give 0.
            int chunkSize = GlobalConstants.ChunkSize;
            return new Vec3i(
                (int)Math.Floor((double)pos.X / chunkSize),
                (int)Math.Floor((double)pos.Y / chunkSize),
                (int)Math.Floor((double)pos.Z / chunkSize));
        }

        private float ResolveBurnRateMultiplier()
        {
            if (Api?.World == null) return 1f;

            // Only the pot directly one block up sets the burn rate.
            var potEntity = Api.World.BlockAccessor.GetBlockEntity(Pos.UpCopy()) as BlockEntityEternalStewPot;
            if (potEntity != null)
            {
                return potEntity.GetBurnRateMultiplier();
            }

            return 0.5f; // default: unattached = 50% rate
        }

        /// <summary>Resolves the oven fuel shape's textures in the block texture atlas. Handles missing textures gracefully.</summary>
        private class OvenFuelTextureSource : ITexPositionSource
        {
            private readonly ICoreClientAPI capi;
            private readonly Shape shape;

            public OvenFuelTextureSource(ICoreClientAPI capi, Shape shape)
            {
                this.capi = capi;
                this.shape = shape;
            }

            public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    AssetLocation loc;
                    // The shape's own texture mapping is tried first; otherwise the code itself is
                    // used as the asset location.
                    if (shape.Textures == null || !shape.Textures.TryGetValue(textureCode, out loc))
                    {
                        loc = new AssetLocation(textureCode);
                    }

                    var pos = capi.BlockTextureAtlas[loc];
                    if (pos == null)
                    {
                        int textureSubId;
                        // A texture not yet in the atlas is inserted. If that fails, a warning is
                        // logged and the unknown texture is returned, so tesselation still
                        // completes.
                        if (!capi.BlockTextureAtlas.GetOrInsertTexture(loc, out textureSubId, out pos))
                        {
                            capi.World.Logger.Warning("[EternalStew] Missing ovenfuel texture {0}", loc);
                            return capi.BlockTextureAtlas.UnknownTexturePosition;
                        }
                    }

                    return pos;
                }
            }
        }
    }
}
