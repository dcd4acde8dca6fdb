/*
 * Shows a scrolling table of the player's waypoints taken from the world map's waypoint layer,
 * with one row per waypoint: icon, title, a distance-limit field and a show/hide switch. Toggle
 * lazily creates a single static instance, and every TryOpen rebuilds the whole table, so the rows
 * follow the current waypoint list and the stored state. Edits go straight to
 * WaypointDistanceState and WaypointFilterState, keyed by the waypoint's GUID. Rows are drawn
 * between a scissor push element and a scissor pop element. The scrollbar callback moves every
 * row's bounds by the scroll offset. Nested element classes supply the scissor pair, a late-drawn
 * scrollbar, a checkbox-like switch and a number field clipped to the viewport.
 */
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

using System;
using Cairo;

using Vintagestory.GameContent;

namespace WayPoint
{
    internal sealed class WaypointFilterDialog : GuiDialogGeneric
    {
        /// <summary>
        /// Shared by all Toggle calls. ResetInstance clears it, so the next Toggle builds a new
        /// dialog.
        /// </summary>
        private static WaypointFilterDialog instance;

        /// <summary>
        /// Cached by EnsureWaypointLayer. The layer is looked up again once it no longer appears in
        /// the manager's layer list.
        /// </summary>
        private Vintagestory.GameContent.WorldMapManager wmm;
        private Vintagestory.GameContent.WaypointMapLayer wpLayer;

        /// <summary>
        /// Composer keys used to add the scissor pair and the scrollbar and to fetch them back
        /// later.
        /// </summary>
        private const string ClipStartKey = "wpf-clip-start";
        private const string ClipEndKey   = "wpf-clip-end";
        private const string ScrollKey    = "wpf-sb";

        /// <summary>
        /// These are parallel per-row lists: index j in each list refers to the j-th row added by
        /// Compose. The scroll callback and the pass after composing use them to find every row's
        /// elements by position. Compose clears them before building.
        /// </summary>
        private readonly System.Collections.Generic.List<string> iconKeys  = new();
        private readonly System.Collections.Generic.List<string> titleKeys = new();
        private readonly System.Collections.Generic.List<string> numKeys   = new();
        private readonly System.Collections.Generic.List<string> swKeys    = new();
        /// <summary>
        /// The switch state read while building each row, applied again to the switches after
        /// Compose.
        /// </summary>
        private readonly System.Collections.Generic.List<bool>   swInitial = new();

        /// <summary>
        /// The GUID of each row's waypoint, or an empty string when the waypoint has none.
        /// </summary>
        private readonly System.Collections.Generic.List<string> rowGuids = new();

        /// <summary>
        /// Only Toggle creates instances. The constructor composes at once, and TryOpen composes
        /// again on every open.
        /// </summary>
        private WaypointFilterDialog(ICoreClientAPI capi) : base("Waypoint filters", capi)
        {
            Compose();
        }

        public static void Toggle(ICoreClientAPI capi)
        {
            // Once the instance exists, the capi passed to later calls is not used to build it.
            // Registration with the GUI manager still runs on every toggle before the dialog is
            // flipped open or closed.
            if (instance == null) instance = new WaypointFilterDialog(capi);
            capi.Gui.RegisterDialog(instance);
            instance.Toggle();
        }

        /// <summary>
        /// Only the reference is dropped; the old instance is not closed or disposed here.
        /// </summary>
        public static void ResetInstance() => instance = null;

        public override bool TryOpen()
        {
            // Rebuilding before each open picks up waypoints added, removed or edited since the
            // last open, and re-reads the stored limits and switch states.
            Recompose();
            return base.TryOpen();
        }

