/*
 * Drives the local player's crawl and dive animations, pairing each local start or stop with a
 * Networking send. Crawl enter and exit only start or stop "Crawl". Dive enter first clears
 * walking, idle and similar animations and sends a purge, then starts "diving" and sends the dive
 * start. Crawl and Dive call these methods on the same entity whose state they are changing.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;

namespace CrawlAndDive
{
    internal sealed class Animations
    {
        private readonly ICoreClientAPI capi;
        public Animations(ICoreClientAPI capi) { this.capi = capi; }

        public void OnCrawlEnter(Entity entity)
        {
            entity.StartAnimation("Crawl");
            Networking.SendCrawlStart();
        }

        public void OnCrawlExit(Entity entity)
        {
            entity.StopAnimation("Crawl");
            Networking.SendCrawlStop();
        }

        public void OnDiveEnter(Entity entity)
        {
            SuppressLocomotion(entity);
            Networking.SendPurgeLocomotion();

            // The active check means a repeated enter leaves a running dive animation alone
            // instead of starting it again.
            if (!entity.AnimManager.IsAnimationActive("diving"))
                entity.StartAnimation("diving");

            Networking.SendDiveStart();
        }

        public void OnDiveExit(Entity entity)
        {
            // Stopping only when active makes exit harmless when it is called after the animation
            // has already ended.
            if (entity.AnimManager.IsAnimationActive("diving"))
                entity.StopAnimation("diving");

            Networking.SendDiveStop();
        }

        /// <summary>
        /// Exact codes stopped first; the substring scan below then catches variants that are not
        /// named here.
        /// </summary>
        private static readonly string[] Locomotion = new[]
        {
            "walk", "sprint", "sneakwalk", "sneakidle",
            "idle", "idle1", "idle2", "idle3", "look"
        };

        private static void SuppressLocomotion(Entity e)
        {
            // Returns without doing anything if the entity or its animation manager is null.
            var inst = e?.AnimManager;
            if (inst is null) return;

            // Hard-stop core locomotion / idle families
            foreach (var code in Locomotion)
            {
                if (inst.IsAnimationActive(code)) inst.StopAnimation(code);
            }

            // Scrub any other active locomotion-ish animations client-side
            foreach (var kv in inst.ActiveAnimationsByAnimCode.ToList())
            {
                // Codes are lowercased so the substring tests ignore case, e.g. "SneakWalk"
                // matches "sneak". The loop runs over a ToList copy taken before any StopAnimation
                // call inside it.
                var code = kv.Key.ToLowerInvariant();
                bool locomotionish =
                       code.Contains("walk")
                    || code.Contains("idle")
                    || code.Contains("look")
                    || code.Contains("sprint")
                    || code.Contains("sneak")
                    || code.Contains("fly"); // keep as locomotion-ish so dive overrides

                // Creative special ones are stopped as well
                if (locomotionish || code.Contains("creative"))
                    inst.StopAnimation(kv.Key);
            }
        }
    }
}
