// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Makes a block a fruiting bush; "growthHours" is how long one growth stage takes (default 24).</summary>
    public class BlockBehaviorFruitingBush : BlockBehavior
    {
        public double GrowthHours = 24;
        /// <summary>Nutrients a bush uses per growth cycle, by its lower-case health state.</summary>
        public System.Collections.Generic.Dictionary<string, NpkNutrients> nutrientUseByHealthState = new System.Collections.Generic.Dictionary<string, NpkNutrients>();

        public BlockBehaviorFruitingBush(Block block) : base(block) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            GrowthHours = properties?["growthHours"].AsDouble(24) ?? 24;
            nutrientUseByHealthState = properties?["nutrientUseByHealthState"].AsObject<System.Collections.Generic.Dictionary<string, NpkNutrients>>() ?? nutrientUseByHealthState;
        }
    }
}
