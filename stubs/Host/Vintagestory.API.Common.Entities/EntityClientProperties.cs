// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common.Entities
{
    /// <summary>The client side's part of an entity type.</summary>
    public class EntityClientProperties
    {
        /// <summary>The type's animations by their code.</summary>
        public Dictionary<string, AnimationMetaData> AnimationsByMetaCode = new Dictionary<string, AnimationMetaData>();
    }
}
