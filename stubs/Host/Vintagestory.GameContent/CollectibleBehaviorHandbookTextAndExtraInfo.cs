// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Writes a collectible's handbook page; the stand-in lists what it may be stored in and what it stores.</summary>
    public class CollectibleBehaviorHandbookTextAndExtraInfo : CollectibleBehavior
    {
        public CollectibleBehaviorHandbookTextAndExtraInfo(CollectibleObject collObj) : base(collObj) { }

        /// <summary>Adds a heading line to the handbook page, after a break when text came before.</summary>
        public static void AddHeading(List<RichTextComponentBase> components, ICoreClientAPI capi, string heading, ref bool haveText)
        {
            components.Add(new RichTextComponent(capi, (haveText ? "\n" : "") + Vintagestory.API.Config.Lang.Get(heading) + "\n", CairoFont.WhiteSmallText()));
            haveText = true;
        }

        protected virtual void addStorableInfo(ICoreClientAPI capi, ItemStack stack, ItemStack[] allStacks, List<RichTextComponentBase> components)
        {
            foreach (var s in allStacks) components.Add(new ItemstackTextComponent(capi, s, 40));
        }

        protected virtual void addStoredInInfo(ICoreClientAPI capi, ItemStack stack, ItemStack[] allStacks, List<RichTextComponentBase> components)
        {
            foreach (var s in allStacks) components.Add(new ItemstackTextComponent(capi, s, 40));
        }
    }
}
