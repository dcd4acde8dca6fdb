// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>One line of a block's interaction help.</summary>
    public class WorldInteraction
    {
        public string ActionLangCode;
        public string HotKeyCode;
        public string[] HotKeyCodes;
        public EnumMouseButton MouseButton;
        public ItemStack[] Itemstacks;
    }
}
