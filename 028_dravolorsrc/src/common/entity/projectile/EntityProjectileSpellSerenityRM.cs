/*
 * The projectile of the serenity spell. It flies and hits as every spell projectile does (EntityProjectileBaseRM).
 */
namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellSerenityRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityProjectileSpellSerenityRM";
    }
}
