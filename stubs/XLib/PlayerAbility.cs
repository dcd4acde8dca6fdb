// Replaces the outside leveling library XLib: the tier a player reached in an ability and the values it gives there.
namespace XLib.XLeveling
{
    public class PlayerAbility
    {
        public Ability Ability { get; }
        public PlayerSkill PlayerSkill { get; }
        public int Tier { get; set; }

        public PlayerAbility(Ability ability, PlayerSkill playerSkill)
        {
            Ability = ability;
            PlayerSkill = playerSkill;
        }

        /// <summary>The id-th value of the tier (0: the reached tier); 0 below tier 1 or past the listed values.</summary>
        public int Value(int id, int tier = 0)
        {
            if (tier <= 0) tier = Tier;
            int index = (tier - 1) * Ability.ValuesPerTier + id;
            return tier <= 0 || index >= Ability.Values.Length ? 0 : Ability.Values[index];
        }

        /// <summary>The reached tier's id-th value as a fraction (a percentage divided by 100); defaultValue below tier 1.</summary>
        public float FValue(int id, float defaultValue = 0f) => Tier <= 0 ? defaultValue : Value(id) / 100f;

        /// <summary>A value that grows with the skill level: the tier's id-th value (base) plus the next (per level) times the level, at most the one after (the cap).</summary>
        public int SkillDependentValue(int id = 0)
        {
            // Only a tier that lists a per-level gain and a cap (three values from id) grows with the level.
            if (id + 2 >= Ability.ValuesPerTier) return Value(id);
            int value = Value(id) + Value(id + 1) * PlayerSkill.Level;
            int max = Value(id + 2);
            return max > 0 && value > max ? max : value;
        }

        public float SkillDependentFValue(int id = 0) => SkillDependentValue(id) / 100f;
    }
}