        private void Compose()
        {
            // Clearing the bookkeeping lists first makes row indices start again at zero for this
            // build.
            iconKeys.Clear();
            titleKeys.Clear();
            numKeys.Clear();
            swKeys.Clear();
            swInitial.Clear();
            rowGuids.Clear();

            CairoFont headerFont = CairoFont.WhiteSmallText();
            CairoFont textFont   = CairoFont.WhiteDetailText();

            // When no waypoint layer is found, a 360×160 placeholder is composed with a message
            // and a Close button, and no table is built.
            if (!EnsureWaypointLayer())
            {
                ElementBounds dlgTmp = ElementBounds.Fixed(0, 0, 360, 160).WithAlignment(EnumDialogArea.CenterMiddle);
                GuiComposer tmp = capi.Gui.CreateCompo("waypoint-filters", dlgTmp)
                    .AddShadedDialogBG(ElementBounds.Fill)
                    .AddDialogBG(dlgTmp.FlatCopy())
                    .AddDialogTitleBar(DialogTitle, () => TryClose())
                    .AddStaticText("Waypoints not available yet. Try again in-game.", headerFont,
                        ElementBounds.Fixed(14, 60, 332, 40))
                    .AddSmallButton("Close", () => { TryClose(); return true; }, ElementBounds.Fixed(130, 110, 100, 24));
                tmp.Compose(true);
                SingleComposer = tmp;
                return;
            }

            // Uses ownWaypoints when it has entries, otherwise Waypoints, otherwise an empty list.
            // An empty list yields a table with headers and no rows.
            var list = (wpLayer.ownWaypoints != null && wpLayer.ownWaypoints.Count > 0)
                        ? wpLayer.ownWaypoints
                        : (wpLayer.Waypoints ?? new System.Collections.Generic.List<Vintagestory.GameContent.Waypoint>());
            int rowCount   = list.Count;

            const int scrollbarY = 54;

            // Each row is 28 px high. The 20 px controls are centred with a (28 - 20) / 2 = 4 px
            // offset and the 16 px titles with a 6 px offset.
            const int rowHeight    = 20 + 8;
            // The viewport starts at y 54 and is 426 high, so it ends at y 480, above the Close
            // button at y 488.
            const int viewH        = 426;
            int sbw                = GuiElementScrollbar.DefaultScrollbarWidth;
            // W is the layout width used to put the scrollbar flush right inside the 520-wide
            // dialog.
            const int W            = 506;

            int padRight  = 14;
            // Example, assuming a 20 px scrollbar: sbStartX is 486 and innerRight is 472. That
            // gives showX 14 + 472 - 90 = 396, distX 396 - 40 - 80 = 276 and titleW max(60, 276 -
            // 40 - 74) = 162.
            int sbStartX  = W - sbw;
            int innerRight = sbStartX - padRight;

            int dueX      = padRight;
            // The title column starts after the 20 px icon and a 40 px gap: 14 + 60 = 74.
            int titleX    = dueX + 20 + 40;
            int showX     = padRight + innerRight - 90;

            int gapVar    = 40;
            int swW       = 90;
            int distW     = 80;

            int distX  = showX - gapVar - distW;
            // Math.Max keeps the title column at least 60 wide even when a wide scrollbar squeezes
            // the other columns.
            int titleW = Math.Max(60, distX - gapVar - titleX);

            ElementBounds dlg = ElementBounds.Fixed(0, 0, 520, 520).WithAlignment(EnumDialogArea.CenterMiddle);
            GuiComposer c = capi.Gui.CreateCompo("waypoint-filters", dlg)
                .AddShadedDialogBG(ElementBounds.Fill)
                .AddDialogBG(dlg.FlatCopy())
                .AddDialogTitleBar(DialogTitle, () => TryClose());

            c.AddStaticText("Icon",     headerFont, ElementBounds.Fixed(dueX,   34, 48,     16));
            c.AddStaticText("Title",    headerFont, ElementBounds.Fixed(titleX, 34, titleW, 16));
            c.AddStaticText("Distance", headerFont, ElementBounds.Fixed(distX,  34, distW,  16));
            c.AddStaticText("Show it?", headerFont, ElementBounds.Fixed(showX,  34, swW,    16));

            // The viewport lies below the header row. It is parented to the dialog so that its
            // world bounds, calculated now, give the screen rectangle used by the scissor and by
            // each element's InsideClipBounds.
            var clip = ElementBounds.Fixed(padRight, scrollbarY, innerRight, viewH).WithParent(dlg);
            clip.CalcWorldBounds();

            // ScissorStart draws at order -100 and ScissorEnd at 100, bracketing the row elements
            // between them.
            c.AddInteractiveElement(new ScissorStart(capi, clip), ClipStartKey);

            int y = 0;
            for (int i = 0; i < rowCount; i++)
            {
                var wp = list[i];
                // A null entry gets no row and does not advance y.
                if (wp == null) continue;

                string name = string.IsNullOrEmpty(wp.Title) ? "(untitled)" : wp.Title;

                // A waypoint without a GUID still gets a row, but its field and switch handlers
                // ignore edits.
                string guid = wp.Guid ?? "";
                rowGuids.Add(guid);

                bool shown  = WaypointFilterState.IsShown(wp);
                int? lim    = WaypointDistanceState.GetLimit(wp);

                // icon
                string iconKey = $"wpf-icon-{i}";
                var iconBounds = ElementBounds.Fixed(dueX, scrollbarY + y + (rowHeight - 20) / 2, 20, 20);
                // Drawn every frame. Uses the waypoint's icon name, or "circle" when it has none,
                // and falls back to the "circle" texture when the named one is missing or has
                // texture id 0. Draws nothing if neither texture is usable, and tints the texture
                // with the waypoint's colour.
                var icon = new GuiElementCustomRender(capi, iconBounds, (dt, eb) =>
                {
                    var texDict = wpLayer.texturesByIcon;
                    if (texDict == null || texDict.Count == 0) return;

                    string iname = wp.Icon ?? "circle";

                    LoadedTexture tex;
                    if (!(texDict.TryGetValue(iname, out tex) && tex != null && tex.TextureId != 0))
                    {
                        texDict.TryGetValue("circle", out tex);
                    }
                    if (tex == null || tex.TextureId == 0) return;

                    Vec4f rgba = new Vec4f();
                    ColorUtil.ToRGBAVec4f(wp.Color, ref rgba);
                    capi.Render.Render2DTexture(tex.TextureId, (float)eb.renderX, (float)eb.renderY, (float)eb.OuterWidth, (float)eb.OuterHeight, 91, rgba);

                });
                icon.InsideClipBounds = clip;
                c.AddInteractiveElement(icon, iconKey);
                iconKeys.Add(iconKey);

                // title
                string titleKey = $"wpf-title-{i}";
                var titleBounds = ElementBounds.Fixed(titleX, scrollbarY + y + (rowHeight - 16) / 2, titleW, 16);
                
                c.AddRichtext(name, textFont, titleBounds, titleKey);
                // The title is clipped to the viewport like every other row element.
                c.GetRichtext(titleKey).InsideClipBounds = clip;
                
                titleKeys.Add(titleKey);

                // distance
                string distKey = $"wpf-num-{i}";
                var distBounds = ElementBounds.Fixed(distX, scrollbarY + y + (rowHeight - 20) / 2, distW, 20).WithParent(dlg);
                // Empty or whitespace text clears the limit, and text that parses as an int stores
                // it; anything else leaves the stored limit as it was. Example: "250" stores 250,
                // "" removes the limit and "abc" changes nothing.
                var distField = new NumberField(capi, distBounds, (text) =>
                {
                    if (string.IsNullOrWhiteSpace(guid)) return;
                    if (string.IsNullOrWhiteSpace(text)) { WaypointDistanceState.SetLimit(guid, null); return; }
                    if (int.TryParse(text, out int v))   WaypointDistanceState.SetLimit(guid, v);
                }, headerFont)
                {
                    InsideClipBounds = clip,
                    IntMode = true
                };
                c.AddInteractiveElement(distField, distKey);
                numKeys.Add(distKey);

                // show/hide switch
                string swKey = $"wpf-sw-{i}";
                var switchSize = 12;
                // With swW 90 and a 12 px switch, rightGap is 78 and integer 78/4 is 19. The
                // switch therefore sits at showX + 19 - 2 = showX + 17.
                var rightGap = Math.Max(0, swW - switchSize);
                var switchX = showX + rightGap/4 - 2;
                var swBounds = ElementBounds.Fixed(switchX, scrollbarY + y + (rowHeight - 20) / 2, 20, 20).WithParent(dlg);
                // A toggle writes the new state for this GUID. On a row without a GUID only the
                // drawn state changes.
                var sw = new SwitchLike(capi, shown, (on) => {
                    if (string.IsNullOrEmpty(guid)) return;
                    WaypointFilterState.SetShown(guid, on);
                }, swBounds, 20d, 2d);
                sw.InsideClipBounds = clip;

                c.AddInteractiveElement(sw, swKey);
                swKeys.Add(swKey);
                swInitial.Add(shown);

                y += rowHeight;
            }

            c.AddInteractiveElement(new ScissorEnd(capi), ClipEndKey);

            // scrolling
            var scrollX = W - sbw;
            // The scrollbar uses the same y 54 and 426 px height as the viewport, at x W - sbw.
            var sbBounds = ElementBounds.Fixed(scrollX, scrollbarY, sbw, viewH);
            // On each scroll value, every row's four elements get fixedY = row base + centring
            // offset - offset, and their world bounds are recalculated so drawing and hit tests
            // follow. Example, row 3 at offset 50: 54 + 84 + 4 - 50 = 92 for the icon, field and
            // switch, and 94 for the title.
            var scroll = new LateScrollbar(capi, (float offsetY) =>
            {
                for (int j = 0; j < rowCount; j++)
                {
                    int rowBaseY = scrollbarY + j * rowHeight;

                    var icon = c.GetElement(iconKeys[j]);
                    icon.Bounds.fixedY = rowBaseY + (rowHeight - 20) / 2 - (int)offsetY;
                    icon.Bounds.CalcWorldBounds();

                    var title = c.GetRichtext(titleKeys[j]);
                    title.Bounds.fixedY = rowBaseY + (rowHeight - 16) / 2 - (int)offsetY;
                    title.Bounds.CalcWorldBounds();

                    var num = c.GetElement(numKeys[j]);
                    num.Bounds.fixedY = rowBaseY + (rowHeight - 20) / 2 - (int)offsetY;
                    num.Bounds.CalcWorldBounds();

                    var sw = c.GetElement(swKeys[j]);
                    sw.Bounds.fixedY = rowBaseY + (rowHeight - 20) / 2 - (int)offsetY;
                    sw.Bounds.CalcWorldBounds();
                }
            }, sbBounds);

            c.AddInteractiveElement(scroll, ScrollKey);

            // close
            c.AddSmallButton("Close", () => { TryClose(); return true; },
                ElementBounds.Fixed(210, 488, 100, 24));

            // Compose has to run before the pass below, which fetches the elements back from
            // SingleComposer.
            c.Compose(true);
            SingleComposer = c;

            // After composing, each switch and field gets its clip again and each switch gets its
            // initial state. Each field shows its stored limit, or stays empty when there is none
            // or the limit is 0 or below. Fields on rows without a GUID are left untouched.
            for (int j = 0; j < swKeys.Count; j++)
            {
                if (SingleComposer.GetElement(swKeys[j]) is SwitchLike sw)
                {
                    sw.InsideClipBounds = clip;
                    sw.SetValue(swInitial[j]);
                }
                if (SingleComposer.GetElement(numKeys[j]) is NumberField nf)
                {
                    nf.InsideClipBounds = clip;

                    var guid = j < rowGuids.Count ? rowGuids[j] : "";
                    if (!string.IsNullOrEmpty(guid))
                    {
                        var lim = WaypointDistanceState.GetLimit(guid);
                        if (lim.HasValue && lim.Value > 0) nf.SetText(lim.Value.ToString());
                        else nf.SetText("");
                    }
                }
            }

            // Content height is never smaller than the viewport. With 10 rows it is 280, so both
            // heights are 426. With 20 rows it is 560 against a 426 viewport.
            float contentH = Math.Max(viewH, rowCount * rowHeight);
            SingleComposer.GetScrollbar(ScrollKey).SetHeights(viewH, contentH);
        }

