/*
 * An orb of rust or of one element, shot by the rust orb spells, their elemental variants and creatures. It flies and hits as every spell projectile does (EntityProjectileBaseRM).
 */
namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellRustOrbRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityProjectileSpellRustOrbRM";
    }
}
