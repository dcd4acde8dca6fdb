/*
 * Ranks food preference as signed integers, from hated to favorite.
 */
namespace FoodPreferences
{
    public enum FoodPreferenceTier : int
    {
        Favorite = 2,
        Liked = 1,
        Neutral = 0,
        Disliked = -1,
        Hated = -2
    }
}
