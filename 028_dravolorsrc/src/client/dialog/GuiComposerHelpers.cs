using System.Collections.Generic;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace dravolor.src.client.dialog
{
    /// <summary>The add-on's own composer elements: a png from the assets and the spell icon grid.</summary>
    public static class GuiComposerHelpers
    {
        /// <summary>Draws the png at location (e.g. dravolor:dialogs/x.png, read from textures/) scaled into bounds with the blend operator.</summary>
        public static GuiComposer AddStaticImage(this GuiComposer composer, AssetLocation location, ElementBounds bounds, Operator operatorenum = Operator.Over, string key = null)
        {
            return composer.AddStaticElement(new GuiElementStaticImageRM(composer.Api, location, bounds, operatorenum), key);
        }

        /// <summary>Draws the png like AddStaticImage, faded to the given alpha (0..1).</summary>
        public static GuiComposer AddStaticImage(this GuiComposer composer, AssetLocation location, ElementBounds bounds, float alpha, string key = null)
        {
            return composer.AddStaticElement(new GuiElementStaticImageRM(composer.Api, location, bounds, Operator.Over, alpha), key);
        }

        /// <summary>Adds a grid of spell icons (see GuiElementSkillItemRMGrid).</summary>
        public static GuiComposer AddSkillItemRMGrid(this GuiComposer composer, List<SkillItemRM> skillItems, int columns, int rows, System.Action<int> onSlotClick, ElementBounds bounds, int cellSize, int iconSize, int spacing, string key = null)
        {
            return composer.AddInteractiveElement(new GuiElementSkillItemRMGrid(composer.Api, skillItems, columns, rows, onSlotClick, bounds, cellSize, iconSize, spacing), key);
        }
    }

    /// <summary>A png asset painted once into the dialog's static layer; a missing asset draws nothing.</summary>
    public class GuiElementStaticImageRM : GuiElement
    {
        private readonly AssetLocation location;
        private readonly Operator blendMode;
        private readonly float alpha;

        public GuiElementStaticImageRM(ICoreClientAPI capi, AssetLocation location, ElementBounds bounds, Operator blendMode, float alpha = 1f) : base(capi, bounds)
        {
            this.location = location;
            this.blendMode = blendMode;
            this.alpha = alpha;
        }

        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            IAsset asset = api.Assets.TryGet(location.Clone().WithPathPrefixOnce("textures/"));
            if (asset == null) return;
            BitmapRef bitmap = asset.ToBitmap(api);
            using ImageSurface image = getImageSurfaceFromAsset(bitmap);
            ctx.Save();
            ctx.Operator = blendMode;
            ctx.Translate(Bounds.drawX, Bounds.drawY);
            ctx.Scale(Bounds.InnerWidth / bitmap.Width, Bounds.InnerHeight / bitmap.Height);
            ctx.SetSourceSurface(image, 0, 0);
            ctx.PaintWithAlpha(alpha);
            ctx.Restore();
        }
    }
}
