/*
 * Presentation for a floating entity that trails dark smoke. On initialisation the client loads
 * and starts a quiet, low-pitched looping ambient sound, and the "float" animation is started when
 * an animation manager exists. Each tick moves the sound to the entity, and on the client spawns a
 * smoke burst at most once per 50 ms. Despawning stops and disposes the sound, and a client-side
 * death despawn adds a large final cloud. Server animation updates are ignored, so the float
 * animation keeps running.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace Esoterica
{
    /// <summary>
    /// Caligine - The Shadow that Consumes Light
    /// Haunts tombs with pitch-black darkness and smoke effects.
    /// </summary>
    public class EntityCaligine : EntityAgent
    {
        /// <summary>
        /// Created only on the client in Initialize, so it stays null on the server and every use
        /// goes through the null-conditional operator.
        /// </summary>
        private ILoadedSound? smokeSound;
        /// <summary>
        /// Passed to the loaded sound as its position and likewise set only on the client, which
        /// lets the tick skip sound updates on the server.
        /// </summary>
        private Vec3f? soundpos;
        /// <summary>
        /// World time of the last smoke burst, compared in OnGameTick to space bursts more than 50
        /// ms apart.
        /// </summary>
        private long lastParticleSpawn;

        public override bool IsInteractable => true;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // The null check keeps a repeated Initialize from loading and starting a second
            // looping sound.
            if (smokeSound == null && World.Side == EnumAppSide.Client)
            {
                smokeSound = ((IClientWorldAccessor)World).LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:effect/swoosh"),
                    ShouldLoop = true,
                    Position = soundpos = Pos.XYZ.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    SoundType = EnumSoundType.Ambient,
                    Volume = 0.15f,
                    Pitch = 0.5f
                });

                smokeSound?.Start();
            }

            // Start floating animation
            if (AnimManager != null)
            {
                AnimManager.StartAnimation("float");
            }
        }

        public override void OnGameTick(float dt)
        {
            // Update sound position
            if (soundpos != null)
            {
                // Each tick copies the exact entity position, replacing the 0.5/0.25/0.5 offset
                // used when the sound was loaded, then hands it to the sound.
                soundpos.X = (float)Pos.X;
                soundpos.Y = (float)Pos.Y;
                soundpos.Z = (float)Pos.Z;
                smokeSound?.SetPosition(soundpos);
            }

            // Spawn smoke particles
            if (World.Side == EnumAppSide.Client && World.ElapsedMilliseconds - lastParticleSpawn > 50)
            {
                // With ticks shorter than 50 ms this yields about 20 bursts a second. The
                // timestamp is taken after spawning, so the gap is measured from the last burst.
                SpawnSmokeParticles();
                lastParticleSpawn = World.ElapsedMilliseconds;
            }

            base.OnGameTick(dt);
        }

        /// <summary>
        /// Each call emits 2 to 5 grey, semi-transparent quads in a 0.6 by 0.8 by 0.6 box just
        /// above the entity's feet. They rise slightly through negative gravity and fade over 1.5
        /// s. There is also a 30 % chance of one or two larger, darker puffs that last 2 s.
        /// </summary>
        private void SpawnSmokeParticles()
        {
            Vec3d pos = Pos.XYZ;

            // Create large, dark smoke clouds around the entity
            World.SpawnParticles(new SimpleParticleProperties()
            {
                MinPos = pos.Add(-0.3, 0.2, -0.3),
                AddPos = new Vec3d(0.6, 0.8, 0.6),
                MinVelocity = new Vec3f(-0.1f, 0.05f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.1f, 0.2f),
                MinSize = 0.3f,
                MaxSize = 0.8f,
                LifeLength = 1.5f,
                MinQuantity = 2,
                AddQuantity = 3,
                Color = ColorUtil.ColorFromRgba(40, 40, 50, 180),
                GravityEffect = -0.05f,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -200)
            });

            // Add dark particles periodically
            Random rnd = World.Rand;
            if (rnd.NextDouble() < 0.3)
            {
                World.SpawnParticles(new SimpleParticleProperties()
                {
                    MinPos = pos.Add(-0.2, 0.5, -0.2),
                    AddPos = new Vec3d(0.4, 0.3, 0.4),
                    MinVelocity = new Vec3f(-0.05f, 0.02f, -0.05f),
                    AddVelocity = new Vec3f(0.1f, 0.05f, 0.1f),
                    MinSize = 0.5f,
                    MaxSize = 1.2f,
                    LifeLength = 2.0f,
                    MinQuantity = 1,
                    AddQuantity = 1,
                    Color = ColorUtil.ColorFromRgba(20, 20, 30, 220),
                    GravityEffect = -0.08f,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150)
                });
            }
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            // Runs on both sides. On the server the field is null, so only the client actually
            // stops and releases the loop.
            smokeSound?.Stop();
            smokeSound?.Dispose();

            // Final smoke burst on death
            if (World.Side == EnumAppSide.Client && despawn.Reason == EnumDespawnReason.Death)
            {
                Vec3d pos = Pos.XYZ;
                // Death cloud of 20 to 30 large particles over a 1 by 1.5 by 1 box, drifting
                // upward and fading over 3 s.
                World.SpawnParticles(new SimpleParticleProperties()
                {
                    MinPos = pos.Add(-0.5, 0, -0.5),
                    AddPos = new Vec3d(1, 1.5, 1),
                    MinVelocity = new Vec3f(-0.3f, 0.1f, -0.3f),
                    AddVelocity = new Vec3f(0.6f, 0.3f, 0.6f),
                    MinSize = 0.8f,
                    MaxSize = 1.5f,
                    LifeLength = 3.0f,
                    MinQuantity = 20,
                    AddQuantity = 10,
                    Color = ColorUtil.ColorFromRgba(30, 30, 40, 200),
                    GravityEffect = -0.1f,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -100)
                });
            }

            base.OnEntityDespawn(despawn);
        }

        /// <summary>
        /// Left empty without a base call, so animation state sent by the server is not applied and
        /// the float animation started in Initialize keeps playing.
        /// </summary>
        public override void OnReceivedServerAnimations(int[] activeAnimations, int activeAnimationsCount, float[] activeAnimationSpeeds)
        {
            // Caligine maintains constant floating animation
        }
    }
}
