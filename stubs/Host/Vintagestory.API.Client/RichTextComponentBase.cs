// Stand-in for the host game's API.
using System;
using System.Text.RegularExpressions;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public enum EnumFloat { None, Left, Right, Inline }

    /// <summary>One piece of a rich text page (text, icon, spacing); the stand-in lays nothing out.</summary>
    public abstract class RichTextComponentBase
    {
        protected ICoreClientAPI api;
        public EnumFloat Float = EnumFloat.Inline;
        protected RichTextComponentBase(ICoreClientAPI api) { this.api = api; }
    }

    public class RichTextComponent : RichTextComponentBase
    {
        public string DisplayText;
        public CairoFont Font;
        public RichTextComponent(ICoreClientAPI api, string displayText, CairoFont font) : base(api) { DisplayText = displayText; Font = font; }
    }

    /// <summary>Ends the floating row and adds a top margin.</summary>
    public class ClearFloatTextComponent : RichTextComponentBase
    {
        public float UnScaledMarginTop;
        public ClearFloatTextComponent(ICoreClientAPI api, float unScaleMarginTop = 0) : base(api) { UnScaledMarginTop = unScaleMarginTop; Float = EnumFloat.None; }
    }

    /// <summary>An item stack icon in the text.</summary>
    public class ItemstackTextComponent : RichTextComponentBase
    {
        public ItemStack Itemstack;
        public ItemstackTextComponent(ICoreClientAPI api, ItemStack itemstack, double unscaledSize, double rightSidePadding = 0, EnumFloat floatType = EnumFloat.Left, Action<ItemStack> onStackClicked = null) : base(api)
        {
            Itemstack = itemstack;
            Float = floatType;
        }
    }

    public static class VtmlUtil
    {
        /// <summary>The text of the markup with its tags taken out, as one text component.</summary>
        public static RichTextComponentBase[] Richtextify(ICoreClientAPI capi, string vtmlCode, CairoFont baseFont, Action<string> didClickLink = null)
            => new RichTextComponentBase[] { new RichTextComponent(capi, Regex.Replace(vtmlCode ?? "", "<[^>]*>", ""), baseFont) };
    }
}
