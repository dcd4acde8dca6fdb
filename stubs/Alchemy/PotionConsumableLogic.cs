// Replaces the Alchemy plug-in (not served): applies a drunk potion's effects.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alchemy.Behavior;
using Vintagestory.API.Common;

namespace Alchemy.Utility
{
    public static class PotionConsumableLogic
    {
        /// <summary>Adds the potion's "potioninfo" effects (code to strength) to the drinker; false when the drinker has no potion behaviour.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryProcessPotionEffects(ItemStack potion, EntityAgent byEntity)
        {
            var behavior = byEntity.GetBehavior<EntityBehaviorPotionEffect>();
            if (behavior == null) return false;
            var effects = potion?.Collectible?.Attributes?["potioninfo"].AsObject<Dictionary<string, float>>();
            if (effects == null) return false;
            foreach (var effect in effects) behavior.Effects[effect.Key] = effect.Value;
            return true;
        }
    }
}
