// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>A thrown projectile carrying its stack and the damage it deals; its flight is the host's physics and is not run here.</summary>
    public class EntityThrownStone : Entity
    {
        public Entity FiredBy;
        public float Damage;
        public ItemStack ProjectileStack;
    }
}
