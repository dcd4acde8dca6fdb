/*
 * Tier-1 clay golem that only supplies constants: 10 health, 0.02 speed, one upgrade slot and a
 * work radius of 8, which EntityGolemRM uses as defaults.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.golem
{
    public class EntityGolemClayRM : EntityGolemRM
    {
        public static string NAME { get; } = "EntityGolemClayRM";

        public override int GolemTier => 1;
        public override float GolemMaximumHealth => 10f;
        public override float GolemBaseMovementSpeed => 0.02f;
        public override int GolemBaseWorkRadius => 8;
        public override int GolemBaseUpgradeSlotCount => 1;
    }
}
