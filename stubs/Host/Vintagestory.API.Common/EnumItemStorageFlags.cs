// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    [System.Flags]
    public enum EnumItemStorageFlags { General = 1, Backpack = 2, Metallurgy = 4, Jewellery = 8, Alchemy = 16, Agriculture = 32, Currency = 64, Outfit = 128, Offhand = 256, Arrow = 512, Skill = 1024 }
}
