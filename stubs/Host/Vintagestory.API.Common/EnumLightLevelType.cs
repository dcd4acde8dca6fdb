// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumLightLevelType { OnlyBlockLight, OnlySunLight, MaxLight, MaxTimeOfDayLight, TimeOfDaySunLight, Sunbrightness }
}
