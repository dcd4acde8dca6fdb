// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Runs an entity's AI tasks: each tick, a task that may start (every OnShouldExecuteTask handler agrees and its own
    /// ShouldExecute) takes its slot when the slot is free or its priority beats the running task's PriorityForCancel; a running
    /// task ends when ContinueExecute says so.</summary>
    public class AiTaskManager
    {
        readonly Entity entity;
        readonly List<IAiTask> tasks = new List<IAiTask>();
        public IAiTask[] ActiveTasksBySlot = new IAiTask[8];
        public event ActionBoolReturn<IAiTask> OnShouldExecuteTask;

        public AiTaskManager(Entity entity) { this.entity = entity; }

        public List<IAiTask> AllTasks => tasks;

        public void AddTask(IAiTask task) => tasks.Add(task);
        public void RemoveTask(IAiTask task) { tasks.Remove(task); for (int i = 0; i < ActiveTasksBySlot.Length; i++) if (ActiveTasksBySlot[i] == task) ActiveTasksBySlot[i] = null; }
        public T GetTask<T>() where T : IAiTask => tasks.OfType<T>().FirstOrDefault();
        public bool IsTaskActive(string id) => ActiveTasksBySlot.Any(t => t != null && t.Id == id);

        public bool ShouldExecuteTask(IAiTask task)
        {
            if (OnShouldExecuteTask == null) return true;
            foreach (ActionBoolReturn<IAiTask> handler in OnShouldExecuteTask.GetInvocationList()) if (!handler(task)) return false;
            return true;
        }

        /// <summary>Starts the task in the slot, ending (cancelled) the one running there.</summary>
        public void ExecuteTask(IAiTask task, int slot)
        {
            if (slot >= ActiveTasksBySlot.Length) Array.Resize(ref ActiveTasksBySlot, slot + 1);
            var running = ActiveTasksBySlot[slot];
            if (running != null && running != task) running.FinishExecute(true);
            ActiveTasksBySlot[slot] = task;
            task.StartExecute();
        }

        public void StopTask(Type taskType)
        {
            for (int i = 0; i < ActiveTasksBySlot.Length; i++)
            {
                var t = ActiveTasksBySlot[i];
                if (t != null && taskType.IsInstanceOfType(t)) { ActiveTasksBySlot[i] = null; t.FinishExecute(true); }
            }
        }

        public void StopTasks()
        {
            for (int i = 0; i < ActiveTasksBySlot.Length; i++)
            {
                var t = ActiveTasksBySlot[i];
                if (t == null) continue;
                ActiveTasksBySlot[i] = null;
                t.FinishExecute(true);
            }
        }

        public void OnGameTick(float dt)
        {
            foreach (var task in tasks.OrderByDescending(t => t.Priority).ToList())
            {
                int slot = task.Slot;
                if (slot < 0) continue;
                if (slot >= ActiveTasksBySlot.Length) Array.Resize(ref ActiveTasksBySlot, slot + 1);
                var running = ActiveTasksBySlot[slot];
                if (running == task || (running != null && task.Priority <= running.PriorityForCancel)) continue;
                if (!ShouldExecuteTask(task) || !task.ShouldExecute()) continue;
                running?.FinishExecute(true);
                ActiveTasksBySlot[slot] = task;
                task.StartExecute();
            }
            for (int i = 0; i < ActiveTasksBySlot.Length; i++)
            {
                var t = ActiveTasksBySlot[i];
                if (t == null || t.ContinueExecute(dt)) continue;
                ActiveTasksBySlot[i] = null;
                t.FinishExecute(false);
            }
        }
    }
}
