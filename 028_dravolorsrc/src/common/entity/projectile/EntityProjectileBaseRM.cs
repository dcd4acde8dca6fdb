/*
 * The common spell projectile: flies along its motion, hits the first living entity in its path
 * with elemental damage from its element, and despawns on impact, on flying into a block that is
 * not replaceable, or when its time to live runs out. FiredBy and the player named by
 * IgnoredPlayerUID are never hit. LastFreePos is the last block it passed through that is free.
 */
using System;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileBaseRM : Entity
    {
        public static string NAME { get; } = "EntityProjectileBaseRM";
        public Entity FiredBy;
        public float Damage;
        public ItemStack ProjectileStack;
        public string Element;
        public string Tier;
        public string IgnoredPlayerUID;
        /// <summary>Lifetime in milliseconds after launch.</summary>
        public long TimeToLive = 10000;
        protected long msLaunch;
        public BlockPos LastFreePos;

        public override bool IsInteractable => false;
        public override bool ApplyGravity => false;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            msLaunch = World.ElapsedMilliseconds;
            Element ??= this.LastCodePart();
        }

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
            if (!Alive || World.Side != EnumAppSide.Server) return;
            if (World.ElapsedMilliseconds - msLaunch > TimeToLive) { Die(EnumDespawnReason.Expire); return; }
            Pos.Add(Pos.Motion.X, Pos.Motion.Y, Pos.Motion.Z);
            ServerPos.SetFrom(Pos);
            BlockPos at = Pos.AsBlockPos;
            Block block = World.BlockAccessor.GetBlock(at);
            if (block.BlockId != 0 && block.Replaceable < 6000) { OnCollided(); return; }
            LastFreePos = at;
            Entity hit = World.GetNearestEntity(Pos.XYZ, 1, 1, e => e != this && e != FiredBy && e.Alive && e.IsInteractable
                && !(e is EntityPlayer ep && ep.PlayerUID == IgnoredPlayerUID));
            if (hit != null) ImpactOnEntity(hit);
        }

        public override void OnCollided()
        {
            if (World.Side == EnumAppSide.Server) Die(EnumDespawnReason.Expire);
        }

        /// <summary>Deals Damage to the entity as its element (none counts as rust) and despawns.</summary>
        protected virtual void ImpactOnEntity(Entity entity)
        {
            bool elementKnown = Enum.TryParse(Element, out EnumMagicElement element) && element != EnumMagicElement.none;
            entity.ReceiveDamage(new ElementalDamageSource()
            {
                Source = FiredBy is EntityPlayer ? EnumDamageSource.Player : EnumDamageSource.Entity,
                SourceEntity = this,
                CauseEntity = FiredBy,
                Type = EnumDamageType.Injury,
                ElementalType = elementKnown ? element : EnumMagicElement.rust
            }, Damage);
            Die();
        }
    }
}
