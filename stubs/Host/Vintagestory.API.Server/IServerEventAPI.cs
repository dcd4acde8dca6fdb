// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public delegate void PlayerDelegate(IServerPlayer byPlayer);
    public delegate void PlayerDeathDelegate(IServerPlayer byPlayer, DamageSource damageSource);
    public delegate void BlockBreakDelegate(IServerPlayer byPlayer, BlockSelection blockSel, ref float dropQuantityMultiplier, ref EnumHandling handling);
    public delegate void BlockBrokenDelegate(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel);
    public delegate void BlockPlacedDelegate(IServerPlayer byPlayer, int oldblockId, BlockSelection blockSel, ItemStack withItemStack);
    public delegate void BlockUsedDelegate(IServerPlayer byPlayer, BlockSelection blockSel);
    public delegate bool CanUseDelegate(IServerPlayer byPlayer, BlockSelection blockSel);
    public delegate bool TrySpawnEntityDelegate(IBlockAccessor blockAccessor, ref Vintagestory.API.Common.Entities.EntityProperties properties, Vintagestory.API.MathTools.Vec3d spawnPosition, long herdId);

    public interface IServerEventAPI : IEventAPI
    {
        event PlayerDelegate PlayerCreate;
        /// <summary>A player attacks (mode 0) or uses (mode 1) an entity.</summary>
        event PlayerInteractEntityDelegate OnPlayerInteractEntity;
        event ChunkColumnLoadedDelegate ChunkColumnLoaded;
        event ChunkDirtyDelegate ChunkDirty;
        event ChunkColumnUnloadDelegate ChunkColumnUnloaded;
        event PlayerDelegate PlayerRespawn;
        event PlayerDelegate PlayerJoin;
        event PlayerDelegate PlayerNowPlaying;
        event PlayerDelegate PlayerLeave;
        event PlayerDelegate PlayerDisconnect;
        event PlayerDeathDelegate PlayerDeath;
        event Action SaveGameLoaded;
        event Action SaveGameCreated;
        event Action GameWorldSave;
        event BlockBreakDelegate BreakBlock;
        event BlockBrokenDelegate DidBreakBlock;
        event BlockPlacedDelegate DidPlaceBlock;
        event BlockUsedDelegate DidUseBlock;
        /// <summary>Asked before a player uses a block; a false answer stops the use.</summary>
        event CanUseDelegate CanUseBlock;
        event TrySpawnEntityDelegate OnTrySpawnEntity;
        /// <summary>The stand-in server is never suspended.</summary>
        event Func<EnumSuspendState> ServerSuspend { add { } remove { } }
        /// <summary>
        /// Handlers added here are dropped and never run; in the game they run when the server
        /// resumes after being suspended.
        /// </summary>
        event Action ServerResume { add { } remove { } }
        event Func<IServerPlayer, ActiveSlotChangeEventArgs, EnumHandling> BeforeActiveSlotChanged;
        event Action<IServerPlayer, ActiveSlotChangeEventArgs> AfterActiveSlotChanged;
        void ServerRunPhase(EnumServerRunPhase runPhase, Action handler);
        void Timer(Action handler, double interval);
        void ChunkColumnGeneration(ChunkColumnGenerationDelegate handler, EnumWorldGenPass pass, string forWorldType);
        void InitWorldGenerator(Action handler, string forWorldType);
        /// <summary>Runs the world generators' setup again (standard world type).</summary>
        void TriggerInitWorldGen() => TriggerInitWorldGenerator("standard");
        void TriggerInitWorldGenerator(string worldType);
        void GetWorldgenBlockAccessor(WorldGenThreadDelegate handler);
    }

    public enum EnumServerRunPhase { Start = 0, Initialization, Configuration, LoadGamePre, GameReady, LoadGame, WorldReady, ModsAndConfigReady, AssetsFinalize, RunGame, Shutdown, Exit }
}
