// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>The task AI: makes the tasks of the "aitasks" list by their registered code and runs them on the server.</summary>
    public class EntityBehaviorTaskAI : EntityBehavior
    {
        public AiTaskManager TaskManager;
        public PathTraverserBase PathTraverser;

        public EntityBehaviorTaskAI(Entity entity) : base(entity)
        {
            TaskManager = new AiTaskManager(entity);
            PathTraverser = new PathTraverserBase(entity as EntityAgent);
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            if (attributes == null) return;
            foreach (var taskConfig in attributes["aitasks"])
            {
                if (!taskConfig["enabled"].AsBool(true)) continue;
                string code = taskConfig["code"].AsString();
                if (code == null || !AiTaskRegistry.TaskTypes.TryGetValue(code, out var type))
                {
                    entity.World?.Logger?.Warning("Task with code {0} for entity {1} does not exist. Ignoring.", code, entity.Code);
                    continue;
                }
                TaskManager.AddTask((IAiTask)Activator.CreateInstance(type, entity as EntityAgent, taskConfig, attributes));
            }
        }

        public override void OnGameTick(float deltaTime)
        {
            if (entity.World?.Side != EnumAppSide.Server || !entity.Alive) return;
            PathTraverser.OnGameTick(deltaTime);
            TaskManager.OnGameTick(deltaTime);
        }

        public override string PropertyName() => "taskai";
    }
}
