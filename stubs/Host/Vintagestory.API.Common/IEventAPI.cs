// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public delegate void EventBusListenerDelegate(string eventName, ref EnumHandling handling, IAttribute data);

    public interface IEventAPI
    {
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0);
        long RegisterGameTickListener(Action<IWorldAccessor, BlockPos, float> onGameTick, BlockPos pos, int millisecondInterval, int initialDelayOffsetMs = 0);
        void UnregisterGameTickListener(long listenerId);
        long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay);
        long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay, bool permittedWhilePaused);
        long RegisterCallback(Action<IWorldAccessor, BlockPos, float> onDelayedCallback, BlockPos pos, int millisecondDelay);
        void UnregisterCallback(long listenerId);
        void EnqueueMainThreadTask(Action action, string code);
        void RegisterEventBusListener(EventBusListenerDelegate onEvent, double priority = 0.5, string filterByEventName = null);
        void UnregisterEventBusListener(EventBusListenerDelegate onEvent);
        void PushEvent(string eventName, IAttribute data = null);
        event EntityDelegate OnEntitySpawn;
        event EntityDelegate OnEntityLoaded;
        event EntityDeathDelegate OnEntityDeath;
        event EntityDespawnDelegate OnEntityDespawn;
        /// <summary>Asked before a grid recipe is crafted: every handler must return true for the player to craft it.</summary>
        event MatchGridRecipeDelegate MatchesGridRecipe;
    }

    public delegate bool MatchGridRecipeDelegate(IPlayer player, GridRecipe recipe, ItemSlot[] ingredients, int gridWidth);

    public delegate void EntityDelegate(Entity entity);
    public delegate void EntityDeathDelegate(Entity entity, DamageSource damageSource);
    public delegate void EntityDespawnDelegate(Entity entity, EntityDespawnData reason);
}
