/*
 * The light orb shot by the summon light spells. It flies as every spell projectile does
 * (EntityProjectileBaseRM); where it ends (on a block, on a creature or when its time runs out) it
 * leaves a summoned light: the summon-light block of its tier (the block's "tier" variant, else the
 * first summon-light block) in the last free block it passed. The light's colour stays the block's
 * own until a colour change packet sets it.
 */
using System.Linq;
using dravolor.src.common.block.spell;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellSummonLightRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityProjectileSpellSummonLightRM";

        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            if (Alive && World.Side == EnumAppSide.Server) PlaceLight();
            base.Die(reason, damageSourceForDeath);
        }

        private void PlaceLight()
        {
            BlockPos pos = LastFreePos ?? Pos.AsBlockPos;
            Block there = World.BlockAccessor.GetBlock(pos);
            if (there.BlockId != 0 && there.Replaceable < 6000) return;
            var lights = World.Blocks.Where(b => b is BlockSpellSummonLightRM).ToList();
            Block light = lights.FirstOrDefault(b => b.Variant["tier"] == "tier" + Tier || b.Variant["tier"] == Tier) ?? lights.FirstOrDefault();
            if (light == null) return;
            World.BlockAccessor.SetBlock(light.BlockId, pos);
        }
    }
}
