using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;

namespace DarkVision
{
    /// <summary>
    /// Handles all debug visualization and logging
    /// </summary>
    public class DebugSystem
    {
        private readonly ICoreClientAPI capi;
        private readonly DarkVisionConfig config;

        public bool debugMode = false;
        private long lastDebugLogMs;
        private const long DEBUG_LOG_INTERVAL = 2000; // Log every 2 seconds

        // Debug display values
        public int BlockLight { get; set; }
        public int SunLight { get; set; }
        public int PlayerLight { get; set; }
        public float LookLight { get; set; }
        public float LookDistance { get; set; }
        public string LookBlock { get; set; } = "none";
        public BlockPos LookPos { get; set; }
        public int LookBlockLight { get; set; }
        public int LookSunLight { get; set; }
        
        // Visual debug settings
        public bool ShowTraversedBlocks;
        public bool ShowRaycastParticles;

        public DebugSystem(ICoreClientAPI api, DarkVisionConfig config)
        {
            this.capi = api;
            this.config = config;
        }

        /// <summary>
        /// Whether debug mode is currently enabled
        /// </summary>
        public bool IsDebugEnabled => debugMode;

        /// <summary>
        /// Toggles debug mode on/off
        /// </summary>
        public void ToggleDebug()
        {
            debugMode = !debugMode;
            capi.ShowChatMessage(debugMode ? "Dark Vision debug enabled" : "Dark Vision debug disabled");
        }

        /// <summary>
        /// Checks if debug logging should occur (rate limited)
        /// </summary>
        public bool ShouldLogDebug(long nowMs)
        {
            if (!debugMode) return false;
            // Uses a strict greater-than, so a call exactly 2000 ms after the last logged one is
            // still skipped; the timestamp only advances when logging is allowed.
            if (nowMs - lastDebugLogMs <= DEBUG_LOG_INTERVAL) return false;
            lastDebugLogMs = nowMs;
            return true;
        }

        /// <summary>
        /// Logs debug information to console
        /// </summary>
        public void LogDebugInfo(EyeAdaptationSystem adaptationSystem)
        {
            // Guarded here as well as in ShouldLogDebug, so a direct call with debug off writes
            // nothing.
            if (!debugMode) return;

            string raycastInfo = "";
            // Raycast fields are only reported when raycast detection is enabled, since they are
            // not meaningful otherwise.
            if (config.EnableRaycastDetection)
            {
                raycastInfo = $" RAYCAST: Block={LookBlock}, Pos={LookPos}, " +
                             $"BlockLight={LookBlockLight}, SunLight={LookSunLight}, LookLight={LookLight:F1}, Dist={LookDistance:F2}";
            }

            capi.Logger.Notification(
                $"[DarkVision] Block={BlockLight}, Sun={SunLight}, PlayerLight={PlayerLight}{raycastInfo} | " +
                $"Target={adaptationSystem.TargetAdaptation:F3}, Current={adaptationSystem.CurrentAdaptation:F3}");
        }

        /// <summary>
        /// Spawns a particle marker at raycast hit point
        /// </summary>
        public void SpawnHitMarker(Vec3d hitPoint)
        {
            if (!ShowRaycastParticles) return;

            // A single stationary green quad of size 4 that lives for 10 units, so the hit point
            // stays visible while the player looks around.
            capi.World.SpawnParticles(new SimpleParticleProperties()
            {
                MinPos = hitPoint,
                AddPos = new Vec3d(0, 0, 0),
                MinVelocity = new Vec3f(0, 0, 0),
                AddVelocity = new Vec3f(0, 0, 0),
                LifeLength = 10,
                MinQuantity = 1,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(255, 0, 255, 0), // Bright green
                MinSize = 4,
                MaxSize = 4,
            }, null);
        }

        /// <summary>
        /// Spawns a particle marker showing traversed block
        /// </summary>
        public void SpawnTraversedBlockMarker(Vec3d blockCenter, bool isAir, bool isTransparent)
        {
            if (!ShowTraversedBlocks) return;

            // Colour encodes what the ray passed through: cyan for air, yellow for transparent,
            // red for solid or entity. The first argument differs per case, so the three markers
            // are not equally strong.
            int color;
            if (isAir)
                color = ColorUtil.ToRgba(25, 0, 255, 255); // Cyan for air
            else if (isTransparent)
                color = ColorUtil.ToRgba(100, 255, 255, 0); // Yellow for transparent
            else
                color = ColorUtil.ToRgba(60, 255, 0, 0); // Red for solid/entity

            capi.World.SpawnParticles(new SimpleParticleProperties()
            {
                MinPos = blockCenter,
                AddPos = new Vec3d(0, 0, 0),
                MinVelocity = new Vec3f(0, 0, 0),
                AddVelocity = new Vec3f(0, 0, 0),
                LifeLength = 2,
                MinQuantity = 1,
                ParticleModel = EnumParticleModel.Quad,
                Color = color,
                MinSize = 6,
                MaxSize = 6,
            }, null);
        }

        /// <summary>
        /// Visualizes the ray path with particles
        /// </summary>
        public void VisualizeRay(Vec3d startPos, Vec3d hitPoint)
        {
            if (!ShowRaycastParticles) return;

            int segments = 10;
            // Uses an inclusive bound, so 10 segments give 11 particles, with t running 0.0, 0.1 …
            // 1.0, placing one on the start and one on the hit point.
            for (int i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                Vec3d pos = new Vec3d(
                    startPos.X + (hitPoint.X - startPos.X) * t,
                    startPos.Y + (hitPoint.Y - startPos.Y) * t,
                    startPos.Z + (hitPoint.Z - startPos.Z) * t
                );

                capi.World.SpawnParticles(new SimpleParticleProperties()
                {
                    MinPos = pos.AddCopy(0, 0, 0),
                    AddPos = new Vec3d(0, 0, 0),
                    MinVelocity = new Vec3f(0, 0, 0),
                    LifeLength = 1,
                    MinQuantity = 1,
                    ParticleModel = EnumParticleModel.Quad,
                    Color = ColorUtil.ToRgba(255, 150, 0, 0),
                    MinSize = 1,
                    MaxSize = 1,
                }, null);
            }
        }
    }
}
