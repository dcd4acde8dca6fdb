// Stand-in for the host game's API.
namespace VSEssentialsMod.Entity.AI.Task
{
    public enum EnumCreatureHostility { Aggressive, Passive, NeverHostile }
}
