// Stand-in for the host game's API.
using Vintagestory.API.Client;

namespace Vintagestory.API.Common
{
    /// <summary>One line of a block's interaction help.</summary>
    public class WorldInteraction
    {
        public string ActionLangCode;
        public string HotKeyCode;
        public string[] HotKeyCodes;
        public EnumMouseButton MouseButton;
        public ItemStack[] Itemstacks;
        public bool RequireFreeHand;
        /// <summary>Whether the hint shows for this selection; null shows it always.</summary>
        public InteractionMatcherDelegate ShouldApply;
        /// <summary>The stacks to show for this selection; null shows Itemstacks.</summary>
        public InteractionStacksDelegate GetMatchingStacks;
    }

    public delegate bool InteractionMatcherDelegate(WorldInteraction wi, BlockSelection blockSelection, EntitySelection entitySelection);
    public delegate ItemStack[] InteractionStacksDelegate(WorldInteraction wi, BlockSelection blockSelection, EntitySelection entitySelection);
}
