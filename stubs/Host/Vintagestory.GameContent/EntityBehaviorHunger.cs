// Stand-in for the host game's API.
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.GameContent
{
    /// <summary>Saturation drains each tick by SaturationLossPerSecond times the entity's blended "hungerrate" stat.</summary>
    public class EntityBehaviorHunger : EntityBehavior
    {
        /// <summary>Takes saturation away, down to zero.</summary>
        public void ConsumeSaturation(float amount) { Saturation = System.Math.Max(0, Saturation - amount); }
        public float MaxSaturation = 1500;
        public float Saturation = 1500;
        public float SaturationLossPerSecond = 1;

        public EntityBehaviorHunger(Entity entity) : base(entity) { }

        public override string PropertyName() => "hunger";

        /// <summary>Recomputes the health bonus from nutrition; nutrition is not modelled in the stand-in, so there is nothing to update.</summary>
        public void UpdateNutrientHealthBoost() { }

        /// <summary>Eating fills the saturation up to MaxSaturation.</summary>
        public override void OnEntityReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Unknown, float saturationLossDelay = 10, float nutritionGainMultiplier = 1)
        {
            Saturation = Math.Clamp(Saturation + saturation, 0, MaxSaturation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnGameTick(float deltaTime)
        {
            Saturation = Math.Max(0, Saturation - deltaTime * SaturationLossPerSecond * entity.Stats.GetBlended("hungerrate"));
        }
    }
}
