/*
 * Client-side entity behavior that leaves alternating left and right footprints behind moving
 * animals. It listens for the moving flag that the server behavior writes into watched attributes.
 * While the flag is true and the client config allows it, the behavior is registered with
 * FootprintTickManager. GlobalStepTick then measures horizontal speed and the distance since the
 * last print, and asks Core.renderer to add a print once a randomized stride length has been
 * covered. Despawn and death unregister it.
 */
using Footprints.src.behaviors.server;
using Footprints.src.components.Footprints;
using Footprints.src.configs;
using Footprints.src.managers;
using Footprints.src.managers.rendering;
using Footprints.src.utils;
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Footprints.src.behaviors.client
{
    public class EntityFootprintsBehavior : EntityBehavior, IDisposable
    {
        private static readonly Random Ran = new();

        /// <summary>
        /// Which foot the next print is for; it flips only after a print is actually added.
        /// </summary>
        private bool leftNext = false;

        /// <summary>
        /// Sideways offset of a print from the entity position, and the horizontal speed range
        /// mapped onto 0..1 for print intensity and stride scaling.
        /// </summary>
        private const float StepOffset = 0.15f;
        private const float MinSpeed = 0.001f;
        private const float MaxSpeed = 0.015f;

        private EPrintTexture texture;

        private float stepDistance = 1f;
        /// <summary>
        /// Position of the last added print; stride distance is measured from here.
        /// </summary>
        private Vec3d lastStepPos = new();
        private Vec3d lastTickPos = new();

        public EntityFootprintsBehavior(Entity entity) : base(entity)
        {

        }

        public override string PropertyName()
        {
            return "footprints";
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            // stepDistance defaults to 1.5 when the entity type gives none. The texture name is
            // parsed case-insensitively into EPrintTexture, and unknown or missing names use
            // fallback.
            stepDistance = attributes["attributes"]["stepDistance"].AsFloat(1.5f);
            if (!Enum.TryParse(attributes["attributes"]["texture"].AsString("").ToLower(), true, out texture))
            {
                texture = EPrintTexture.fallback;
            }

            // Only the client listens for the flag; the server-side behavior writes it.
            if (entity.Api is ICoreClientAPI)
            {
                entity.WatchedAttributes.RegisterModifiedListener(EntityFootprintsBehaviorSync.WA_isMoving, OnAnimationChange);
            }
        }

        private void OnAnimationChange()
        {
            if (!Core.ConfigClient.FootprintEffect) return;
            // Entities with a generation above zero are skipped unless ToggleDomesticated is on.
            if (entity.WatchedAttributes.GetInt("generation") > 0 && !Core.ConfigClient.ToggleDomesticated) return;

            if (entity.WatchedAttributes.GetBool(EntityFootprintsBehaviorSync.WA_isMoving))
            {
                // With the whitelist on, the entity code must start with one of the entries; an
                // entry game:wolf matches game:wolf-male.
                if (Core.ConfigClient.ToggleAnimalsWhitelist)
                {
                    var stop = false;
                    foreach (var code in Core.ConfigClient.AnimalsWhitelist.ToList())
                    {
                        stop = entity.Code.ToString().StartsWithFast(code);
                        if (stop)
                        {
                            break;
                        }
                    }

                    if (!stop) return;
                }

                FootprintTickManager.Register(this);
            }
            else
            {
                FootprintTickManager.Unregister(this);
            }
        }

        private bool SpawnFootprint(float speed)
        {
            // Maps speed into 0..1. A speed of 0.008 gives (0.008 - 0.001) / 0.014 = 0.5, and
            // anything at or above 0.015 gives 1.
            var normalizedSpeed = GameMath.Clamp((speed - MinSpeed) / (MaxSpeed - MinSpeed), 0f, 1f);

            var pos = entity.Pos.XYZ.Clone();

            var yawRad = entity.Pos.Yaw;
            // The yaw in radians is used to place the print, while the renderer gets degrees.
            var yaw = yawRad * GameMath.RAD2DEG;

            var initIndex = UVCoordStorage.GetInitTextureIndex(texture, Core.ConfigClient.LowResolution);
            var offsetPos = Footprint.GetGroundedPos(pos, yawRad, StepOffset, leftNext, texture, initIndex);

            // AddFootprint returns null when no print is added. In that case the foot does not
            // alternate, and the caller keeps its last step position.
            var spawnResult = Core.renderer.AddFootprint(entity, offsetPos, yaw, false, leftNext, normalizedSpeed, texture, initIndex) != null;
            if (spawnResult)
            {
                leftNext = !leftNext;
            }
            return spawnResult;
        }

        public void GlobalStepTick(float dt)
        {
            // Does nothing when animal prints are off or the entity is gone or dead; the
            // registration itself stays in place.
            if (!Core.ConfigClient.ToggleAnimals || entity == null || !entity.Alive)
            {
                return;
            }

            Vec3d currentPos = entity.Pos.XYZ;
            _ = currentPos.DistanceTo(lastTickPos);
            lastTickPos.Set(currentPos);

            Vec3d motion = entity.ServerPos.Motion;
            // Horizontal speed from the server motion. Vertical motion is ignored, so falling or
            // jumping in place does not count.
            float speed = (float)Math.Sqrt(motion.X * motion.X + motion.Z * motion.Z);

            if (speed < MinSpeed)
            {
                return;
            }

            var md = Ran.NextDouble();
            // Required distance = MinimalStepDistance + stepDistance * random scale (0.3 to 1.8) *
            // a factor running from 0.6 at slow speed to 2 at full speed. With MinimalStepDistance
            // 0, stepDistance 1.5, scale 1 and speed factor 0.5, the factor is 1.3 and a print
            // needs 1.95 units of travel.
            var stepScale = GameMath.Lerp(0.3f, 1.8f, (float)md);
            var speedFactor = GameMath.Clamp((speed - MinSpeed) / (MaxSpeed - MinSpeed), 0f, 1f);
            var requiredStepDistance = Core.ConfigClient.MinimalStepDistance + stepDistance * stepScale * GameMath.Lerp(0.6f, 2f, speedFactor);

            // lastStepPos only moves when a print is added, so a failed spawn is retried on the
            // next tick.
            if (currentPos.DistanceTo(lastStepPos) >= requiredStepDistance && SpawnFootprint(speed))
            {
                lastStepPos.Set(currentPos);
            }
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            base.OnEntityDespawn(despawn);

            Dispose();
        }

        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            base.OnEntityDeath(damageSourceForDeath);

            Dispose();
        }

        /// <summary>
        /// Unregistering here stops step ticks for a despawned or dead entity.
        /// </summary>
        public void Dispose()
        {
            FootprintTickManager.Unregister(this);
        }
    }
}
