// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumGameMode { Guest = 0, Survival = 1, Creative = 2, Spectator = 3 }
}