        private void Recompose()
        {
            // The old composer is disposed before a new one is built and assigned.
            SingleComposer?.Dispose();
            Compose();
        }

        /// <summary>
        /// Returns whether a WaypointMapLayer is available, caching the manager and the layer. A
        /// cached layer is reused only while the manager's list still contains it; otherwise the
        /// first WaypointMapLayer in the list is taken. A missing or empty list clears the cache.
        /// </summary>
        private bool EnsureWaypointLayer()
        {
            if (wmm == null)
                wmm = capi.ModLoader.GetModSystem<WorldMapManager>(true);

            var list = wmm?.MapLayers;
            if (list == null || list.Count == 0)
            {
                wpLayer = null;
                return false;
            }

            if (wpLayer == null || !list.Contains(wpLayer))
            {
                wpLayer = null;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is Vintagestory.GameContent.WaypointMapLayer w)
                    {
                        wpLayer = w;
                        break;
                    }
                }
            }

            return wpLayer != null;
        }

        // clipping and scroll rendering
        private sealed class ScissorStart : GuiElement
        {
            /// <summary>
            /// Pushes the viewport rectangle onto the render scissor stack when drawn. It reports
            /// no point as inside and ignores all mouse input, so it never takes clicks from the
            /// rows.
            /// </summary>
            private readonly ElementBounds clip;
            public override double DrawOrder => -100;

            public ScissorStart(ICoreClientAPI capi, ElementBounds clip) : base(capi, clip)
            {
                this.clip = clip;
            }

            public override void RenderInteractiveElements(float dt) => api.Render.PushScissor(clip, false);
            public override bool IsPositionInside(int posX, int posY) => false;
            public override void OnMouseDown(ICoreClientAPI api, MouseEvent mouse) { }
            public override void OnMouseUp(ICoreClientAPI api, MouseEvent mouse) { }
            public override void OnMouseMove(ICoreClientAPI api, MouseEvent mouse) { }
            public override void OnMouseWheel(ICoreClientAPI api, MouseWheelEventArgs args) { }
        }

        /// <summary>
        /// Pops the scissor pushed by ScissorStart. Its zero-size bounds and empty handlers keep it
        /// out of layout and input.
        /// </summary>
        private sealed class ScissorEnd : GuiElement
        {
            public override double DrawOrder => 100;

            public ScissorEnd(ICoreClientAPI capi) : base(capi, ElementBounds.Fixed(0, 0, 0, 0)) { }

            public override void RenderInteractiveElements(float dt) => api.Render.PopScissor();
            public override bool IsPositionInside(int posX, int posY) => false;
            public override void OnMouseDown(ICoreClientAPI api, MouseEvent mouse) { }
            public override void OnMouseUp(ICoreClientAPI api, MouseEvent mouse) { }
            public override void OnMouseMove(ICoreClientAPI api, MouseEvent mouse) { }
            public override void OnMouseWheel(ICoreClientAPI api, MouseWheelEventArgs args) { }
        }

        /// <summary>
        /// The scrollbar draws at order 1000, after ScissorEnd's pop at order 100.
        /// </summary>
        private sealed class LateScrollbar : GuiElementScrollbar
        {
            public override double DrawOrder => 1000;

            public LateScrollbar(ICoreClientAPI capi, Action<float> onNewScrollbarValue, ElementBounds bounds)
                : base(capi, onNewScrollbarValue, bounds) { }
        }

        /// <summary>
        /// A square toggle drawn from two textures made at construction: a faint rounded frame, and
        /// a smaller filled square inset by the padding that is drawn only while on.
        /// </summary>
        private sealed class SwitchLike : GuiElement
        {
            private readonly Action<bool> handler;
            private LoadedTexture frameTex;
            private LoadedTexture onTex;
            private bool on;

            private readonly double unscaledPadding;
            private readonly double unscaledSize;
            
            /// <summary>
            /// Focusable lets the composer give the switch focus.
            /// </summary>
            public override bool Focusable => true;

            public SwitchLike(ICoreClientAPI capi, bool initial, Action<bool> onToggled, ElementBounds bounds, double size, double padding)
                : base(capi, bounds)
            {
                on = initial;
                handler = onToggled;
                unscaledPadding = padding;
                unscaledSize = size;
                frameTex = new LoadedTexture(capi);
                onTex    = new LoadedTexture(capi);
                

                GenerateTextures();
            }

            private void GenerateTextures()
            {
                // Sizes follow the GUI scale. At scale 1 with size 20 and padding 2, the frame is
                // 20 px and the inner square max(2, 20 - 4) = 16 px, so the square sits centred
                // with 2 px on each side.
                double size = scaled(unscaledSize);
                double padding = scaled(unscaledPadding);
                double inner = Math.Max(2d, size - 2d * padding);

                using (ImageSurface sFrame = new ImageSurface(Format.Argb32, (int)Math.Ceiling(size), (int)Math.Ceiling(size)))
                using (Context ctxF = new Context(sFrame))
                {
                    // The Source operator plus a transparent paint clears the surface before
                    // drawing.
                    ctxF.Operator = Operator.Source;
                    ctxF.SetSourceRGBA(0,0,0,0); ctxF.Paint();
                    ctxF.LineWidth = 1;
                    // The .5 offsets centre the 1 px stroke on pixel rows and columns.
                    RoundRectangle(ctxF, .5, .5, size-1, size-1, 1);
                    ctxF.SetSourceRGBA(0,0,0,0.35);
                    ctxF.Stroke();
                    generateTexture(sFrame, ref frameTex);
                }

                using (ImageSurface sOn = new ImageSurface(Format.Argb32, (int)Math.Ceiling(inner), (int)Math.Ceiling(inner)))
                using (Context ctxOn = new Context(sOn))
                {
                    ctxOn.Operator = Operator.Source;
                    ctxOn.SetSourceRGBA(0,0,0,0); ctxOn.Paint();
                    RoundRectangle(ctxOn, 0, 0, inner, inner, 1);
                    ctxOn.SetSourceRGBA(0,0,0,1);
                    ctxOn.FillPreserve();
                    // The water texture pattern is laid over the black fill that FillPreserve kept
                    // as the path.
                    fillWithPattern(api, ctxOn, waterTextureName, false, true, 255, 0.5f);
                    generateTexture(sOn, ref onTex);
                }
            }

            /// <summary>
            /// Sets the state without calling the handler or playing a sound.
            /// </summary>
            public void SetValue(bool value) => on = value;

            public override void RenderInteractiveElements(float deltaTime)
            {
                // The frame is always drawn. The inner square is added only while on, shifted by
                // the scaled padding.
                api.Render.Render2DLoadedTexture(frameTex, (int)Bounds.renderX, (int)Bounds.renderY, 50);
                if (on)
                {
                    double p = scaled(unscaledPadding);
                    api.Render.Render2DLoadedTexture(onTex,
                        (int)(Bounds.renderX + p),
                        (int)(Bounds.renderY + p), 50);
                }
            }

            public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
            {
                base.OnMouseDownOnElement(api, args);

                // Clicks on a part of the switch scrolled outside the viewport are ignored, so
                // hidden rows cannot be toggled.
                if (InsideClipBounds != null && !InsideClipBounds.PointInside(args.X, args.Y))
                    return;
                on = !on;

                handler?.Invoke(on);
                api.Gui.PlaySound("toggleswitch");
            }

            public override void Dispose()
            {
                base.Dispose();
                frameTex.Dispose();
                onTex.Dispose();
            }
        }

        /// <summary>
        /// A number input with its own translucent embossed background and a highlight covering its
        /// whole area. When clipped, its text is drawn within the part of its bounds that lies
        /// inside the viewport.
        /// </summary>
        private sealed class NumberField : GuiElementNumberInput
        {
            private LoadedTexture frameTex;

            public NumberField(ICoreClientAPI capi, ElementBounds bounds, Action<string> onChanged, CairoFont font)
                : base(capi, bounds, onChanged, font)
            {
                frameTex = new LoadedTexture(capi);
            }
            
            /// <summary>
            /// Used after Compose to show the stored limit in the field.
            /// </summary>
            public void SetText(string s) => base.SetValue(s, true);

            public override void ComposeTextElements(Context ctx, ImageSurface surface)
            {
                // World bounds are refreshed first because the surface sizes below are read from
                // them.
                Bounds.CalcWorldBounds();

                int innerW = (int)Math.Ceiling(Bounds.InnerWidth);
                int innerH = (int)Math.Ceiling(Bounds.InnerHeight);

                // Math.Max(1, …) keeps the surface at least 1×1 when the inner size rounds to
                // zero.
                using (ImageSurface inner = new ImageSurface(Format.Argb32, Math.Max(1, innerW), Math.Max(1, innerH)))
                using (Context ictx = new Context(inner))
                {
                    ictx.SetSourceRGBA(0,0,0,0.2);
                    RoundRectangle(ictx, 0, 0, innerW, innerH, 1);
                    ictx.Fill();
                    EmbossRoundRectangleElement(ictx, 0, 0, innerW, innerH, true, 2, 1);
                    generateTexture(inner, ref frameTex);
                }

                using (ImageSurface hilite = new ImageSurface(Format.Argb32, (int)Bounds.OuterWidth, (int)Bounds.OuterHeight))
                using (Context hctx = new Context(hilite))
                {
                    hctx.SetSourceRGBA(1, 1, 1, 0.2);
                    hctx.Paint();
                    generateTexture(hilite, ref highlightTexture);
                }

                // The highlight is a sibling copy of the bounds with padding removed and then
                // grown by twice the absolute padding on each axis.
                highlightBounds = Bounds.CopyOffsetedSibling(0, 0, 0, 0)
                                        .WithFixedPadding(0, 0)
                                        .FixedGrow(2 * Bounds.absPaddingX, 2 * Bounds.absPaddingY);
                highlightBounds.CalcWorldBounds();
            }
            
            public override void RenderInteractiveElements(float deltaTime)
            {
                api.Render.Render2DLoadedTexture(frameTex,
                    (int)Bounds.renderX,
                    (int)Bounds.renderY,
                    50);
                    
                // Without a clip the base class renders as usual, after the frame texture.
                var clip = InsideClipBounds;
                if (clip == null)
                {
                    base.RenderInteractiveElements(deltaTime);
                    return;
                }
                
                {
                    // With a clip, the fixed bounds are cut to the part inside the viewport, the
                    // base renders within them, and the original values are restored. Screen-pixel
                    // cuts become unscaled units by dividing by scaled(1). Example at scale 1: a
                    // 20-high field whose top lies 10 px above the viewport gets cutTop 10 and
                    // renders 10 high, starting 10 lower.
                    double oldX = Bounds.fixedX;
                    double oldY = Bounds.fixedY;
                    double oldW = Bounds.fixedWidth;
                    double oldH = Bounds.fixedHeight;

                    double cutLeft   = Math.Max(0, clip.renderX - Bounds.renderX) / scaled(1);
                    double cutRight  = Math.Max(0, (Bounds.renderX + Bounds.OuterWidth) - (clip.renderX + clip.OuterWidth)) / scaled(1);
                    double cutTop    = Math.Max(0, clip.renderY - Bounds.renderY) / scaled(1);
                    double cutBottom = Math.Max(0, (Bounds.renderY + Bounds.OuterHeight) - (clip.renderY + clip.OuterHeight)) / scaled(1);

                    double newW = Bounds.fixedWidth  - cutLeft - cutRight;
                    double newH = Bounds.fixedHeight - cutTop  - cutBottom;

                    // If less than half a unit is visible in either direction, the base render is
                    // skipped.
                    if (newW > 0.5 && newH > 0.5)
                    {
                        Bounds.fixedX     = oldX + cutLeft;
                        Bounds.fixedY     = oldY + cutTop;
                        Bounds.fixedWidth = newW;
                        Bounds.fixedHeight= newH;
                        Bounds.CalcWorldBounds();

                        base.RenderInteractiveElements(deltaTime);

                        Bounds.fixedX     = oldX;
                        Bounds.fixedY     = oldY;
                        Bounds.fixedWidth = oldW;
                        Bounds.fixedHeight= oldH;
                        Bounds.CalcWorldBounds();
                    }

                    // A GL scissor is set to the viewport. GL counts y from the bottom of the
                    // frame, so with frame height 1080, renderY 200 and height 426 the y is 1080 -
                    // 626 = 454.
                    if (InsideClipBounds != null)
                    {
                        var cb = InsideClipBounds;
                        int burnedH = cb.OuterHeightInt;
                        int burnedY = (int)(api.Render.FrameHeight - (cb.renderY + burnedH));
                        api.Render.GlScissor((int)cb.renderX, burnedY, cb.OuterWidthInt, burnedH);
                        api.Render.GlScissorFlag(true);
                    }
                }
            }
            /// <summary>
            /// Releases the frame texture along with the base class resources.
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();
                frameTex.Dispose();
            }
        }
    }
}
