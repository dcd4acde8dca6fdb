using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace WindowStorageLib
{
    /// <summary>
    /// Defines how items should be staggered within a single row
    /// </summary>
    public enum StaggerMode
    {
        Straight,       // All items straight
        Alternating,    // Shift every other item
        Random,         // Randomly apply stagger to each item
        FineTune        // Manually define offsets for each item
    }

    public struct SlotGroupDef
    {
        public int Count;
        /// <summary>
        /// Spacing and StartOffset both run along local +X, while ZCenter, YOffset and RotateY hold
        /// one value for the whole group.
        /// </summary>
        public float Spacing;       // along local +X
        public float StartOffset;   // along local +X
        public float ZCenter;       // forward/back offset
        public float YOffset;       // vertical
        public float RotateY;       // degrees about local Y
    }
}
