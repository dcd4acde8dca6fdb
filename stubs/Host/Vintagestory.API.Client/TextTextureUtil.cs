// Stand-in for the host game's API.
using Cairo;

namespace Vintagestory.API.Client
{
    /// <summary>Draws a text with Cairo into a texture; the stand-in keeps the texture's size and gives it an id.</summary>
    public class TextTextureUtil
    {
        static int nextTextureId = 1000;
        readonly ICoreClientAPI capi;
        public TextTextureUtil(ICoreClientAPI capi) { this.capi = capi; }

        public LoadedTexture GenTextTexture(string text, CairoFont font, int width, int height, TextBackground background = null)
        {
            var tex = new LoadedTexture(capi);
            Draw(text, font, width, height, background, tex);
            return tex;
        }

        /// <summary>A texture just big enough for the text.</summary>
        public LoadedTexture GenTextTexture(string text, CairoFont font, TextBackground background = null)
        {
            LoadedTexture tex = null;
            GenOrUpdateTextTexture(text, font, ref tex, background);
            return tex;
        }

        public void GenOrUpdateTextTexture(string text, CairoFont font, ref LoadedTexture loadedTexture, TextBackground background = null)
        {
            loadedTexture ??= new LoadedTexture(capi);
            var ext = font.GetTextExtents(text);
            int pad = background == null ? 0 : background.HorPadding * 2;
            int vpad = background == null ? 0 : background.VerPadding * 2;
            Draw(text, font, (int)System.Math.Ceiling(ext.Width) + pad + 1, (int)System.Math.Ceiling(ext.Height) + vpad + 1, background, loadedTexture);
        }

        static void Draw(string text, CairoFont font, int width, int height, TextBackground background, LoadedTexture into)
        {
            width = System.Math.Max(1, width);
            height = System.Math.Max(1, height);
            using (var surface = new ImageSurface(Format.Argb32, width, height))
            using (var ctx = new Context(surface))
            {
                if (background?.FillColor != null)
                {
                    var c = background.FillColor;
                    ctx.SetSourceRGBA(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
                    ctx.Paint();
                }
                font.SetupContext(ctx);
                ctx.MoveTo(background?.HorPadding ?? 0, (background?.VerPadding ?? 0) + font.UnscaledFontsize);
                ctx.ShowText(text ?? "");
            }
            // In this stub the drawn surface is thrown away and the id is simply counted up from
            // 1000, unlike the game, which uploads the surface to the graphics card as the
            // texture.
            into.TextureId = nextTextureId++;
            into.Width = width;
            into.Height = height;
        }
    }
}
