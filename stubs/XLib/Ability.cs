// Replaces the outside leveling library XLib: an ability whose values are listed tier after tier, ValuesPerTier values each.
namespace XLib.XLeveling
{
    public class Ability
    {
        public string Name { get; }
        public int Id { get; internal set; }
        public Skill Skill { get; internal set; }
        public int ValuesPerTier { get; }
        public int[] Values { get; }
        public int MaxTier => ValuesPerTier == 0 ? 0 : Values.Length / ValuesPerTier;

        public Ability(string name, int valuesPerTier, params int[] values)
        {
            Name = name;
            ValuesPerTier = valuesPerTier;
            Values = values;
        }
    }
}
