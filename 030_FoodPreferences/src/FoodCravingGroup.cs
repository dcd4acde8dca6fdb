namespace FoodPreferences
{
    /// <summary>
    /// Broad nutritional groups.
    /// </summary>
    public enum FoodCravingGroup
    {
        /// <summary>
        /// Underlying values follow declaration order, from Fruit = 0 to Dairy = 4.
        /// </summary>
        Fruit,
        Vegetable,
        Grain,
        Protein,
        Dairy
    }
}
