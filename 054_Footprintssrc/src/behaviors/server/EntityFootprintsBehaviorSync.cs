/*
 * Server-side entity behavior that turns the entity's animation events into a synced moving flag.
 * It subscribes to the animation manager's start and stop events and tracks which step animations
 * are running. It writes WA_isMoving into watched attributes when the first step animation starts
 * and again when the last one stops, so clients can react.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Footprints.src.behaviors.server
{
    internal class EntityFootprintsBehaviorSync(Entity entity) : EntityBehavior(entity)
    {
        /// <summary>
        /// Matched as substrings of the lower-cased animation code, so any code containing walk,
        /// run or hopping counts.
        /// </summary>
        private static readonly string[] stepAnimations = { "walk", "run", "run2", "hopping" };

        private IAnimationManager animMgr;

        /// <summary>
        /// Watched attribute key shared with the client behavior, which listens on it.
        /// </summary>
        public static string WA_isMoving = "footprintsIsMoving";

        private bool isMoving;

        /// <summary>
        /// Lower-cased codes of the step animations currently playing; the flag clears only when
        /// this set is empty.
        /// </summary>
        private readonly HashSet<string> activeStepAnims = [];

        public override string PropertyName()
        {
            return "footprints";
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
            OnEntityFullyLoaded();
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
            OnEntityFullyLoaded();
        }

        private void OnEntityFullyLoaded()
        {
            if (entity.AnimManager != null)
            {
                TryAttachAnimEvents();
            }
            else
            {
                // If the animation manager is not ready yet, attaching is retried once after 2000
                // ms.
                entity.Api.Event.RegisterCallback(dt => TryAttachAnimEvents(), 2000); // fallback delay
            }
        }

        public void TryAttachAnimEvents()
        {
            // OnEntityLoaded, OnEntitySpawn and the delayed callback can all lead here. The
            // non-null manager check keeps the handlers from being subscribed twice.
            if (animMgr != null) return;

            animMgr = entity.AnimManager;
            if (animMgr == null) return;

            animMgr.OnStartAnimation += OnAnimationStart;
            animMgr.OnAnimationStopped += OnAnimationStop;
        }

        private bool OnAnimationStart(ref AnimationMetaData meta, ref EnumHandling handling)
        {
            // Ignored when AffectAnimals is off, or when the entity is dead or has no world.
            if (!Core.ConfigServer.AffectAnimals || entity?.Alive != true || entity.World == null)
                return true;

            if (meta == null || string.IsNullOrEmpty(meta.Code)) return true;

            string code = meta.Code.ToLowerInvariant();

            foreach (string key in stepAnimations)
            {
                if (code.Contains(key))
                {
                    activeStepAnims.Add(code);

                    isMoving = true;
                    // MarkPathDirty queues the changed attribute for sync to clients.
                    entity.WatchedAttributes.SetBool(WA_isMoving, true);
                    entity.WatchedAttributes.MarkPathDirty(WA_isMoving);
                    break;
                }
            }

            return true;
        }

        private void OnAnimationStop(string code)
        {
            if (!isMoving) return;

            // Stop codes are lower-cased to match the stored codes. With walk and run both active,
            // stopping walk keeps the flag true until run stops as well.
            if (activeStepAnims.RemoveWhere(a => a == code.ToLowerInvariant()) > 0)
            {
                if (activeStepAnims.Count == 0)
                {
                    isMoving = false;
                    entity.WatchedAttributes.SetBool(WA_isMoving, false);
                    entity.WatchedAttributes.MarkPathDirty(WA_isMoving);
                }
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
        /// Removes both event handlers and forgets the active animations.
        /// </summary>
        private void Dispose()
        {
            if (animMgr != null)
            {
                animMgr.OnStartAnimation -= OnAnimationStart;
                animMgr.OnAnimationStopped -= OnAnimationStop;
            }

            activeStepAnims.Clear();
        }
    }

}
