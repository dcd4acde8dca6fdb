/*
 * Keeps a list of timed particle emitters on the client and drives them from a tick listener.
 * AddEffect appends an effect. Each tick advances every effect's timers, drops the effect once its
 * duration has elapsed, and otherwise calls SpawnParticles when its interval has passed.
 * SpawnParticles centers the position on the block horizontally and dispatches on the effect code
 * to ParticleSystemRM.
 */
using dravolor.src.common.particle;
using dravolor.src.system.particles;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.modsystems {
    public class ModSystemBlockParticleEffectsRM : ModSystem {
        /// <summary>
        /// This is set in StartClientSide, and the tick listener and all spawn methods rely on it.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// The list is private and AddEffect returns nothing, so an effect leaves the list only
        /// when the tick loop finds it expired.
        /// </summary>
        private readonly List<BlockParticleEffectRM> activeEffects = new List<BlockParticleEffectRM>();
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        /// <summary>
        /// The server side never loads this system, so only client code can add effects.
        /// </summary>
        public override bool ShouldLoad(EnumAppSide forSide) {
            return forSide == EnumAppSide.Client;
        }
        public override void StartClientSide(ICoreClientAPI capiIn) {
            base.StartClientSide(capiIn);
            capi = capiIn;
            // The 20 ms value is the requested tick period; all timing uses the dt actually passed
            // in.
            capi.Event.RegisterGameTickListener(OnClientTick, 20);
        }
        public void AddEffect(Vec3d positionIn, float durationSecondsIn, string particleEffectCodeIn, float spawnIntervalSecondsIn = .1f) {
            // A null position or a non-positive duration is ignored without notice. The interval
            // is not checked, so an interval of 0 or less spawns on every tick.
            if (positionIn == null || durationSecondsIn <= 0) { return; }

            var effect = new BlockParticleEffectRM() {
                Position = positionIn,
                DurationSeconds = durationSecondsIn,
                ElapsedSeconds = 0f,
                SpawnIntervalSeconds = spawnIntervalSecondsIn,
                TimeSinceLastSpawn = 0f,
                ParticleEffectCode = particleEffectCodeIn
            };
            // Duplicates are not merged: two calls with the same position and code run two
            // independent emitters.
            activeEffects.Add(effect);
        }
        private void OnClientTick(float dt) {
            // Iterating backward lets RemoveAt drop the current effect without skipping the next
            // one.
            for (int i = activeEffects.Count - 1; i >= 0; i--) {
                var effect = activeEffects[i];
                effect.ElapsedSeconds += dt;
                effect.TimeSinceLastSpawn += dt;

                // Expiry is checked before spawning, so the tick that crosses the duration spawns
                // nothing. The first spawn comes only after one full interval, never at creation.
                // With a duration of 0.3 and an interval of 0.1, at most three spawns occur.
                if (effect.ElapsedSeconds >= effect.DurationSeconds) {
                    activeEffects.RemoveAt(i);
                    continue;
                }

                if (effect.TimeSinceLastSpawn >= effect.SpawnIntervalSeconds) {
                    // Resetting to zero instead of subtracting the interval drops any overshoot
                    // and allows at most one spawn per tick. For example, one 0.35 s tick with a
                    // 0.1 interval spawns once, not three times.
                    effect.TimeSinceLastSpawn = 0f;
                    SpawnParticles(effect);
                }
            }
        }
        private void SpawnParticles(BlockParticleEffectRM effectIn) {
            // This adds 0.5 to x and z only, keeping y as given. AddCopy returns a new vector, so
            // the stored Position is left unchanged.
            var pos = effectIn.Position.AddCopy(.5f, 0, .5f);

            // Codes not listed here spawn nothing, yet the effect stays in the list until its
            // duration ends.
            switch (effectIn.ParticleEffectCode) {
                case "toolresonatorconnect": SpawnParticlesResonatorConnect(effectIn.ParticleEffectCode, pos); break;
                case "toolresonatordisconnect": SpawnParticlesResonatorDisconnect(effectIn.ParticleEffectCode, pos); break;
                case "toolresonatorviewer": SpawnParticlesResonatorViewer(effectIn.ParticleEffectCode, pos); break;
                case "spelltransmutation1": ParticleSystem.SpawnParticlesSpellTransmutation1(capi.World, pos, true, effectIn.ParticleEffectCode, .5f); break;
                case "spelltransmutation2": ParticleSystem.SpawnParticlesSpellTransmutation2(capi.World, pos, true, effectIn.ParticleEffectCode, .5f); break;
                case "spelltransmutation3": ParticleSystem.SpawnParticlesSpellTransmutation3(capi.World, pos, true, effectIn.ParticleEffectCode, .5f); break;

                // All impact cases make the same call with 0.35 and differ only in the eight
                // numeric arguments that follow it.
                case "spellrustimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 145, 65, 15, 235, 35, 35, 15, 20); break;
                case "spellfireimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 185, 55, 5, 235, 45, 45, 15, 20); break;
                case "spellwaterimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 15, 65, 150, 235, 25, 55, 55, 20); break;
                case "spellwindimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 145, 165, 180, 235, 45, 40, 35, 20); break;
                case "spellearthimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 70, 40, 12, 235, 35, 30, 15, 20); break;
                case "spelllightningimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 180, 145, 5, 235, 45, 55, 25, 20); break;
                case "spellfrostimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 105, 170, 190, 235, 55, 45, 40, 20); break;
                case "spellnatureimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 20, 110, 30, 235, 40, 55, 35, 20); break;
                case "spellarcaneimpact": ParticleSystem.SpawnParticlesSpellProjectileImpact(capi.World, pos, true, effectIn.ParticleEffectCode, .35f, 95, 25, 145, 235, 50, 35, 55, 20); break;
                case "arclight": SpawnParticlesArclight(pos); break;
                case "rift": SpawnParticlesRift(pos); break;
            }
        }
        /// <summary>
        /// The resonator effects pass 0.75 as the final argument, against 0.5 for transmutation and
        /// 0.35 for impacts.
        /// </summary>
        private void SpawnParticlesResonatorConnect(string effectcodeIn, Vec3d positionIn) {
            ParticleSystem.SpawnParticlesResonatorConnect(capi.World, positionIn, true, effectcodeIn, .75f);

        }
        private void SpawnParticlesResonatorDisconnect(string effectcodeIn, Vec3d positionIn) {
            ParticleSystem.SpawnParticlesResonatorDisconnect(capi.World, positionIn, true, effectcodeIn, .75f);
        }
        private void SpawnParticlesResonatorViewer(string effectcodeIn, Vec3d positionIn) {
            ParticleSystem.SpawnParticlesResonatorViewer(capi.World, positionIn, true, effectcodeIn, .75f);
        }
        private void SpawnParticlesArclight(Vec3d positionIn) {
        }
        private void SpawnParticlesRift(Vec3d positionIn) {
        }

    }
}
