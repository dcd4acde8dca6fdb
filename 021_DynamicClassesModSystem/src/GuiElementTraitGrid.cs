/*
 * Draws a grid of trait badges, each cell showing an item's icon centred at the top and its title
 * text beneath. ComposeElements frees the previous title textures and builds one new text texture
 * per item, in item order. RenderInteractiveElements then lays the cells out row by row, pairing
 * item i with title texture i, inside a scissor clipped to the element bounds. The column count
 * comes from the inner width divided by the scaled tile width. The mouse overrides are empty, so
 * input events do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Cairo;

namespace DynamicClassesModSystem
{
        // ---------------- Custom GuiElement grid (renders icons + wrapped titles)
        internal class GuiElementTraitGrid : GuiElement
        {
            private readonly ICoreClientAPI capi;
            private readonly List<TraitBadge> items;
            private readonly int tileW, tileH, iconSize, titlePad;

            // GPU textures for titles
            private readonly List<LoadedTexture> titleTextures = new();

            public GuiElementTraitGrid(ICoreClientAPI capi, ElementBounds bounds, List<TraitBadge> items, int tileW, int tileH, int iconSize, int titlePad)
                : base(capi, bounds)
            {
                this.capi = capi;
                // A null list becomes empty, so rendering simply returns early instead of failing.
                this.items = items ?? new List<TraitBadge>();
                this.tileW = tileW;
                this.tileH = tileH;
                this.iconSize = iconSize;
                this.titlePad = titlePad;
            }

            public override void ComposeElements(Context ctx, ImageSurface surface)
            {
                base.ComposeElements(ctx, surface);

                // Frees the textures from an earlier compose before regenerating, so repeated
                // composes don't keep stale GPU textures alive.
                foreach (var old in titleTextures) old?.Dispose();
                titleTextures.Clear();

                var textFont = CairoFont.WhiteSmallText().Clone().WithFontSize(12f);

                foreach (var it in items)
                {
                    // One texture is added per item in the same order, so index i here matches
                    // items[i] during rendering.
                    var titleTex = new TextTextureUtil(capi).GenTextTexture(it.Title, textFont, null);
                    titleTextures.Add(titleTex);
                }
            }

            public override void RenderInteractiveElements(float deltaTime)
            {
                base.RenderInteractiveElements(deltaTime);
                if (items.Count == 0) return;

                double ox = Bounds.renderX;
                double oy = Bounds.renderY;
                float tw = (float)GuiElement.scaled(tileW);
                float th = (float)GuiElement.scaled(tileH);
                float icon = (float)GuiElement.scaled(iconSize);
                float pad = (float)GuiElement.scaled(titlePad);
                // Example: inner width 300 with a scaled tile width of 64 gives floor(4.69) = 4
                // columns; if the bounds are narrower than one tile, it still uses 1.
                int cols = Math.Max(1, (int)Math.Floor(Bounds.InnerWidth / tw));

                capi.Render.PushScissor(Bounds, true);

                for (int i = 0; i < items.Count; i++)
                {
                    // Row-major layout: with 4 columns, item 5 lands at column 1, row 1.
                    int col = i % cols;
                    int row = i / cols;

                    float cellX = (float)(ox + col * tw);
                    float cellY = (float)(oy + row * th);

                    // draw icon centered
                    var it = items[i];
                    // Items without a loaded icon texture are skipped, but their title is still
                    // drawn.
                    if (it.Icon != null && it.Icon.TextureId != 0)
                    {
                        capi.Render.Render2DTexturePremultipliedAlpha(
                            it.Icon.TextureId,
                            cellX + (tw - icon) / 2f,
                            cellY,
                            icon, icon,
                            50f,
                            null
                        );
                    }

                    // draw title GPU texture under the icon
                    if (i < titleTextures.Count)
                    {
                        // Titles exist only after ComposeElements has run; until then, or if items
                        // outnumber the textures, only icons are drawn.
                        var lt = titleTextures[i];
                        float wTex = lt.Width;
                        float hTex = lt.Height;

                        // draw title below icon
                        float gap = (float)GuiElement.scaled(2.0); // small offset
                        // Centres the title in the cell and then nudges it right by a scaled 2;
                        // e.g. tile 64 and text 40 wide gives 12 + gap.
                        float tx = cellX + (tw - wTex) / 2f + gap;
                        float ty = cellY + icon + pad;

                        // Snaps to whole pixels so the text texture is not drawn at a fractional
                        // offset.
                        tx = (float)Math.Round(tx);
                        ty = (float)Math.Round(ty);


                        capi.Render.Render2DTexturePremultipliedAlpha(
                            lt.TextureId,
                            tx,
                            ty,
                            wTex, hTex,
                            50f,
                            null
                        );
                    }
                }

                // Matches the PushScissor above; it must run after the loop.
                capi.Render.PopScissor();
            }

            public override void OnMouseMove(ICoreClientAPI api, MouseEvent args) { }
            public override void OnMouseDown(ICoreClientAPI api, MouseEvent args) { }
            public override void OnMouseUp(ICoreClientAPI api, MouseEvent args) { }

            public override void Dispose()
            {
                // Frees the GPU title textures before the base cleanup.
                foreach (var lt in titleTextures) lt?.Dispose();
                base.Dispose();
            }
        }

    
}
