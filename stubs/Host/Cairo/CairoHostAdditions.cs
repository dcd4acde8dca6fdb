// Stand-in for the host game's API: members the host's own Cairo build adds to CairoSharp's Context and Color.
using System;

namespace Cairo
{
    public static class CairoHostAdditions
    {
        extension(Context ctx)
        {
            /// <summary>Sets the font size of the current font face.</summary>
            public void SelectFontSize(double size) => ctx.SetFontSize(size);
        }

        extension(Color)
        {
            /// <summary>The colour of hue h (0..1, a full turn), saturation s and value v (0..1), opaque.</summary>
            public static Color FromHsv(double h, double s, double v)
            {
                double hh = (h - Math.Floor(h)) * 6;
                int sector = (int)hh;
                double f = hh - sector, p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
                switch (sector)
                {
                    case 0: return new Color(v, t, p);
                    case 1: return new Color(q, v, p);
                    case 2: return new Color(p, v, t);
                    case 3: return new Color(p, q, v);
                    case 4: return new Color(t, p, v);
                    default: return new Color(v, p, q);
                }
            }
        }
    }
}
