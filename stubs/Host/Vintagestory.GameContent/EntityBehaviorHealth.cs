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

        /// <summary>Handlers that may change incoming damage; each gets the result of the one before.</summary>
        public event OnDamagedDelegate onDamaged;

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

        /// <summary>The max health before the flat "maxhealthExtraPoints" stat; the first max health seen.</summary>
        public float BaseMaxHealth { get => Tree.HasAttribute("basemaxhealth") ? Tree.GetFloat("basemaxhealth") : MaxHealth; set => Tree.SetFloat("basemaxhealth", value); }

        /// <summary>Sets the max health to its base plus the entity's "maxhealthExtraPoints" stat modifiers.</summary>
        public void UpdateMaxHealth()
        {
            BaseMaxHealth = BaseMaxHealth;
            MaxHealth = BaseMaxHealth + (entity.Stats.Values.TryGetValue("maxhealthExtraPoints", out var extra) ? System.Linq.Enumerable.Sum(extra.Values) : 0);
        }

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
            if (onDamaged != null) foreach (OnDamagedDelegate handler in onDamaged.GetInvocationList()) damage = handler(damage, damageSource);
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

    public delegate float OnDamagedDelegate(float damage, DamageSource dmgSource);
}
