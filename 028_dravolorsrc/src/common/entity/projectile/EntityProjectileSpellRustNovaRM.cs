/*
 * The burst of the rust nova spells and their elemental variants. It flies and hits as every spell projectile does (EntityProjectileBaseRM).
 */
namespace dravolor.src.common.entity.projectile
{
    public class EntityProjectileSpellRustNovaRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityProjectileSpellRustNovaRM";
    }
}
