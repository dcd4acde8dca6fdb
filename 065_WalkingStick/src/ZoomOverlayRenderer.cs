/*
 * Draws a full-screen zoom overlay in the Ortho stage while Visible is set. The overlay image is
 * scaled to fit the frame with its aspect ratio kept, and the leftover strips on two sides are
 * covered by a stretched one-pixel texture, both drawn at alpha Strength. Textures are built on
 * the first visible frame, and Dispose frees them so a later frame builds them again.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace WalkingStick;

public class ZoomOverlayRenderer : IRenderer
{
    private readonly ICoreClientAPI capi;
    private LoadedTexture texture = null;
    private LoadedTexture blackTexture = null;
    private bool built = false;

    public bool Visible { get; set; } = false;
    public float Strength { get; set; } = 0.50f;
    public double RenderOrder => 0.95;
    public int RenderRange => 1;

    public ZoomOverlayRenderer(ICoreClientAPI capi)
    {
        this.capi = capi;
    }

    private void BuildTextures()
    {
        if (built) return;
        // Set before loading so a missing overlay asset is not looked up again every frame;
        // without that asset the overlay is skipped.
        built = true;

        var asset = capi.Assets.TryGet(new AssetLocation("walkingstick:textures/gui/zoom-overlay.png"), true);
        if (asset != null)
        {
            BitmapRef bitmap = asset.ToBitmap(capi);
            texture = new LoadedTexture(capi, 0, bitmap.Width, bitmap.Height);
            capi.Render.LoadOrUpdateTextureFromRgba(bitmap.Pixels, false, 0, ref texture);
            bitmap.Dispose();
        }

        int[] blackPixels = new int[] { unchecked((int)0xFF000000) };
        blackTexture = new LoadedTexture(capi, 0, 1, 1);
        capi.Render.LoadOrUpdateTextureFromRgba(blackPixels, false, 0, ref blackTexture);
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (!Visible || stage != EnumRenderStage.Ortho) return;

        BuildTextures();
        if (texture == null || texture.TextureId == 0) return;

        float w = capi.Render.FrameWidth;
        float h = capi.Render.FrameHeight;
        float overlayAspect = (float)texture.Width / texture.Height;
        float screenAspect  = w / h;

        float drawW, drawH, drawX, drawY;
        // When the screen is wider than the image, the image fits the height and is centred
        // horizontally; otherwise it fits the width and is centred vertically. Example: a
        // 1920x1080 frame with a square image draws 1080x1080 at x 420.
        if (screenAspect > overlayAspect)
        {
            drawH = h; drawW = h * overlayAspect;
            drawX = (w - drawW) / 2f; drawY = 0f;
        }
        else
        {
            drawW = w; drawH = w / overlayAspect;
            drawX = 0f; drawY = (h - drawH) / 2f;
        }

        // The image is drawn at depth 200 and the bars at 199.
        capi.Render.Render2DTexture(texture.TextureId, drawX, drawY, drawW, drawH, 200f,
            new Vintagestory.API.MathTools.Vec4f(1f, 1f, 1f, Strength));

        if (blackTexture != null && blackTexture.TextureId != 0)
        {
            var blackColor = new Vintagestory.API.MathTools.Vec4f(1f, 1f, 1f, Strength);
            if (screenAspect > overlayAspect)
            {
                // Each bar is as wide as the side margin, so the two bars cover exactly the strips
                // the image leaves; in the 1920x1080 example each bar is 420 pixels wide.
                float barW = drawX;
                if (barW > 0f)
                {
                    capi.Render.Render2DTexture(blackTexture.TextureId, 0, 0, barW, h, 199f, blackColor);
                    capi.Render.Render2DTexture(blackTexture.TextureId, w - barW, 0, barW, h, 199f, blackColor);
                }
            }
            else
            {
                float barH = drawY;
                if (barH > 0f)
                {
                    capi.Render.Render2DTexture(blackTexture.TextureId, 0, 0, w, barH, 199f, blackColor);
                    capi.Render.Render2DTexture(blackTexture.TextureId, 0, h - barH, w, barH, 199f, blackColor);
                }
            }
        }
    }

    public void Dispose()
    {
        texture?.Dispose();
        texture = null;
        blackTexture?.Dispose();
        blackTexture = null;
        built = false;
    }
}
