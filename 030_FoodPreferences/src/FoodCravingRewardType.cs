namespace FoodPreferences
{
    /// <summary>
    /// The concrete reward applied during a Food Craving.
    /// </summary>
    public enum FoodCravingRewardType
    {
        /// <summary>
        /// Any value without its own case in GetRewardText shows the unknown reward text.
        /// </summary>
        Health,
        ToolSpeed,
        TemporalStability,
        HungerDrain,
        HealingEffectiveness
    }
}
