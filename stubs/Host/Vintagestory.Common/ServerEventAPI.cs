// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>The server's events; the host's Trigger* methods call their subscribers.</summary>
    public class ServerEventAPI : EventApiBase, IServerEventAPI
    {
        public event PlayerDelegate PlayerCreate;
        public event ChunkColumnLoadedDelegate ChunkColumnLoaded;
        public event ChunkDirtyDelegate ChunkDirty;
        public event ChunkColumnUnloadDelegate ChunkColumnUnloaded;
        public void TriggerChunkColumnUnloaded(Vintagestory.API.MathTools.Vec3i chunkCoord) => ChunkColumnUnloaded?.Invoke(chunkCoord);
        public void TriggerChunkColumnLoaded(Vintagestory.API.MathTools.Vec2i chunkCoord, IWorldChunk[] chunks) => ChunkColumnLoaded?.Invoke(chunkCoord, chunks);
        public void TriggerChunkDirty(Vintagestory.API.MathTools.Vec3i chunkCoord, IWorldChunk chunk, EnumChunkDirtyReason reason) => ChunkDirty?.Invoke(chunkCoord, chunk, reason);
        public event PlayerDelegate PlayerRespawn;
        public event PlayerDelegate PlayerJoin;
        public event PlayerDelegate PlayerNowPlaying;
        public event PlayerDelegate PlayerLeave;
        public event PlayerDelegate PlayerDisconnect;
        public event PlayerDeathDelegate PlayerDeath;
        public event Action SaveGameLoaded;
        public event Action SaveGameCreated;
        public event Action GameWorldSave;
        public event BlockBreakDelegate BreakBlock;
        public event BlockBrokenDelegate DidBreakBlock;
        public event BlockPlacedDelegate DidPlaceBlock;
        public event BlockUsedDelegate DidUseBlock;
        public event CanUseDelegate CanUseBlock;
        public event Func<IServerPlayer, ActiveSlotChangeEventArgs, EnumHandling> BeforeActiveSlotChanged;

        /// <summary>Asks the handlers before a player's active hotbar slot changes; false when one refused it.</summary>
        public bool TriggerBeforeActiveSlotChanged(IServerPlayer player, ActiveSlotChangeEventArgs args)
        {
            if (BeforeActiveSlotChanged == null) return true;
            foreach (Func<IServerPlayer, ActiveSlotChangeEventArgs, EnumHandling> d in BeforeActiveSlotChanged.GetInvocationList())
                if (d(player, args) != EnumHandling.PassThrough) return false;
            return true;
        }

        public event Action<IServerPlayer, ActiveSlotChangeEventArgs> AfterActiveSlotChanged;
        public void TriggerAfterActiveSlotChanged(IServerPlayer player, ActiveSlotChangeEventArgs args) => AfterActiveSlotChanged?.Invoke(player, args);

        public readonly Dictionary<EnumServerRunPhase, List<Action>> RunPhaseHandlers = new Dictionary<EnumServerRunPhase, List<Action>>();

        public void ServerRunPhase(EnumServerRunPhase runPhase, Action handler)
        {
            if (!RunPhaseHandlers.TryGetValue(runPhase, out var list)) RunPhaseHandlers[runPhase] = list = new List<Action>();
            list.Add(handler);
        }

        public void Timer(Action handler, double interval) => RegisterGameTickListener(dt => handler(), (int)(interval * 1000));

        public readonly List<(ChunkColumnGenerationDelegate handler, EnumWorldGenPass pass, string worldType)> ChunkColumnGenerationHandlers = new List<(ChunkColumnGenerationDelegate, EnumWorldGenPass, string)>();

        public void ChunkColumnGeneration(ChunkColumnGenerationDelegate handler, EnumWorldGenPass pass, string forWorldType)
            => ChunkColumnGenerationHandlers.Add((handler, pass, forWorldType));

        public event TrySpawnEntityDelegate OnTrySpawnEntity;

        /// <summary>Asks every spawn handler; false when one of them refuses the spawn.</summary>
        public bool TriggerTrySpawnEntity(IBlockAccessor blockAccessor, ref Vintagestory.API.Common.Entities.EntityProperties properties, Vintagestory.API.MathTools.Vec3d spawnPosition, long herdId)
        {
            if (OnTrySpawnEntity == null) return true;
            foreach (TrySpawnEntityDelegate handler in OnTrySpawnEntity.GetInvocationList())
                if (!handler(blockAccessor, ref properties, spawnPosition, herdId)) return false;
            return true;
        }

        public readonly List<(Action handler, string worldType)> InitWorldGeneratorHandlers = new List<(Action, string)>();

        public void InitWorldGenerator(Action handler, string forWorldType) => InitWorldGeneratorHandlers.Add((handler, forWorldType));

        /// <summary>Runs the world generators' setup handlers for a world type, in the order they were registered.</summary>
        public void TriggerInitWorldGenerator(string worldType)
        {
            foreach (var (handler, type) in InitWorldGeneratorHandlers.ToArray())
                if (type == null || type == worldType) handler();
        }

        WorldGenBlockAccessor worldgenBlockAccessor;
        /// <summary>The world-generation thread; it holds every column handed to TriggerChunkColumnGeneration.</summary>
        public WorldGenBlockAccessor WorldgenBlockAccessor => worldgenBlockAccessor ??= new WorldGenBlockAccessor((WorldImpl)World);

        /// <summary>The stand-in's world-generation thread runs from the start, so the handler gets it at once.</summary>
        public void GetWorldgenBlockAccessor(WorldGenThreadDelegate handler) => handler(WorldgenBlockAccessor);

        /// <summary>Runs the handlers of one pass for a world type on a column, in the order they were registered.</summary>
        public void TriggerChunkColumnGeneration(IChunkColumnGenerateRequest request, EnumWorldGenPass pass, string worldType = "standard")
        {
            WorldgenBlockAccessor.Columns[(request.ChunkX, request.ChunkZ)] = request;
            foreach (var (handler, p, type) in ChunkColumnGenerationHandlers.ToArray())
                if (p == pass && (type == null || type == worldType)) handler(request);
        }

        public void TriggerRunPhase(EnumServerRunPhase phase)
        {
            if (RunPhaseHandlers.TryGetValue(phase, out var list)) foreach (var h in list.ToArray()) h();
        }

        public void TriggerPlayerCreate(IServerPlayer p) => PlayerCreate?.Invoke(p);
        public event PlayerInteractEntityDelegate OnPlayerInteractEntity;
        public void TriggerPlayerInteractEntity(Vintagestory.API.Common.Entities.Entity entity, IPlayer byPlayer, ItemSlot slot, Vintagestory.API.MathTools.Vec3d hitPosition, int mode, ref EnumHandling handling)
            => OnPlayerInteractEntity?.Invoke(entity, byPlayer, slot, hitPosition, mode, ref handling);
        public void TriggerPlayerRespawn(IServerPlayer p) => PlayerRespawn?.Invoke(p);
        public void TriggerPlayerJoin(IServerPlayer p) => PlayerJoin?.Invoke(p);
        public void TriggerPlayerNowPlaying(IServerPlayer p) => PlayerNowPlaying?.Invoke(p);
        public void TriggerPlayerLeave(IServerPlayer p) => PlayerLeave?.Invoke(p);
        public void TriggerPlayerDisconnect(IServerPlayer p) => PlayerDisconnect?.Invoke(p);
        public void TriggerPlayerDeath(IServerPlayer p, DamageSource s) => PlayerDeath?.Invoke(p, s);
        public void TriggerSaveGameLoaded() => SaveGameLoaded?.Invoke();
        public void TriggerSaveGameCreated() => SaveGameCreated?.Invoke();
        public void TriggerGameWorldSave() => GameWorldSave?.Invoke();

        /// <summary>Runs the break-block handlers; true when none of them prevented the break.</summary>
        public bool TriggerBreakBlock(IServerPlayer p, BlockSelection sel, ref float dropMul)
        {
            var handling = EnumHandling.PassThrough;
            if (BreakBlock != null)
                foreach (BlockBreakDelegate d in BreakBlock.GetInvocationList())
                {
                    d(p, sel, ref dropMul, ref handling);
                    if (handling == EnumHandling.PreventSubsequent) break;
                }
            return handling == EnumHandling.PassThrough || handling == EnumHandling.Handled;
        }

        public void TriggerDidBreakBlock(IServerPlayer p, int oldId, BlockSelection sel) => DidBreakBlock?.Invoke(p, oldId, sel);
        public void TriggerDidPlaceBlock(IServerPlayer p, int oldId, BlockSelection sel, ItemStack stack) => DidPlaceBlock?.Invoke(p, oldId, sel, stack);
        public void TriggerDidUseBlock(IServerPlayer p, BlockSelection sel) => DidUseBlock?.Invoke(p, sel);

        /// <summary>Asks every CanUseBlock handler; true when none refuses.</summary>
        public bool TriggerCanUseBlock(IServerPlayer p, BlockSelection sel)
        {
            bool ok = true;
            if (CanUseBlock != null) foreach (CanUseDelegate d in CanUseBlock.GetInvocationList()) ok &= d(p, sel);
            return ok;
        }
    }
}
