/*
 * Draws fading grey line segments for projectile trails on the client. A single renderer instance
 * is created and registered lazily by the static AddSegment. AddProjectileSegment chains segments
 * by remembering each projectile's last endpoint. Each frame the renderer drops expired segments,
 * fades the rest linearly over their lifetime and draws them relative to the player's block
 * position. SetEnabled switches the feature globally and, when turning it off, clears every stored
 * segment and position.
 */
using System.Collections.Generic;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace CombatOverhaul.RangedSystems;

public sealed class ProjectileTrailRenderer : IRenderer
{
    private readonly ICoreClientAPI _api;
    private readonly List<TrailSegment> _segments = new();
    /// <summary>
    /// Static switch shared by all callers; when false, AddSegment ignores new segments and each
    /// frame clears the list.
    /// </summary>
    private static bool _enabled = true;
    /// <summary>
    /// Singleton created by EnsureRegistered and cleared in Dispose, so a later AddSegment
    /// registers a new renderer.
    /// </summary>
    private static ProjectileTrailRenderer? _instance;
    /// <summary>
    /// Static and keyed by projectile id, and never pruned per projectile; entries go when trails
    /// are disabled, when all live segments have expired, or when the renderer is disposed.
    /// </summary>
    private static readonly Dictionary<Guid, Vector3d> _lastProjectilePositions = new();

    public ProjectileTrailRenderer(ICoreClientAPI api)
    {
        _api = api;
    }

    public double RenderOrder => 0.5;
    public int RenderRange => 9999;
    public static bool Enabled => _enabled;

    public static void SetEnabled(bool enabled)
    {
        _enabled = enabled;
        if (!enabled)
        {
            _instance?._segments.Clear();
            _lastProjectilePositions.Clear();
        }
    }

    public static void AddSegment(ICoreClientAPI api, Vector3d from, Vector3d to, float lifetime, float width, int alpha)
    {
        if (!_enabled) return;
        EnsureRegistered(api);
        if (_instance == null) return;

        long now = api.World.ElapsedMilliseconds;
        // Inputs are clamped: lifetime at least 0.05 s, width at least 2, alpha between 160 and
        // 255. E.g. lifetime 0.02 and alpha 100 give a segment lasting 50 ms at alpha 160.
        _instance._segments.Add(new TrailSegment(
            from,
            to,
            now,
            now + (long)(Math.Max(0.05f, lifetime) * 1000),
            Math.Max(2f, width),
            Math.Clamp(Math.Max(alpha, 160), 0, 255)));
    }

    public static void RegisterProjectileStart(Guid projectileId, Vector3d position)
    {
        _lastProjectilePositions[projectileId] = position;
    }

    public static void AddProjectileSegment(ICoreClientAPI api, Guid projectileId, Vector3d fallbackFrom, Vector3d to, float lifetime, float width, int alpha)
    {
        // Starts from this projectile's last recorded endpoint if there is one, so consecutive
        // calls join into one unbroken trail; fallbackFrom is used only when no position is
        // remembered.
        Vector3d from = _lastProjectilePositions.TryGetValue(projectileId, out Vector3d lastPosition)
            ? lastPosition
            : fallbackFrom;

        AddSegment(api, from, to, lifetime, width, alpha);
        _lastProjectilePositions[projectileId] = to;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (!_enabled)
        {
            _segments.Clear();
            return;
        }

        if (_segments.Count == 0 || _api.World?.Player?.Entity == null) return;

        long now = _api.World.ElapsedMilliseconds;
        BlockPos playerPos = _api.World.Player.Entity.Pos.AsBlockPos;
        // RenderLine takes a block position origin plus float offsets, so segment ends are
        // converted to offsets from the player's block.
        Vector3d origin = new(playerPos.X, playerPos.Y, playerPos.Z);

        // Walks backwards so RemoveAt does not shift indexes still to be visited.
        for (int i = _segments.Count - 1; i >= 0; i--)
        {
            TrailSegment segment = _segments[i];
            if (now >= segment.ExpiresAtMs)
            {
                _segments.RemoveAt(i);
                continue;
            }

            float progress = (now - segment.CreatedAtMs) / (float)(segment.ExpiresAtMs - segment.CreatedAtMs);
            // Linear fade: halfway through its life a segment with alpha 160 draws at 80.
            int alpha = (int)(segment.Alpha * Math.Clamp(1f - progress, 0f, 1f));
            if (alpha <= 0) continue;

            Vector3d from = segment.From - origin;
            Vector3d to = segment.To - origin;
            // Line width is shared render state; it is set per segment and reset to 1 after the
            // loop.
            _api.Render.LineWidth = segment.Width;
            _api.Render.RenderLine(
                playerPos,
                (float)from.X,
                (float)from.Y,
                (float)from.Z,
                (float)to.X,
                (float)to.Y,
                (float)to.Z,
                ColorUtil.ColorFromRgba(175, 175, 170, alpha));
        }

        _api.Render.LineWidth = 1f;

        // Once every segment has expired, the next segment of a projectile still in flight starts
        // from its fallback point.
        if (_segments.Count == 0) _lastProjectilePositions.Clear();
    }

    public void Dispose()
    {
        _segments.Clear();
        _lastProjectilePositions.Clear();
        if (_instance == this) _instance = null;
    }

    private static void EnsureRegistered(ICoreClientAPI api)
    {
        if (_instance != null) return;
        _instance = new ProjectileTrailRenderer(api);
        // Registered for two stages, so OnRenderFrame runs twice per frame and draws each live
        // segment in both.
        api.Event.RegisterRenderer(_instance, EnumRenderStage.Opaque, "combatOverhaulProjectileTrails");
        api.Event.RegisterRenderer(_instance, EnumRenderStage.AfterFinalComposition, "combatOverhaulProjectileTrailsFinal");
    }

    private readonly record struct TrailSegment(Vector3d From, Vector3d To, long CreatedAtMs, long ExpiresAtMs, float Width, int Alpha);
}
