// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A block that yields stacks when harvested (berry bushes and the like): the stacks and the sound, read from its properties.</summary>
    public class BlockBehaviorHarvestable : BlockBehavior
    {
        public BlockDropItemStack[] harvestedStacks;
        public AssetLocation harvestingSound;

        public BlockBehaviorHarvestable(Block block) : base(block) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            string sound = properties?["harvestingSound"].AsString(null);
            if (sound != null) harvestingSound = new AssetLocation(sound);
        }
    }
}
