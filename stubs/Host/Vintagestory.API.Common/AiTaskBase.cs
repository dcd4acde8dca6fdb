// Stand-in for the host game's API.
using System;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace Vintagestory.API.Common
{
    /// <summary>The common part of AI tasks: slot, priorities, duration and the entity's path traverser, read from the task's JSON.</summary>
    public abstract class AiTaskBase : IAiTask
    {
        public EntityAgent entity;
        protected IWorldAccessor world;
        protected PathTraverserBase pathTraverser;
        protected JsonObject taskConfig;
        protected string id;
        protected int slot;
        protected float priority;
        protected float priorityForCancel;
        protected int minDuration, maxDuration;
        protected long durationUntilMs;
        protected float[] duringDayTimeFrames;
        /// <summary>The task's own random source, seeded from its entity's id.</summary>
        protected System.Random rand;
        /// <summary>The animation the task plays while it runs, read from its "animation" setting.</summary>
        protected AnimationMetaData animMeta;
        /// <summary>World time (ms) before which the task does not start again.</summary>
        protected long cooldownUntilMs;
        protected EntityPartitioning partitionUtil;
        /// <summary>The emotion state the entity must be in (or must not be in) for the task to run.</summary>
        protected string WhenInEmotionState, WhenNotInEmotionState;
        protected EntityBehaviorEmotionStates bhEmo;

        public AiTaskBase(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
        {
            this.entity = entity;
            world = entity?.World;
            this.taskConfig = taskConfig;
            rand = new System.Random((int)(entity?.EntityId ?? 0));
            pathTraverser = entity?.GetBehavior<EntityBehaviorTaskAI>()?.PathTraverser ?? new PathTraverserBase(entity);
            id = taskConfig?["id"].AsString(null) ?? taskConfig?["code"].AsString(null) ?? GetType().Name;
            slot = taskConfig?["slot"].AsInt(0) ?? 0;
            priority = taskConfig?["priority"].AsFloat(0) ?? 0;
            priorityForCancel = taskConfig?["priorityForCancel"].AsFloat(priority) ?? priority;
            minDuration = taskConfig?["minduration"].AsInt(0) ?? 0;
            maxDuration = taskConfig?["maxduration"].AsInt(0) ?? 0;
            duringDayTimeFrames = taskConfig?["duringDayTimeFrames"].AsArray<float>(null);
            WhenInEmotionState = taskConfig?["whenInEmotionState"].AsString(null);
            WhenNotInEmotionState = taskConfig?["whenNotInEmotionState"].AsString(null);
            bhEmo = entity?.GetBehavior<EntityBehaviorEmotionStates>();
            partitionUtil = entity?.Api?.ModLoader.GetModSystem<EntityPartitioning>();
            string anim = taskConfig?["animation"].AsString(null);
            if (anim != null) animMeta = new AnimationMetaData { Code = anim.ToLowerInvariant(), Animation = anim.ToLowerInvariant(), AnimationSpeed = taskConfig["animationSpeed"].AsFloat(1) };
        }

        public virtual string Id { get => id; set => id = value; }
        public virtual int Slot { get => slot; set => slot = value; }
        public virtual float Priority { get => priority; set => priority = value; }
        public virtual float PriorityForCancel => priorityForCancel;

        public abstract bool ShouldExecute();
        public virtual void StartExecute() { durationUntilMs = maxDuration > 0 ? (world?.ElapsedMilliseconds ?? 0) + maxDuration : long.MaxValue; }
        public virtual bool CanContinueExecute() => true;
        public virtual bool ContinueExecute(float dt) => (world?.ElapsedMilliseconds ?? 0) < durationUntilMs;
        public virtual void FinishExecute(bool cancelled) { }
        /// <summary>Called when the task's entity took damage.</summary>
        public virtual void OnEntityHurt(DamageSource source, float damage) { }
        protected bool IsInEmotionState(string state) => bhEmo?.IsInEmotionState(state) == true;
        /// <summary>Whether the task's emotion-state conditions hold.</summary>
        protected bool PreconditionsSatisfied()
            => (WhenInEmotionState == null || IsInEmotionState(WhenInEmotionState)) && (WhenNotInEmotionState == null || !IsInEmotionState(WhenNotInEmotionState));

        /// <summary>Whether the hour of day lies in one of the task's time frames (pairs of from/to hours); true when it has none.</summary>
        protected bool IsInValidDayTimeHours(bool initialRandomness)
        {
            if (duringDayTimeFrames == null || duringDayTimeFrames.Length < 2 || world?.Calendar == null) return true;
            double hour = world.Calendar.HourOfDay;
            for (int i = 0; i + 1 < duringDayTimeFrames.Length; i += 2)
                if (hour >= duringDayTimeFrames[i] && hour <= duringDayTimeFrames[i + 1]) return true;
            return false;
        }
    }
}
