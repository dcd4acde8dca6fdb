/*
 * Holds the plain state of one timed particle emitter: its block position, its lifetime, its spawn
 * interval and the two timers the tick loop advances.
 */
using Vintagestory.API.MathTools;

namespace dravolor.src.system.particles {
    public class BlockParticleEffectRM {
        public Vec3d Position { get; set; }
        public float DurationSeconds { get; set; }
        public float ElapsedSeconds { get; set; }
        /// <summary>
        /// The default of 0.1 matches AddEffect's default interval.
        /// </summary>
        public float SpawnIntervalSeconds { get; set; } = .1f;
        public float TimeSinceLastSpawn { get; set; }
        public string ParticleEffectCode { get; set; }
    }
}
