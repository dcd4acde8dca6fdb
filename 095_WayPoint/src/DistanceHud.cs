/*
 * Draws world waypoints as 2D screen markers, each with an icon and a distance label. Each Ortho
 * frame, WaypointHudRenderer takes the list from the world map's waypoint layer and sorts it
 * pinned first, then nearest. It drops waypoints that are hidden or beyond their distance cap,
 * projects the rest to the screen and pins off-screen pinned ones to the padded screen edge.
 * WaypointToggle and WaypointFilterInputHandler bind hotkeys that switch the HUD and open the
 * filter dialog. The two state classes keep per-world, per-Guid visibility and distance settings
 * in client int settings behind in-memory caches, and Bind must run first so their keys and
 * settings access point at the current world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace WayPoint
{
    /// <summary>
    /// Owns every label texture in labels and frees them through ClearLabels, which runs on
    /// Dispose, on an empty list and when the waypoint layer changes.
    /// </summary>
    public sealed class WaypointHudRenderer : IRenderer, IDisposable
    {
        private readonly ICoreClientAPI capi;
        private readonly IRenderAPI rapi;

        /// <summary>
        /// Resolved lazily by EnsureWaypointLayer and looked up again whenever the cached layer is
        /// no longer in the manager's layer list.
        /// </summary>
        private WorldMapManager wmm;
        private WaypointMapLayer wpLayer;

        private CairoFont labelFont;
        /// <summary>
        /// ToRGBAVec4f writes into this instance by ref, so drawing an icon needs no new Vec4f.
        /// </summary>
        private Vec4f tint = new Vec4f(); // reused

        /// <summary>
        /// Fallback when the layer has no Waypoints list; it is only read, never filled.
        /// </summary>
        private static readonly List<Waypoint> Empty = new List<Waypoint>();

        // label cache
        private sealed class LabelCache
        {
            /// <summary>
            /// Last is the text currently baked into Tex, so a texture is rebuilt only when the
            /// text changes, for example when 42m becomes 43m.
            /// </summary>
            public LoadedTexture Tex;
            public string Last = "";
            public LabelCache(LoadedTexture t) { Tex = t; }
        }
        /// <summary>
        /// Keyed by Guid or by the title@position fallback key; liveKeys gathers the keys seen in a
        /// frame so that entries not seen are disposed after the loop.
        /// </summary>
        private readonly Dictionary<string, LabelCache> labels = new Dictionary<string, LabelCache>();
        private readonly HashSet<string> liveKeys = new HashSet<string>();

        public WaypointHudRenderer(ICoreClientAPI capi)
        {
            this.capi = capi;
            this.rapi = capi.Render;

            // Black stroke two units wide around white text, drawn twice, keeps labels readable
            // against any terrain.
            labelFont = CairoFont.WhiteSmallText()
                .WithStroke(new double[] { 0, 0, 0, 1 }, 2.0)
                .WithRenderTwice();
        }

        public double RenderOrder => 1.03;
        public int RenderRange => int.MaxValue;

        public void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            if (stage != EnumRenderStage.Ortho) return; // 2D overlay pass
            // When toggled off the frame returns early and cached labels are kept, not disposed.
            if (!WaypointToggle.Enabled) return;

            var player = capi.World?.Player?.Entity;
            if (player == null) return;

            if (!EnsureWaypointLayer()) return;

            // Use own waypoints if present, else all (client mirrors its own list)
            var list = (wpLayer.ownWaypoints?.Count > 0) ? wpLayer.ownWaypoints : (wpLayer.Waypoints ?? Empty);
            // Returning here skips the stale-label sweep at the end, so all labels are cleared
            // explicitly.
            if (list.Count == 0) { ClearLabels(); return; }

            // Distances and directions are measured from the camera position, not from the
            // player's feet.
            var eye = player.CameraPos;
            int w = rapi.FrameWidth, h = rapi.FrameHeight;

            // GUI-aware padding
            float pad = 32f * RuntimeEnv.GUIScale;

            // Padded drawing area; at GUIScale 1 on 1920x1080 it spans x 32..1888 and y 32..1048,
            // with center 960,540.
            float minX = pad, maxX = w - pad, minY = pad, maxY = h - pad;
            float cx = w * 0.5f, cy = h * 0.5f;

            int drawn = 0;
            // With the cap at int.MaxValue the break at the loop end only fires after that many
            // draws.
            const int maxDraws = int.MaxValue;
            liveKeys.Clear();

            // Sort: pinned first, then nearest by horizontal distance squared
            foreach (var wp in list.OrderByDescending(w => w.Pinned)
                                   .ThenBy(w =>
                                   {
                                       double dx = w.Position.X - eye.X, dz = w.Position.Z - eye.Z;
                                       return dx * dx + dz * dz;
                                   }))
            {
                if (wp == null) continue;

                string title = wp.Title ?? "";
                string key = wp.Guid ?? $"{title}@{wp.Position.X:F1},{wp.Position.Y:F1},{wp.Position.Z:F1}";
                // The key is recorded before the filter checks, so hidden or out-of-range
                // waypoints keep their cached label textures.
                liveKeys.Add(key);

                // Hide only if user said hidden
                if (!WaypointFilterState.IsShown(wp)) continue;

                // Per-waypoint distance gate (no global default)
                double dx = wp.Position.X - eye.X;
                // The +1 aims one block above the waypoint position; the projection below uses the
                // same offset.
                double dy = (wp.Position.Y + 1.0) - eye.Y;
                double dz = wp.Position.Z - eye.Z;
                // Rounded 3D distance; dx=3, dy=4, dz=0 gives 5.
                int distMeters = (int)Math.Round(Math.Sqrt(dx * dx + dy * dy + dz * dz));

                int? limit = WaypointDistanceState.GetLimit(wp);
                // A null or non-positive limit means no cap; with a limit of 100, 101m is skipped
                // and 100m is drawn.
                if (limit.HasValue && limit.Value > 0 && distMeters > limit.Value)
                    continue;

                // Project target
                bool result = ProjectWorldToScreen(wp.Position.X, wp.Position.Y + 1.0, wp.Position.Z,
                                                   out float sx, out float sy, out bool inFront);
                // A point projected inside the padding band still counts as off-screen.
                bool visibleOnScreen = result && inFront &&
                                       sx >= minX && sx <= maxX && sy >= minY && sy <= maxY;

                float drawX, drawY;

                // If not pinned and not visible, skip
                if (visibleOnScreen)
                {
                    drawX = sx; drawY = sy;
                }
                else
                {
                    // Unpinned off-screen waypoints are dropped; pinned ones are moved onto the
                    // screen edge.
                    if (!wp.Pinned) continue;

                    float vx, vy;
                    if (result && inFront)
                    {
                        vx = sx - cx; vy = sy - cy; // facing side
                    }
                    else
                    {
                        // World -> View using adjusted Y (+1)
                        var view = rapi.PerspectiveViewMat;
                        // Behind the camera the projection is unusable, so the eye-relative offset
                        // is rotated by the view matrix's rotation part alone, without
                        // translation, to get a direction.
                        double wx = dx, wy = dy, wz = dz;
                        double vvx = view[0] * wx + view[4] * wy + view[8] * wz;
                        double vvy = view[1] * wx + view[5] * wy + view[9] * wz;
                        vx = (float)vvx; vy = (float)(-vvy); // match projection’s Y-axis handling
                    }

                    float vlen = GameMath.Sqrt(vx * vx + vy * vy);
                    // A degenerate direction falls back to straight up, which after the ray step
                    // lands at the top edge.
                    if (vlen < 1e-6f) { vx = 0; vy = -1; vlen = 1f; }
                    vx /= vlen; vy /= vlen;

                    // t is how far the ray from the screen center along the unit direction travels
                    // before it meets the padded rectangle; with direction (1,0) on 1920x1080, tR
                    // = (1888-960)/1 = 928, so drawX = 1888.
                    float tx = float.PositiveInfinity, ty = float.PositiveInfinity;
                    if (Math.Abs(vx) > 1e-6f)
                    {
                        float tL = (minX - cx) / vx;
                        float tR = (maxX - cx) / vx;
                        tx = Math.Min(Math.Abs(tL), Math.Abs(tR));
                    }
                    if (Math.Abs(vy) > 1e-6f)
                    {
                        float tT = (minY - cy) / vy;
                        float tB = (maxY - cy) / vy;
                        ty = Math.Min(Math.Abs(tT), Math.Abs(tB));
                    }
                    float t = Math.Min(tx, ty);
                    // If neither component gave a finite t, the larger frame dimension is used and
                    // the clamps below pull the point back inside.
                    if (!float.IsFinite(t)) t = Math.Max(w, h);

                    drawX = cx + vx * t;
                    drawY = cy + vy * t;
                    drawX = GameMath.Clamp(drawX, minX, maxX);
                    drawY = GameMath.Clamp(drawY, minY, maxY);
                }

                // Icon sprite
                float iconPx = 16f * RuntimeEnv.GUIScale;
                // A color of 0 is treated as unset and drawn white.
                int color = wp.Color != 0 ? wp.Color : ColorUtil.WhiteArgb;
                LoadedTexture tex = null;
                var texDict = wpLayer.texturesByIcon;
                if (texDict != null && wp.Icon != null)
                {
                    // An unknown icon name falls back to the layer's "circle" texture; with no
                    // icon or no dictionary, a plain rectangle in the waypoint color is drawn
                    // instead.
                    if (!texDict.TryGetValue(wp.Icon, out tex)) texDict.TryGetValue("circle", out tex);
                }
                if (tex != null)
                {
                    ColorUtil.ToRGBAVec4f(color, ref tint);
                    rapi.Render2DTexture(tex.TextureId, drawX - iconPx * 0.5f, drawY - iconPx * 0.5f, iconPx, iconPx, 91f, tint);
                }
                else
                {
                    rapi.RenderRectangle(drawX - iconPx * 0.5f, drawY - iconPx * 0.5f, 91f, iconPx, iconPx, color);
                }

                // Label text above icon (Title + meters)
                string text = (title.Length > 0) ? $"{title} ({distMeters}m)" : $"({distMeters}m)";

                if (!labels.TryGetValue(key, out var cache))
                {
                    cache = new LabelCache(new LoadedTexture(capi));
                    labels[key] = cache;
                }

                if (!string.Equals(cache.Last, text, StringComparison.Ordinal))
                {
                    cache.Last = text;
                    // Rebuilds the texture in place through the ref argument, using the cache's
                    // existing LoadedTexture.
                    capi.Gui.TextTexture.GenOrUpdateTextTexture(text, labelFont, ref cache.Tex, null);
                }

                // A TextureId of 0 means no text texture exists yet, so nothing is drawn.
                if (cache.Tex?.TextureId > 0)
                {
                    float tw = cache.Tex.Width, th = cache.Tex.Height;
                    float textX = drawX - tw * 0.5f;
                    // The label sits centered above the icon with a 2-pixel gap: its top edge is
                    // drawY minus half the icon, minus the label height, minus 2.
                    float textY = drawY - iconPx * 0.5f - th - 2f;

                    rapi.Render2DTexture(cache.Tex.TextureId, textX, textY, tw, th, 91f, null);
                }

                if (++drawn >= maxDraws) break;
            }

            // Labels whose waypoint no longer exists in the list are disposed.
            foreach (var k in labels.Keys.Where(k => !liveKeys.Contains(k)).ToList())
            {
                labels[k].Tex?.Dispose();
                labels.Remove(k);
            }
        }

        /// <summary>
        /// Returns true only when a WaypointMapLayer is found; switching to a different layer
        /// instance clears the labels built for the previous one.
        /// </summary>
        private bool EnsureWaypointLayer()
        {
            if (wmm == null)
                wmm = capi.ModLoader.GetModSystem<WorldMapManager>(true);

            var mapLayers = wmm?.MapLayers;
            if (mapLayers == null || mapLayers.Count == 0)
            {
                wpLayer = null;
                return false;
            }

            if (wpLayer == null || !mapLayers.Contains(wpLayer))
            {
                wpLayer = null;
                for (int i = 0; i < mapLayers.Count; i++)
                {
                    if (mapLayers[i] is WaypointMapLayer wpl)
                    {
                        wpLayer = wpl;
                        ClearLabels();
                        break;
                    }
                }
            }

            return wpLayer != null;
        }

        private void ClearLabels()
        {
            foreach (var kv in labels) kv.Value.Tex?.Dispose();
            labels.Clear();
        }

        /// <summary>
        /// Multiplies by the view and then the projection matrix, both read as 16-element arrays
        /// with the translation at indices 12 to 14, then maps NDC to pixels with Y flipped so that
        /// ndcY 1 is the top row; ndcX 0 gives FrameWidth/2.
        /// </summary>
        private bool ProjectWorldToScreen(double wx, double wy, double wz, out float sx, out float sy, out bool inFront)
        {
            var view = rapi.PerspectiveViewMat;
            var proj = rapi.PerspectiveProjectionMat;

            double vx = view[0] * wx + view[4] * wy + view[8] * wz + view[12];
            double vy = view[1] * wx + view[5] * wy + view[9] * wz + view[13];
            double vz = view[2] * wx + view[6] * wy + view[10] * wz + view[14];
            double vw = view[3] * wx + view[7] * wy + view[11] * wz + view[15];

            double cx = proj[0] * vx + proj[4] * vy + proj[8] * vz + proj[12] * vw;
            double cy = proj[1] * vx + proj[5] * vy + proj[9] * vz + proj[13] * vw;
            double cz = proj[2] * vx + proj[6] * vy + proj[10] * vz + proj[14] * vw;
            double cw = proj[3] * vx + proj[7] * vy + proj[11] * vz + proj[15] * vw;

            // A positive w and z > -w mean the point is in front of the camera and not past the
            // near plane; otherwise sx and sy are zero and false is returned.
            inFront = (cw > 0.0001) && (cz > -cw);

            if (!inFront) { sx = sy = 0f; return false; }

            double ndcX = cx / cw;
            double ndcY = cy / cw;

            sx = (float)((ndcX * 0.5 + 0.5) * rapi.FrameWidth);
            sy = (float)((1.0 - (ndcY * 0.5 + 0.5)) * rapi.FrameHeight);
            return true;
        }

        /// <summary>
        /// Frees only this renderer's label textures; the icon textures belong to the map layer.
        /// </summary>
        public void Dispose()
        {
            ClearLabels();
        }
    }

    /// <summary>
    /// Toggle for client-side WayPoint HUD rendering, bound to a registered hotkey.
    /// Default hotkey is Z.
    /// </summary>
    public static class WaypointToggle
    {
        /// <summary>
        /// Kept for the lifetime of the hotkey registration.
        /// </summary>
        private static ICoreClientAPI capi;

        /// <summary>Current on/off state.</summary>
        public static bool Enabled { get; private set; }

        /// <summary>
        /// Initializes the hotkey and handler.
        /// </summary>
        public static void Init(ICoreClientAPI api)
        {
            capi = api;

            // Register the hotkey so it shows in Settings → Hotkeys
            if (!capi.Input.HotKeys.ContainsKey("waypoint.toggle"))
            {
                // Registration is skipped if the code already exists, but the handler below is set
                // again on every Init.
                capi.Input.RegisterHotKey(
                    "waypoint.toggle",
                    "Toggle In World WayPoints",
                    GlKeys.Z,
                    HotkeyType.CharacterControls,
                    false,
                    false,
                    false
                );
            }

            // Wire the handler that flips Enabled
            capi.Input.SetHotKeyHandler(
                "waypoint.toggle",
                _ => { Enabled = !Enabled; return true; }
            );

            // Make sure it’s active in-world
            var hk = capi.Input.GetHotKeyByCode("waypoint.toggle");
            // Makes the hotkey fire while in the game world, not only in menus.
            if (hk != null) hk.IsIngameHotkey = true;

            // Start disabled
            Enabled = false;
        }

        /// <summary>Resets state (does not unregister the hotkey).</summary>
        public static void Reset() => Enabled = false;
    }

    /// <summary>
    /// Binds a hotkey that toggles WaypointFilterDialog; registration runs from the constructor and
    /// can be repeated through EnsureRegistered.
    /// </summary>
    public sealed class WaypointFilterInputHandler
    {
        private readonly ICoreClientAPI capi;
        private const string HOTKEY_CODE = "waypoint.filter.toggle";
        private const GlKeys DEFAULT_KEY = GlKeys.K;

        /// <summary>
        /// MinValue ensures the first press is always accepted.
        /// </summary>
        private DateTime lastToggle = DateTime.MinValue;
        private const double CooldownSeconds = 0.5;

        public WaypointFilterInputHandler(ICoreClientAPI api)
        {
            capi = api;
            EnsureRegistered();
        }

        public void EnsureRegistered()
        {
            // Register once if this mod hasn’t added it yet
            if (!capi.Input.HotKeys.ContainsKey(HOTKEY_CODE))
            {
                capi.Input.RegisterHotKey(
                    HOTKEY_CODE,
                    "Waypoint filters",
                    DEFAULT_KEY,
                    HotkeyType.CharacterControls,
                    false,
                    false,
                    false
                );
            }

            // Bind a handler
            capi.Input.SetHotKeyHandler(HOTKEY_CODE, OnHotKey);

            // Make sure it’s active in-world
            var hk = capi.Input.GetHotKeyByCode(HOTKEY_CODE);
            if (hk != null) hk.IsIngameHotkey = true;
        }

        private bool OnHotKey(KeyCombination key)
        {
            var now = DateTime.Now;
            // Presses within 0.5s of the last accepted one still report the key as handled but do
            // nothing; a press at 0.0 toggles, at 0.3 is ignored, at 0.6 toggles.
            if ((now - lastToggle).TotalSeconds < CooldownSeconds) return true; // debounce
            lastToggle = now;

            WaypointFilterDialog.Toggle(capi);
            return true; // consume
        }
    }

    /// <summary>
    /// Caches a per-Guid show flag backed by client int settings, with keys scoped by the savegame
    /// identifier.
    /// </summary>
    internal static class WaypointFilterState
    {
        private static ICoreClientAPI capi;

        // Preload cache to keep HUD cheap
        private static readonly Dictionary<string, bool> showCache = new();
        /// <summary>
        /// Scopes settings keys per world; "noworld" is used when there is no savegame identifier.
        /// </summary>
        private static string worldId = "noworld";

        public static void Bind(ICoreClientAPI api)
        {
            capi = api;
            worldId = api.World?.SavegameIdentifier ?? "noworld";
            // Clearing stops flags cached for one world from applying to the next.
            showCache.Clear();
        }

        // Per-world settings key for a waypoint's visibility
        private static string ShowKey(string guid) => $"waypointfilter.{worldId}.show.{guid}";

        public static bool IsShown(Waypoint wp)
        {
            // Waypoints without a Guid are always shown and never cached.
            if (wp?.Guid == null) return true;

            if (showCache.TryGetValue(wp.Guid, out var v)) return v;

            // Per-player persistence; everything lives in one table
            var storedShow = capi?.Settings?.Int.Get(ShowKey(wp.Guid), -1);
            // A missing setting (-1) or an absent settings object means shown, stored 0 means
            // hidden and any other value means shown.
            bool isShown = (storedShow ?? -1) < 0 || storedShow != 0; // default true
            showCache[wp.Guid] = isShown;
            return isShown;
        }

        public static void SetShown(string guid, bool shown)
        {
            showCache[guid] = shown;
            // The cache is updated first, so the HUD reflects the change on the next frame even if
            // capi is null.
            capi?.Settings?.Int.Set(ShowKey(guid), shown ? 1 : 0, true);
        }

        public static void Clear() => showCache.Clear();
    }

    /// <summary>
    /// Per-Guid distance caps, persisted like the show flags; all cache access goes through the
    /// sync lock.
    /// </summary>
    internal static class WaypointDistanceState
    {
        private static ICoreClientAPI capi;

        // Per-waypoint cache (guid -> limit where 0 = unbounded, >0 = show within N blocks)
        private static readonly Dictionary<string, int> limitCache = new();
        private static readonly object sync = new();
        private static string worldId = "noworld";

        public static void Bind(ICoreClientAPI api)
        {
            capi = api;
            worldId = api.World?.SavegameIdentifier ?? "noworld";
            lock (sync)
            {
                limitCache.Clear();
            }
        }

        private static string DistKey(string guid) => $"waypointfilter.{worldId}.dist.{guid}";

        /// <summary>
        /// Returns the distance cap in blocks, or null when the waypoint has no cap.
        /// Reads from cache; seeds cache from persisted value on first access.
        /// </summary>
        public static int? GetLimit(Waypoint wp)
        {
            if (wp?.Guid == null) return null;
            return GetLimit(wp.Guid);
        }

        public static int? GetLimit(string guid)
        {
            lock (sync)
            {
                if (limitCache.TryGetValue(guid, out int cached))
                    return cached > 0 ? cached : null;

                // Seed from persisted (one table for all waypoints)
                var storedLimit = capi?.Settings?.Int.Get(DistKey(guid), -1);
                int persisted = storedLimit ?? -1;
                // An unset value is not cached, so settings are read again on each call until
                // SetLimit stores a value.
                if (persisted < 0) { return null; }
                limitCache[guid] = persisted;
                return persisted > 0 ? persisted : null;
            }
        }

        /// <summary>
        /// Sets the per-pin distance cap and persists it.
        ///   > 0 : show up to N blocks
        ///   otherwise : show anywhere (no cap)
        /// </summary>
        public static void SetLimit(string guid, int? value)
        {
            if (string.IsNullOrEmpty(guid)) return;

            lock (sync)
            {
                // 0 = unbounded, >0 = cap
                int normalized = value.HasValue ? Math.Max(0, value.Value) : 0;
                limitCache[guid] = normalized;
                capi?.Settings?.Int.Set(DistKey(guid), normalized, true);
            }
        }

        /// <summary>
        /// Only the in-memory cache is dropped; persisted caps are read back on the next GetLimit.
        /// </summary>
        public static void Clear()
        {
            lock (sync)
            {
                limitCache.Clear();
            }
        }
    }
}
