/*
 * The brick thrown by the magician's brick spell. It flies and hits as every spell projectile does (EntityProjectileBaseRM).
 */
namespace dravolor.src.common.entity.projectile
{
    public class EntityThrownMagiciansBrickRM : EntityProjectileBaseRM
    {
        public static new string NAME { get; } = "EntityThrownMagiciansBrickRM";
    }
}
