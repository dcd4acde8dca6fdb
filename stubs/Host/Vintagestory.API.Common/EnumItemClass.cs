// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public enum EnumItemClass { Block = 0, Item = 1 }

    public static class EnumItemClassExtensions
    {
        /// <summary>"block" or "item".</summary>
        public static string Name(this EnumItemClass itemClass) => itemClass == EnumItemClass.Block ? "block" : "item";
    }
}
