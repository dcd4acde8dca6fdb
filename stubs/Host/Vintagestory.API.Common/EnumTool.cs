// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumTool { Knife, Pickaxe, Axe, Sword, Shovel, Hammer, Spear, Bow, Shears, Sickle, Hoe, Saw, Chisel, Scythe, Sling, Wrench, Probe, Meter, Drill, Poker }
}
