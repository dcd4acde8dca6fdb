// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Health kept in the watched "health" tree (currenthealth, maxhealth): damage lowers it and kills at 0, heal damage raises it up to the max.</summary>
    public class EntityBehaviorHealth : EntityBehavior
    {
        public EntityBehaviorHealth(Entity entity) : base(entity) { }

        ITreeAttribute Tree
        {
            get
            {
                var tree = entity.WatchedAttributes.GetTreeAttribute("health");
                if (tree == null) { entity.WatchedAttributes["health"] = tree = new TreeAttribute(); }
                return tree;
            }
        }

        public float Health { get => Tree.GetFloat("currenthealth"); set { Tree.SetFloat("currenthealth", value); entity.WatchedAttributes.MarkPathDirty("health"); } }
        public float MaxHealth { get => Tree.GetFloat("maxhealth"); set { Tree.SetFloat("maxhealth", value); entity.WatchedAttributes.MarkPathDirty("health"); } }

        /// <summary>Marks the health tree for sending to the clients.</summary>
        public void MarkDirty() => entity.WatchedAttributes.MarkPathDirty("health");

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            if (!Tree.HasAttribute("maxhealth")) MaxHealth = attributes?["maxhealth"].AsFloat(20) ?? 20;
            if (!Tree.HasAttribute("currenthealth")) Health = attributes?["currenthealth"].AsFloat(MaxHealth) ?? MaxHealth;
        }

        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            if (damageSource.Type == EnumDamageType.Heal)
            {
                Health = Math.Min(MaxHealth, Health + damage);
                return;
            }
            Health -= damage;
            if (Health <= 0)
            {
                Health = 0;
                entity.Die(EnumDespawnReason.Death, damageSource);
            }
        }

        public override void OnEntityRevive() => Health = MaxHealth;

        public override string PropertyName() => "health";
    }
}
