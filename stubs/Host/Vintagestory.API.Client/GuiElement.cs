// Stand-in for the host game's API.
using System;
using Cairo;

namespace Vintagestory.API.Client
{
    public class GuiElement : IDisposable
    {
        protected ICoreClientAPI api;
        public ElementBounds Bounds;
        public int TabIndex;
        /// <summary>The clip area the element is drawn inside, if any.</summary>
        public ElementBounds InsideClipBounds;
        public static string waterTextureName = "gui/backgrounds/water.png";
        static int nextTextureId = 1;
        public bool HasFocus;
        public virtual bool Focusable => false;
        /// <summary>Elements are drawn in ascending order.</summary>
        public virtual double DrawOrder => 0;

        public GuiElement(ICoreClientAPI capi, ElementBounds bounds) { api = capi; Bounds = bounds; }

        public virtual void ComposeElements(Context ctxStatic, ImageSurface surface) { }
        public virtual void RenderInteractiveElements(float deltaTime) { }
        public virtual void PostRenderInteractiveElements(float deltaTime) { }
        public virtual void BeforeCalcBounds() { }
        public virtual void OnMouseDown(ICoreClientAPI api, MouseEvent mouse) { if (IsPositionInside(mouse.X, mouse.Y)) OnMouseDownOnElement(api, mouse); }
        public virtual void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args) { }
        public virtual void OnMouseUp(ICoreClientAPI api, MouseEvent args) { if (IsPositionInside(args.X, args.Y)) OnMouseUpOnElement(api, args); }
        public virtual void OnMouseUpOnElement(ICoreClientAPI api, MouseEvent args) { }
        public virtual void OnMouseMove(ICoreClientAPI api, MouseEvent args) { }
        public virtual void OnMouseWheel(ICoreClientAPI api, MouseWheelEventArgs args) { }
        public virtual void OnKeyDown(ICoreClientAPI api, KeyEvent args) { }
        public virtual void OnKeyPress(ICoreClientAPI api, KeyEvent args) { }
        public virtual void OnFocusGained() { HasFocus = true; }
        public virtual void OnFocusLost() { HasFocus = false; }
        public virtual bool IsPositionInside(int posX, int posY) => Bounds.PointInside(posX, posY);
        public virtual void Dispose() { }

        public static double scaled(double value) => value * Vintagestory.API.Config.RuntimeEnv.GUIScale;

        /// <summary>A Cairo surface holding the bitmap's pixels.</summary>
        public static ImageSurface getImageSurfaceFromAsset(Vintagestory.API.Common.BitmapRef bitmap)
        {
            var surface = new ImageSurface(Format.Argb32, bitmap.Width, bitmap.Height);
            var data = new byte[surface.Stride * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    System.BitConverter.GetBytes(bitmap.GetPixel(x, y)).CopyTo(data, y * surface.Stride + x * 4);
            System.Runtime.InteropServices.Marshal.Copy(data, 0, surface.DataPtr, data.Length);
            surface.MarkDirty();
            return surface;
        }

        /// <summary>Makes a texture of the surface (its size kept, a new id given).</summary>
        protected void generateTexture(ImageSurface surface, ref LoadedTexture intoTexture, bool linearMag = true)
        {
            // The game uploads the surface's pixels into the texture, but this stub only assigns a
            // counting id and copies the size.
            intoTexture ??= new LoadedTexture(api);
            intoTexture.TextureId = nextTextureId++;
            intoTexture.Width = surface.Width;
            intoTexture.Height = surface.Height;
        }

        /// <summary>Fills the current path (the stand-in fills with the pattern's place colour, grey).</summary>
        public static void fillWithPattern(ICoreClientAPI capi, Context ctx, string patternName, bool nearestScalingFiltering = false, bool preserve = false, int mulAlpha = 255, float scale = 1f)
        {
            // The pattern name, filtering and scale are ignored here, while the game tiles the
            // named texture over the path.
            ctx.SetSourceRGBA(0.5, 0.5, 0.5, mulAlpha / 255.0);
            if (preserve) ctx.FillPreserve(); else ctx.Fill();
        }

        protected void EmbossRoundRectangleElement(Context ctx, double x, double y, double width, double height, bool inverse = false, int depth = 3, int radius = 1)
        {
            // The radius is ignored, and one flat stroke replaces the game's light and dark bevel
            // edges.
            ctx.Rectangle(x, y, width, height);
            ctx.SetSourceRGBA(inverse ? 0 : 1, inverse ? 0 : 1, inverse ? 0 : 1, 0.2);
            ctx.LineWidth = depth;
            ctx.Stroke();
        }

        /// <summary>
        /// The radius is ignored here, so the corners stay square, while the game rounds them with
        /// arcs.
        /// </summary>
        protected void RoundRectangle(Context ctx, double x, double y, double width, double height, double radius) => ctx.Rectangle(x, y, width, height);
        protected void ShadePath(Context ctx, double thickness = 2) { ctx.LineWidth = thickness; ctx.Stroke(); }
    }

    public class MouseWheelEventArgs
    {
        public int delta;
        public float deltaPrecise;
        public bool IsHandled;
        public void SetHandled(bool value = true) => IsHandled = value;
    }

    public class GuiElementPassiveItemSlot : GuiElement
    {
        public static double unscaledSlotSize = 48;
        public GuiElementPassiveItemSlot(ICoreClientAPI capi, ElementBounds bounds) : base(capi, bounds) { }
    }

    public class GuiElementItemSlotGridBase : GuiElement
    {
        public static double unscaledSlotPadding = 3;
        public bool KeyboardControlEnabled = true;
        public GuiElementItemSlotGridBase(ICoreClientAPI capi, ElementBounds bounds) : base(capi, bounds) { }
    }
}
