/*
 * The sentinel calls minions: while a player is within range and fewer than maxMinions of them
 * stand near it, it spawns one minion beside itself, then waits for its cooldown. The minion is
 * the entity "minionCode", by default the elemental drone of the sentinel's own element (its last
 * code part).
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.entityspecific.sentinel
{
    public class AiTaskSentinelSummonMinionRM : AiTaskBaseTargetable
    {
        public static string NAME { get; } = "AiTaskSentinelSummonMinionRM";
        private readonly float range;
        private readonly int maxMinions;
        private readonly int cooldownMs;
        private readonly string minionCode;

        public AiTaskSentinelSummonMinionRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            range = taskConfig?["range"].AsFloat(16f) ?? 16f;
            maxMinions = taskConfig?["maxMinions"].AsInt(3) ?? 3;
            cooldownMs = taskConfig?["cooldownMs"].AsInt(15000) ?? 15000;
            minionCode = taskConfig?["minionCode"].AsString(null) ?? entity.Code?.Domain + ":elementaldrone-" + entity.LastCodePart();
        }

        public override bool ShouldExecute()
        {
            if (cooldownUntilMs > entity.World.ElapsedMilliseconds) return false;
            targetEntity = entity.World.GetNearestEntity(entity.ServerPos.XYZ, range, range, e => e is EntityPlayer && IsTargetableEntity(e, range));
            if (targetEntity == null) return false;
            int minions = entity.World.GetEntitiesAround(entity.ServerPos.XYZ, range, range, e => e.Alive && e.Code?.ToString() == minionCode).Length;
            return minions < maxMinions;
        }

        public override void StartExecute()
        {
            base.StartExecute();
            cooldownUntilMs = entity.World.ElapsedMilliseconds + cooldownMs;
            EntityProperties type = entity.World.GetEntityType(new AssetLocation(minionCode));
            if (type == null) return;
            Entity minion = entity.World.ClassRegistry.CreateEntity(type);
            minion.ServerPos.SetFrom(entity.ServerPos);
            minion.ServerPos.X += entity.World.Rand.NextDouble() * 4 - 2;
            minion.ServerPos.Z += entity.World.Rand.NextDouble() * 4 - 2;
            minion.Pos.SetFrom(minion.ServerPos);
            entity.World.SpawnEntity(minion);
        }

        public override bool ContinueExecute(float dt) => false;
    }
}
