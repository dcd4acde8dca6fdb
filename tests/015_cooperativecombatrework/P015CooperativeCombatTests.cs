/*
 * Checks a cooperative combat system that gives each attacking player their own cooldown on each
 * creature while keeping the shared post-hit immunity for other cases. A player's landed hit
 * starts an activity on the target named "cc-" plus that player's entity id. Another player can
 * still hit during the shared immunity, but the same player cannot until 500 ms pass. Creature
 * attackers and player targets get no per-player cooldown and stay under the shared immunity.
 * Disposing the host must remove the Harmony prefix that the system puts on
 * EntityAgent.ReceiveDamage.
 */
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.Common;
using cooperativecombatrework;
using Xunit;

namespace Tests.P015
{
    public class P015CooperativeCombatTests
    {
        /// <summary>
        /// Spawns a bare agent with a "game:" code into the server world, so every hit in these
        /// tests goes through the server-side damage path.
        /// </summary>
        static EntityAgent Spawn(GameHost host, string code)
        {
            var e = new EntityAgent { Code = new AssetLocation("game:" + code) };
            host.Server.WorldImpl.SpawnEntity(e);
            return e;
        }

        /// <summary>Whether the hit lands; one that lands starts the host's shared post-hit immunity.</summary>
        static bool Hit(EntityAgent target, Vintagestory.API.Common.Entities.Entity by)
            => target.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = by }, 1);

        [Fact]
        public void EachPlayerGetsOwnCooldownPerCreature()
        {
            using var host = TestHost.Start(typeof(CooperativeCombatSystem), "015_cooperativecombatrework");
            var a = host.Join("Alice").Entity;
            var b = host.Join("Bob").Entity;
            var wolf = Spawn(host, "wolf");

            Assert.True(Hit(wolf, a));
            // The "cc-" activity keyed by Alice's entity id is her personal cooldown on this wolf,
            // and it is separate from the wolf's shared immunity.
            Assert.True(wolf.IsActivityRunning("cc-" + a.EntityId));
            // Bob's hit lands inside the immunity Alice's hit started.
            Assert.True(Hit(wolf, b));

            // Alice is still inside her own 500 ms, so the shared immunity holds against her.
            Assert.False(Hit(wolf, a));

            // Once 500 ms have passed, Alice's cooldown has ended and both players land hits
            // again.
            host.Tick(500);
            Assert.True(Hit(wolf, a));
            Assert.True(Hit(wolf, b));
        }

        [Fact]
        public void CreatureAttackersAndPlayerTargets_KeepSharedImmunity()
        {
            using var host = TestHost.Start(typeof(CooperativeCombatSystem), "015_cooperativecombatrework");
            var a = host.Join("Alice").Entity;
            var b = host.Join("Bob").Entity;
            var wolf = Spawn(host, "wolf");
            var bear = Spawn(host, "bear");

            Assert.True(Hit(wolf, bear));
            // A creature attacker has no per-player cooldown to get past, so the bear's second hit
            // meets the shared immunity and is refused.
            Assert.False(Hit(wolf, bear));

            Assert.True(Hit(b, a));
            Assert.False(Hit(b, a));
            // With a player as the target, no per-attacker activity is started, and the shared
            // immunity alone refuses Alice's second hit.
            Assert.False(b.IsActivityRunning("cc-" + a.EntityId));
        }

        [Fact]
        public void DisposeRemovesThePrefix()
        {
            var target = AccessTools.Method(typeof(EntityAgent), nameof(EntityAgent.ReceiveDamage));
            // The host is not in a using block because the test disposes it itself, then checks
            // the patch state afterwards.
            var host = TestHost.Start(typeof(CooperativeCombatSystem), "015_cooperativecombatrework");
            Assert.Contains(Harmony.GetPatchInfo(target).Prefixes, p => p.owner == "cooperativecombatrework");
            host.Dispose();
            // Once the patch is removed, the patch info may be null, so null is treated as an
            // empty list of prefixes.
            Assert.DoesNotContain(Harmony.GetPatchInfo(target)?.Prefixes ?? Enumerable.Empty<Patch>(), p => p.owner == "cooperativecombatrework");
        }
    }
}
