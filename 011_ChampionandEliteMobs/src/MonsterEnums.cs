/*
 * Two enumerations, monster affixes and monster ranks, with every member given an explicit integer
 * value.
 */
namespace Champion_and_Elite_Mobs
{
    public enum MonsterAffix
    {
        ExtraFast = 0,
        ExtraStrong = 1,
        StoneSkin = 2,
        Defiant = 3,
        TemporalBurn = 4,
        Giantism = 5,
        Knockback = 6,
        RustRot = 7,
        Splitting = 8,
    }

    public enum MonsterRank
    {
        /// <summary>
        /// None is zero, so it is the default value of any unassigned MonsterRank.
        /// </summary>
        None = 0,
        Champion = 1,
        Unique = 2,
        Minion = 3,
        Treasure = 4,
    }
}
