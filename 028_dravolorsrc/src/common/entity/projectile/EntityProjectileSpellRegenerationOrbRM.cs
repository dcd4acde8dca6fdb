/*
 * The orb of the regeneration spells. It flies and hits as every spell projectile does (EntityProjectileBaseRM).
 */
namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellRegenerationOrbRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityProjectileSpellRegenerationOrbRM";
    }
}
