/*
 * Client-side effects for a floating shadow entity that reacts when the local player targets it.
 * It plays a looping ambient sound that follows it and spawns dark wisps at most every 75 ms.
 * Every 50 ms it also checks whether the local player's current entity selection is this entity.
 * After more than 500 ms of continuous selection it queues a main-thread task that sets the
 * "being_watched" watched attribute and marks the health behaviour dirty. It then spawns a burst
 * of dark and pale particles and pushes the gaze timer 5 s ahead as a cooldown.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using System;
using Vintagestory.GameContent;

namespace Esoterica
{
    /// <summary>
    /// The Hinter - Silent Predator of Tombs
    /// A shadow that reacts when it is observed.
    /// </summary>
    public class EntityHinter : EntityAgent
    {
        /// <summary>
        /// Loaded only on the client, so it is null on the server and always used through the
        /// null-conditional operator.
        /// </summary>
        private ILoadedSound? shadowSound;
        private Vec3f? soundpos;
        private long lastParticleSpawn;
        /// <summary>
        /// World time of the last gaze check, so that CheckPlayerGaze runs at most once per 50 ms.
        /// </summary>
        private long lastGazeCheck;
        /// <summary>
        /// Time from which continuous selection is measured. After a trigger it holds a future time
        /// (trigger time plus 5000) that acts as a cooldown, and 0 means neither a timer nor a
        /// cooldown is pending.
        /// </summary>
        private long gazeStartTime;
        /// <summary>
        /// True while the previous gaze check also found this entity selected, so a new gaze is
        /// told apart from a continuing one.
        /// </summary>
        private bool isBeingGazedAt;

        public override bool IsInteractable => true;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // The null check prevents a second loop on repeated Initialize calls; the server never
            // enters this branch.
            if (shadowSound == null && World.Side == EnumAppSide.Client)
            {
                shadowSound = ((IClientWorldAccessor)World).LoadSound(new SoundParams()
                {
                    Location = new AssetLocation("game:sounds/effect/wind"),
                    ShouldLoop = true,
                    Position = soundpos = Pos.XYZ.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    SoundType = EnumSoundType.Ambient,
                    Volume = 0.12f,
                    Pitch = 0.3f
                });

                shadowSound?.Start();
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
                // Replaces the offset position given when the sound was loaded with the entity's
                // exact position on every tick.
                soundpos.X = (float)Pos.X;
                soundpos.Y = (float)Pos.Y;
                soundpos.Z = (float)Pos.Z;
                shadowSound?.SetPosition(soundpos);
            }

            // Check if being looked at
            if (World.Side == EnumAppSide.Client && World.ElapsedMilliseconds - lastGazeCheck > 50)
            {
                // Gaze checks and particles both run only on the client, because gaze is read from
                // the local player's selection and the particles are visual.
                CheckPlayerGaze();
                lastGazeCheck = World.ElapsedMilliseconds;
            }

            // Spawn shadow particles
            if (World.Side == EnumAppSide.Client && World.ElapsedMilliseconds - lastParticleSpawn > 75)
            {
                SpawnShadowParticles();
                lastParticleSpawn = World.ElapsedMilliseconds;
            }

            base.OnGameTick(dt);
        }

        /// <summary>
        /// Gaze is taken from CurrentEntitySelection, the entity the local player currently has
        /// selected, rather than from view angles. Trace: the selection starts at t=1000 with no
        /// cooldown, so gazeStartTime becomes 1000. The first check past t=1500, say t=1550,
        /// triggers and sets it to 6550, so continued staring triggers again only after t=7050.
        /// </summary>
        private void CheckPlayerGaze()
        {
            IClientWorldAccessor? clientWorld = World as IClientWorldAccessor;
            if (clientWorld == null) return;

            IClientPlayer? player = clientWorld.Player;
            if (player == null) return;

            EntitySelection? selection = player.CurrentEntitySelection;
            if (selection?.Entity == this)
            {
                if (!isBeingGazedAt)
                {
                    // First check with this entity selected starts the gaze timer, unless a
                    // cooldown is still pending.
                    gazeStartTime = Math.Max(gazeStartTime, World.ElapsedMilliseconds);
                    isBeingGazedAt = true;
                }
                else if (World.ElapsedMilliseconds - gazeStartTime > 500)
                {
                    IClientWorldAccessor? clientAccessor = World as IClientWorldAccessor;
                    if (clientAccessor != null)
                    {
                        // The attribute change and MarkDirty are deferred to the main thread
                        // through the event queue under the name "gazewatch" instead of running
                        // inline in this check.
                        clientAccessor.Api.Event.EnqueueMainThreadTask(() => {
                            WatchedAttributes.SetBool("being_watched", true);
                            EntityAgent? entity = this;
                            if (entity != null)
                            {
                                entity.GetBehavior<EntityBehaviorHealth>()?.MarkDirty();
                            }
                        }, "gazewatch");
                        clientAccessor.Logger.Warning("[HINTER CLIENT] Triggered gaze damage!");
                    }
                    
                    SpawnGazeDeathEffect();
                    // Pushes the timer 5000 ms ahead. The gaze branch keeps the later of this
                    // value and the current time, so the next trigger needs another 5500 ms even
                    // if the player looks away and back.
                    gazeStartTime = World.ElapsedMilliseconds + 5000;
                }
            }
            else
            {
                // Looking away resets the gaze, so the next selection starts a fresh 500 ms count
                // once any pending cooldown has passed.
                isBeingGazedAt = false;
                // The cooldown timestamp is cleared only once it lies more than 5 s in the past.
                // Until then it is kept, so a new selection still has to wait it out.
                if (gazeStartTime != 0 && World.ElapsedMilliseconds - gazeStartTime > 5000)
                {
                    gazeStartTime = 0;
                }
            }
        }

        /// <summary>
        /// Emits 1 to 3 near-black wisps per call in a box 0.8 wide and 0.3 tall just above the
        /// feet. They sink slightly under positive gravity and fade over 1.2 s, with a 20 % chance
        /// of one or two extra, denser puffs.
        /// </summary>
        private void SpawnShadowParticles()
        {
            Vec3d pos = Pos.XYZ;
            Random rnd = World.Rand;

            // Create shadow wisps around the entity
            World.SpawnParticles(new SimpleParticleProperties()
            {
                MinPos = pos.Add(-0.4, 0.05, -0.4),
                AddPos = new Vec3d(0.8, 0.3, 0.8),
                MinVelocity = new Vec3f(-0.15f, -0.05f, -0.15f),
                AddVelocity = new Vec3f(0.3f, 0.02f, 0.3f),
                MinSize = 0.4f,
                MaxSize = 1.0f,
                LifeLength = 1.2f,
                MinQuantity = 1,
                AddQuantity = 2,
                Color = ColorUtil.ColorFromRgba(10, 10, 15, 200),
                GravityEffect = 0.02f,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -220)
            });

            // Occasional larger shadow burst
            if (rnd.NextDouble() < 0.2)
            {
                World.SpawnParticles(new SimpleParticleProperties()
                {
                    MinPos = pos.Add(-0.3, 0.1, -0.3),
                    AddPos = new Vec3d(0.6, 0.15, 0.6),
                    MinVelocity = new Vec3f(-0.08f, -0.08f, -0.08f),
                    AddVelocity = new Vec3f(0.16f, 0.05f, 0.16f),
                    MinSize = 0.6f,
                    MaxSize = 1.4f,
                    LifeLength = 1.8f,
                    MinQuantity = 1,
                    AddQuantity = 1,
                    Color = ColorUtil.ColorFromRgba(5, 5, 10, 240),
                    GravityEffect = 0.05f,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -180)
                });
            }
        }

        /// <summary>
        /// Visual only: 30 to 50 dark particles spreading outward plus 10 to 15 short-lived pale
        /// ones. It is called on the client at the moment of a gaze trigger and changes no entity
        /// state.
        /// </summary>
        private void SpawnGazeDeathEffect()
        {
            Vec3d pos = Pos.XYZ;

            // Massive shadow explosion when killed by gaze
            World.SpawnParticles(new SimpleParticleProperties()
            {
                MinPos = pos.Add(-0.6, 0, -0.6),
                AddPos = new Vec3d(1.2, 0.8, 1.2),
                MinVelocity = new Vec3f(-0.5f, -0.1f, -0.5f),
                AddVelocity = new Vec3f(1.0f, 0.3f, 1.0f),
                MinSize = 0.8f,
                MaxSize = 2.0f,
                LifeLength = 2.5f,
                MinQuantity = 30,
                AddQuantity = 20,
                Color = ColorUtil.ColorFromRgba(8, 8, 12, 220),
                GravityEffect = 0.1f,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -120)
            });

            // White flash particles
            World.SpawnParticles(new SimpleParticleProperties()
            {
                MinPos = pos.Add(-0.2, 0.3, -0.2),
                AddPos = new Vec3d(0.4, 0.2, 0.4),
                MinVelocity = new Vec3f(-0.1f, 0.05f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.1f, 0.2f),
                MinSize = 1.0f,
                MaxSize = 2.5f,
                LifeLength = 0.8f,
                MinQuantity = 10,
                AddQuantity = 5,
                Color = ColorUtil.ColorFromRgba(180, 180, 200, 200),
                GravityEffect = 0f,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -300)
            });
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            // Null on the server, so these calls only stop and release the loop on the client.
            shadowSound?.Stop();
            shadowSound?.Dispose();

            // Final shadow effect on death
            if (World.Side == EnumAppSide.Client && despawn.Reason == EnumDespawnReason.Death)
            {
                Vec3d pos = Pos.XYZ;
                // Death cloud of 25 to 40 dark particles over a 1 by 0.8 by 1 box, sinking
                // slightly and fading over 3.5 s.
                World.SpawnParticles(new SimpleParticleProperties()
                {
                    MinPos = pos.Add(-0.5, 0, -0.5),
                    AddPos = new Vec3d(1, 0.8, 1),
                    MinVelocity = new Vec3f(-0.4f, -0.1f, -0.4f),
                    AddVelocity = new Vec3f(0.8f, 0.2f, 0.8f),
                    MinSize = 0.9f,
                    MaxSize = 1.8f,
                    LifeLength = 3.5f,
                    MinQuantity = 25,
                    AddQuantity = 15,
                    Color = ColorUtil.ColorFromRgba(12, 12, 18, 210),
                    GravityEffect = 0.08f,
                    WithTerrainCollision = false,
                    ParticleModel = EnumParticleModel.Quad,
                    OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -110)
                });
            }

            base.OnEntityDespawn(despawn);
        }

        /// <summary>
        /// Empty and without a base call, so server animation updates are dropped and the float
        /// animation from Initialize keeps playing.
        /// </summary>
        public override void OnReceivedServerAnimations(int[] activeAnimations, int activeAnimationsCount, float[] activeAnimationSpeeds)
        {
            // Hinter maintains constant floating animation
        }
    }
}
