// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.Common
{
    /// <summary>Tick listeners, callbacks and the event bus of one side; Tick(ms) advances the side's clock and runs what is due.</summary>
    public class EventApiBase : IEventAPI
    {
        class Timer { public long Id; public Action<float> Handler; public int Interval; public long NextAt; public long LastAt; public bool Repeat; public long Frame; }

        readonly Dictionary<long, Timer> timers = new Dictionary<long, Timer>();
        readonly List<(EventBusListenerDelegate handler, double priority, string filter)> busListeners = new();
        readonly Queue<Action> mainThreadTasks = new Queue<Action>();
        long nextId = 1;
        /// <summary>Frames run so far: what is registered during a frame, or has run in it at interval 0, is due from the next one.</summary>
        long frame;
        public long ElapsedMilliseconds { get; private set; }
        public IWorldAccessor World { get; set; }

        public event EntityDelegate OnEntitySpawn;
        public event EntityDelegate OnEntityLoaded;
        public event EntityDeathDelegate OnEntityDeath;
        public event EntityDespawnDelegate OnEntityDespawn;
        public event MatchGridRecipeDelegate MatchesGridRecipe;

        public int ListenerCount => timers.Count;

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval, int initialDelayOffsetMs = 0)
        {
            var t = new Timer { Id = nextId++, Handler = onGameTick, Interval = Math.Max(0, millisecondInterval), Repeat = true, LastAt = ElapsedMilliseconds, Frame = frame };
            t.NextAt = ElapsedMilliseconds + t.Interval + initialDelayOffsetMs;
            timers[t.Id] = t;
            return t.Id;
        }

        public long RegisterGameTickListener(Action<IWorldAccessor, BlockPos, float> onGameTick, BlockPos pos, int millisecondInterval, int initialDelayOffsetMs = 0)
            => RegisterGameTickListener(dt => onGameTick(World, pos, dt), millisecondInterval, initialDelayOffsetMs);

        public void UnregisterGameTickListener(long listenerId) => timers.Remove(listenerId);

        public long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay)
        {
            var t = new Timer { Id = nextId++, Handler = onDelayedCallback, Interval = millisecondDelay, Repeat = false, LastAt = ElapsedMilliseconds, NextAt = ElapsedMilliseconds + millisecondDelay, Frame = frame };
            timers[t.Id] = t;
            return t.Id;
        }

        /// <summary>
        /// permittedWhilePaused is ignored: this stub has no pause, so the callback is due on Tick
        /// like any other.
        /// </summary>
        public long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay, bool permittedWhilePaused) => RegisterCallback(onDelayedCallback, millisecondDelay);

        public long RegisterCallback(Action<IWorldAccessor, BlockPos, float> onDelayedCallback, BlockPos pos, int millisecondDelay)
            => RegisterCallback(dt => onDelayedCallback(World, pos, dt), millisecondDelay);

        public void UnregisterCallback(long listenerId) => timers.Remove(listenerId);

        public void EnqueueMainThreadTask(Action action, string code) { lock (mainThreadTasks) mainThreadTasks.Enqueue(action); }

        public void RegisterEventBusListener(EventBusListenerDelegate onEvent, double priority = 0.5, string filterByEventName = null)
            => busListeners.Add((onEvent, priority, filterByEventName));

        public void UnregisterEventBusListener(EventBusListenerDelegate onEvent) => busListeners.RemoveAll(l => l.handler == onEvent);

        public void PushEvent(string eventName, IAttribute data = null)
        {
            var handling = EnumHandling.PassThrough;
            foreach (var l in busListeners.OrderByDescending(l => l.priority).ToList())
            {
                if (l.filter != null && l.filter != eventName) continue;
                l.handler(eventName, ref handling, data);
                if (handling == EnumHandling.PreventSubsequent) break;
            }
        }

        /// <summary>Advances this side's clock by one frame of ms, running due listeners and callbacks in time order;
        /// a listener at interval 0 runs once, at the frame's end.</summary>
        public void Tick(int ms)
        {
            long end = ElapsedMilliseconds + ms;
            frame++;
            while (true)
            {
                RunMainThreadTasks();
                var due = timers.Values.Where(t => t.NextAt <= end && t.Frame < frame).OrderBy(t => At(t, end)).ThenBy(t => t.Id).FirstOrDefault();
                if (due == null) break;
                ElapsedMilliseconds = Math.Max(ElapsedMilliseconds, At(due, end));
                float dt = (ElapsedMilliseconds - due.LastAt) / 1000f;
                due.LastAt = ElapsedMilliseconds;
                due.Frame = due.Interval == 0 ? frame : due.Frame;
                if (due.Repeat) due.NextAt = ElapsedMilliseconds + due.Interval; else timers.Remove(due.Id);
                due.Handler(dt);
            }
            ElapsedMilliseconds = end;
            RunMainThreadTasks();
        }

        static long At(Timer t, long end) => t.Repeat && t.Interval == 0 ? end : t.NextAt;

        public void RunMainThreadTasks()
        {
            while (true)
            {
                Action a;
                lock (mainThreadTasks) { if (mainThreadTasks.Count == 0) return; a = mainThreadTasks.Dequeue(); }
                a();
            }
        }

        /// <summary>Whether the player may craft the recipe: true unless a handler says no.</summary>
        public bool TriggerMatchesGridRecipe(IPlayer player, GridRecipe recipe, ItemSlot[] ingredients, int gridWidth)
        {
            foreach (MatchGridRecipeDelegate handler in MatchesGridRecipe?.GetInvocationList() ?? new Delegate[0])
                if (!handler(player, recipe, ingredients, gridWidth)) return false;
            return true;
        }
        public void TriggerEntitySpawn(Entity entity) => OnEntitySpawn?.Invoke(entity);
        public void TriggerEntityLoaded(Entity entity) => OnEntityLoaded?.Invoke(entity);
        public void TriggerEntityDeath(Entity entity, DamageSource source) => OnEntityDeath?.Invoke(entity, source);
        public void TriggerEntityDespawn(Entity entity, EntityDespawnData reason) => OnEntityDespawn?.Invoke(entity, reason);
    }
}
