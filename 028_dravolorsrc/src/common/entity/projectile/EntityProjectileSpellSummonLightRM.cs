/*
 * The light orb shot by the summon light spells. It flies and hits as every spell projectile does (EntityProjectileBaseRM).
 */
namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellSummonLightRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityProjectileSpellSummonLightRM";
    }
}
