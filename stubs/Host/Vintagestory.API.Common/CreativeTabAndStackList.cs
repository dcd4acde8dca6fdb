// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The creative tabs that list these stacks.</summary>
    public class CreativeTabAndStackList
    {
        public string[] Tabs = new string[0];
        public JsonItemStack[] Stacks = new JsonItemStack[0];
    }
}
