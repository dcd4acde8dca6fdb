// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Hits the nearest entity of its entityCodes within reach (2 blocks) for damage, once per start.</summary>
    public class AiTaskMeleeAttack : AiTaskBase
    {
        protected string[] entityCodes;
        protected float damage;
        public Entity targetEntity;

        public AiTaskMeleeAttack(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            entityCodes = taskConfig?["entityCodes"].AsStringArray(new[] { "player" });
            damage = taskConfig?["damage"].AsFloat(2) ?? 2;
        }

        public override bool ShouldExecute()
        {
            targetEntity = AiTaskTargets.Nearest(entity, 2, entityCodes);
            return targetEntity != null;
        }

        public override void StartExecute()
        {
            base.StartExecute();
            targetEntity?.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = entity, Type = EnumDamageType.BluntAttack }, damage);
        }

        public override bool ContinueExecute(float dt) => false;
    }
}
