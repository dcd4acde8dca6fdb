// Stand-in for the host game's API.
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>Draws the GUI's standard icons as Cairo paths (plain shapes in a 125 x 100 unit box).</summary>
    public class IconUtil
    {
        /// <summary>A flame (in a 100 x 100 unit box); stroked with that width, or filled.</summary>
        public void DrawFlame(Context ctx, double strokeWidth, bool strokeOrFill = true, bool defaultPattern = true)
        {
            ctx.NewPath();
            ctx.MoveTo(50, 0);
            ctx.CurveTo(70, 30, 95, 45, 85, 75);
            ctx.CurveTo(78, 95, 62, 100, 50, 100);
            ctx.CurveTo(38, 100, 22, 95, 15, 75);
            ctx.CurveTo(8, 55, 25, 45, 35, 25);
            ctx.CurveTo(40, 40, 45, 45, 50, 45);
            ctx.CurveTo(55, 30, 52, 15, 50, 0);
            ctx.ClosePath();
            var c = GuiStyle.DialogDefaultTextColor;
            if (defaultPattern) ctx.SetSourceRGBA(c[0], c[1], c[2], c[3]);
            if (strokeOrFill)
            {
                ctx.LineWidth = strokeWidth;
                ctx.Stroke();
            }
            else ctx.Fill();
        }

        /// <summary>An arrow pointing right; stroked with that width, or filled.</summary>
        /// <summary>The "import" icon: an arrow down into a tray, in a w x h box at x, y.</summary>
        public void Drawimport_svg(Context ctx, int x, int y, float width, float height, double[] rgba)
        {
            ctx.NewPath();
            ctx.MoveTo(x + width * 0.5, y + height * 0.05);
            ctx.LineTo(x + width * 0.5, y + height * 0.65);
            ctx.MoveTo(x + width * 0.25, y + height * 0.4);
            ctx.LineTo(x + width * 0.5, y + height * 0.65);
            ctx.LineTo(x + width * 0.75, y + height * 0.4);
            ctx.MoveTo(x + width * 0.1, y + height * 0.7);
            ctx.LineTo(x + width * 0.1, y + height * 0.95);
            ctx.LineTo(x + width * 0.9, y + height * 0.95);
            ctx.LineTo(x + width * 0.9, y + height * 0.7);
            ctx.SetSourceRGBA(rgba[0], rgba[1], rgba[2], rgba[3]);
            ctx.LineWidth = width / 10;
            ctx.Stroke();
        }

        public void DrawArrowRight(Context ctx, double strokeWidth, bool strokeOrFill = true, bool defaultPattern = true)
        {
            ctx.NewPath();
            ctx.MoveTo(0, 30);
            ctx.LineTo(80, 30);
            ctx.LineTo(80, 0);
            ctx.LineTo(125, 50);
            ctx.LineTo(80, 100);
            ctx.LineTo(80, 70);
            ctx.LineTo(0, 70);
            ctx.ClosePath();
            var c = GuiStyle.DialogDefaultTextColor;
            if (defaultPattern) ctx.SetSourceRGBA(c[0], c[1], c[2], c[3]);
            if (strokeOrFill)
            {
                ctx.LineWidth = strokeWidth;
                ctx.Stroke();
            }
            else ctx.Fill();
        }
    }
}
