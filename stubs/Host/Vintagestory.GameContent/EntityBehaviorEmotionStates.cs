// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>A creature's emotion states (e.g. "aggressiveondamage"), each kept with the entity that triggered it.</summary>
    public class EntityBehaviorEmotionStates : EntityBehavior
    {
        /// <summary>Active states by code, with the id of the entity that caused each.</summary>
        public Dictionary<string, long> ActiveStatesById = new Dictionary<string, long>();

        public EntityBehaviorEmotionStates(Entity entity) : base(entity) { }

        public bool IsInEmotionState(string statecode) => ActiveStatesById.ContainsKey(statecode);

        public bool TryTriggerState(string statecode, long sourceEntityId) => TryTriggerState(statecode, 1.0, sourceEntityId);

        /// <summary>Enters the state when the chance roll passes.</summary>
        public bool TryTriggerState(string statecode, double rndValue, long sourceEntityId)
        {
            if (rndValue < 1.0 && entity.World != null && entity.World.Rand.NextDouble() > rndValue) return false;
            ActiveStatesById[statecode] = sourceEntityId;
            return true;
        }

        public override string PropertyName() => "emotionstates";
    }
}
