// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Hits the nearest entity of its entityCodes within reach (2 blocks) for damage, once per start.</summary>
    public class AiTaskMeleeAttack : AiTaskBaseTargetable
    {
        protected string[] entityCodes;
        protected float damage;
        protected float attackRange = 3, minDist = 1.5f, minVerDist = 1f, knockbackStrength = 1;
        protected int damageTier;
        protected EnumDamageType damageType = EnumDamageType.BluntAttack;
        protected bool turnToTarget = true;
        protected Vintagestory.API.MathTools.Vec3d tmpPos = new Vintagestory.API.MathTools.Vec3d();

        public AiTaskMeleeAttack(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            entityCodes = taskConfig?["entityCodes"].AsStringArray(new[] { "player" });
            damage = taskConfig?["damage"].AsFloat(2) ?? 2;
            damageTier = taskConfig?["damageTier"].AsInt(0) ?? 0;
            knockbackStrength = taskConfig?["knockbackStrength"].AsFloat(1) ?? 1;
        }

        public override bool ShouldExecute()
        {
            targetEntity = entity.World.GetNearestEntity(entity.ServerPos.XYZ, 2, 2, e => IsTargetableEntity(e, 2));
            return targetEntity != null;
        }

        /// <summary>A living entity (not the attacker) of the task's entity codes that it can sense; a tamed attacker leaves players alone.</summary>
        public override bool IsTargetableEntity(Entity e, float range)
            => e != entity && e.Alive && (entityCodes == null ? e is EntityPlayer : AiTaskTargets.Matches(e, entityCodes)) && !(e is EntityPlayer && GetIsTamed()) && CanSense(e, range);

        public override void StartExecute()
        {
            base.StartExecute();
            attackTarget();
        }

        /// <summary>Deals the task's damage to its target.</summary>
        protected virtual void attackTarget()
            => targetEntity?.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = entity, Type = damageType, DamageTier = damageTier, KnockbackStrength = knockbackStrength }, damage);

        public override bool ContinueExecute(float dt) => false;
    }
}
