// Stand-in for the host game's API.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    /// <summary>An item stack named by type and code (as in asset files); Resolve finds the collectible in the world.</summary>
    public class JsonItemStack
    {
        public EnumItemClass Type;
        public AssetLocation Code;
        public int StackSize = 1;
        public JsonObject Attributes;
        public ItemStack ResolvedItemstack;

        public bool Resolve(IWorldAccessor resolver, string sourceForErrorLogging, bool printWarningOnError = true)
        {
            CollectibleObject collectible = Type == EnumItemClass.Block ? resolver.GetBlock(Code) : resolver.GetItem(Code);
            if (collectible == null)
            {
                if (printWarningOnError) resolver.Logger?.Warning("Failed resolving a {0} with code {1} in {2}", Type, Code, sourceForErrorLogging);
                return false;
            }
            ResolvedItemstack = new ItemStack(collectible, StackSize);
            return true;
        }

        public JsonItemStack Clone() => new JsonItemStack { Type = Type, Code = Code?.Clone(), StackSize = StackSize, Attributes = Attributes, ResolvedItemstack = ResolvedItemstack?.Clone() };
    }
}
