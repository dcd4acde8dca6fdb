// Stand-in for the host game's API.
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common
{
    public class BlockEntityBehaviorType
    {
        public string Name;
        public JsonObject properties;
    }
}
