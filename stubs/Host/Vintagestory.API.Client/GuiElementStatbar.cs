// Stand-in for the host game's API.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>A bar filled from the left by how far its value lies between min and max.</summary>
    public class GuiElementStatbar : GuiElement
    {
        readonly double[] color;
        public float Value, Min, Max = 100;
        /// <summary>The text shown over the bar, when set.</summary>
        public Func<string> onGetStatbarValue;

        public GuiElementStatbar(ICoreClientAPI capi, ElementBounds bounds, double[] color) : base(capi, bounds) { this.color = color; }

        /// <summary>The filled fraction, 0..1.</summary>
        public float Fraction => Max > Min ? Math.Clamp((Value - Min) / (Max - Min), 0, 1) : 0;

        public void SetValue(float value) => Value = value;
        /// <summary>The value step between the bar's tick lines.</summary>
        public float LineInterval = 10;
        public void SetLineInterval(float value) => LineInterval = value;
        public void SetValues(float value, float min, float max) { Value = value; Min = min; Max = max; }

        public override void ComposeElements(Context ctx, ImageSurface surface)
        {
            ctx.SetSourceRGBA(0, 0, 0, 0.3);
            ctx.Rectangle(Bounds.drawX, Bounds.drawY, Bounds.InnerWidth, Bounds.InnerHeight);
            ctx.Fill();
            ctx.SetSourceRGBA(color[0], color[1], color[2], color.Length > 3 ? color[3] : 1);
            ctx.Rectangle(Bounds.drawX, Bounds.drawY, Bounds.InnerWidth * Fraction, Bounds.InnerHeight);
            ctx.Fill();
        }
    }
}
