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
        static EntityAgent Spawn(GameHost host, string code)
        {
            var e = new EntityAgent { Code = new AssetLocation("game:" + code) };
            host.Server.WorldImpl.SpawnEntity(e);
            return e;
        }

        static void Hit(EntityAgent target, Vintagestory.API.Common.Entities.Entity by)
        {
            // The host's shared post-hit immunity from an earlier hit.
            target.SetActivityRunning("invulnerable", 500);
            target.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, SourceEntity = by }, 1);
        }

        [Fact]
        public void EachPlayerGetsOwnCooldownPerCreature()
        {
            using var host = TestHost.Start(typeof(CooperativeCombatSystem), "015_cooperativecombatrework");
            var a = host.Join("Alice").Entity;
            var b = host.Join("Bob").Entity;
            var wolf = Spawn(host, "wolf");

            Hit(wolf, a);
            Assert.False(wolf.IsActivityRunning("invulnerable"));
            Assert.True(wolf.IsActivityRunning("cc-" + a.EntityId));

            Hit(wolf, b);
            Assert.False(wolf.IsActivityRunning("invulnerable"));

            // Alice is still inside her own 500 ms, so the shared immunity holds against her.
            Hit(wolf, a);
            Assert.True(wolf.IsActivityRunning("invulnerable"));

            host.Tick(500);
            Hit(wolf, a);
            Assert.False(wolf.IsActivityRunning("invulnerable"));
        }

        [Fact]
        public void CreatureAttackersAndPlayerTargets_KeepSharedImmunity()
        {
            using var host = TestHost.Start(typeof(CooperativeCombatSystem), "015_cooperativecombatrework");
            var a = host.Join("Alice").Entity;
            var b = host.Join("Bob").Entity;
            var wolf = Spawn(host, "wolf");
            var bear = Spawn(host, "bear");

            Hit(wolf, bear);
            Assert.True(wolf.IsActivityRunning("invulnerable"));

            Hit(b, a);
            Assert.True(b.IsActivityRunning("invulnerable"));
            Assert.False(b.IsActivityRunning("cc-" + a.EntityId));
        }

        [Fact]
        public void DisposeRemovesThePrefix()
        {
            var target = AccessTools.Method(typeof(EntityAgent), nameof(EntityAgent.ReceiveDamage));
            var host = TestHost.Start(typeof(CooperativeCombatSystem), "015_cooperativecombatrework");
            Assert.Contains(Harmony.GetPatchInfo(target).Prefixes, p => p.owner == "cooperativecombatrework");
            host.Dispose();
            Assert.DoesNotContain(Harmony.GetPatchInfo(target)?.Prefixes ?? Enumerable.Empty<Patch>(), p => p.owner == "cooperativecombatrework");
        }
    }
}
