/*
 * Checks the client-side visual effect systems by reading the renderers' private collections
 * through reflection. The channeling ring system accepts only ring codes, keeps one ring per
 * caster and code, drops a ring when its time runs out or its entity is absent, and reports
 * whether a stop removed anything. The world effect system ignores an effect with no position,
 * takes one effect of every enum type at the same spot, and clears them all once their duration
 * has passed. Both tests must join a player before the renderers are inspected.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using dravolor.src;
using dravolor.src.client.renderer;
using dravolor.src.client.renderer.worldeffects;
using dravolor.src.system.enums;
using dravolor.src.system.modsystems;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests.P028
{
    public class P028SpellCastingEffectTests
    {
        static int ActiveRings(Vintagestory.Common.GameHost host)
        {
            // Single throws unless exactly one ChannelingRingRendererRM is registered on the
            // client. The count then comes from its non-public activeEffects field, read as a
            // plain IDictionary, since no public accessor is used.
            var renderer = host.Client.EventImpl.Renderers.Select(r => r.renderer).OfType<ChannelingRingRendererRM>().Single();
            var field = typeof(ChannelingRingRendererRM).GetField("activeEffects", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((IDictionary)field.GetValue(renderer)).Count;
        }

        [Fact]
        public void ChannelingRingIsRoutedByCodeAndEndsWithItsDurationOrCaster()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var effects = host.Client.ModLoader.GetModSystem<ModSystemSpellCastingEffectsRM>();
            var caster = host.Join("Caster").Entity.EntityId;

            // StartEffect returns false for a code that is not a channeling ring code, whether it
            // is a spell name or a blank string.
            Assert.False(effects.StartEffect(caster, "fireball1", 1f, "fireball1"));
            Assert.False(effects.StartEffect(caster, " ", 1f, "dig1"));
            Assert.True(effects.StartEffect(caster, "channelingringsingletargetlight1", 0.5f, "dig1"));
            // The id 424242 belongs to no joined entity. StartEffect still accepts it, so the
            // count briefly includes a ring with no caster in the world.
            Assert.True(effects.StartEffect(424242, "channelingringareaofeffectdark1", 5f, "root1"));
            Assert.Equal(2, ActiveRings(host));

            // The ring of an entity that is not in the world goes at the next frame; the caster's stays.
            host.Tick(100);
            Assert.Equal(1, ActiveRings(host));

            // A repeated start restarts the duration instead of adding a second ring.
            Assert.True(effects.StartEffect(caster, "channelingringsingletargetlight1", 0.5f, "dig1"));
            // The restart just above reset the 0.5 s duration. After 300 ms one ring is left, and
            // after a further 300 ms (600 ms since the restart) the ring has passed 0.5 s and is
            // gone.
            host.Tick(300);
            Assert.Equal(1, ActiveRings(host));
            host.Tick(300);
            Assert.Equal(0, ActiveRings(host));

            Assert.True(effects.StartEffect(caster, "channelingringsingletargetneutral1", 5f, "dig1"));
            // StopEffect returns true when it removes a ring, and false for a code that never
            // names a ring.
            Assert.True(effects.StopEffect(caster, "channelingringsingletargetneutral1", "dig1"));
            Assert.False(effects.StopEffect(caster, "fireball1", "fireball1"));
            Assert.Equal(0, ActiveRings(host));
        }

        [Fact]
        public void WorldEffectIsDrawnUntilItsDurationRunsOut()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Caster");
            var effects = host.Client.ModLoader.GetModSystem<ModSystemShaderWorldEffectsRM>();
            var renderer = host.Client.EventImpl.Renderers.Select(r => r.renderer).OfType<ShaderWorldEffectRendererRM>().Single();
            var active = (IList)typeof(ShaderWorldEffectRendererRM).GetField("ActiveEffects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);

            // A null position is refused, so the active list stays empty.
            effects.AddEffect(null, 0f, EShaderWorldEffectType.RitualComplete, 500f, 1f, new Vec4f(1, 1, 1, 1), new Vec4f(1, 1, 1, 1));
            Assert.Empty(active);
            foreach (EShaderWorldEffectType type in System.Enum.GetValues(typeof(EShaderWorldEffectType)))
            {
                // Every type goes in at the same block with the same timing, so the count below
                // shows that none is merged into another or dropped.
                effects.AddEffect(new Vec3d(512000, 121, 512002), 0f, type, 500f, 1f, new Vec4f(1, 0, 0, 1), new Vec4f(0, 0, 1, 1));
            }
            int all = System.Enum.GetValues(typeof(EShaderWorldEffectType)).Length;
            Assert.Equal(all, active.Count);
            // The 500 duration outlasts this first 300 ms tick but not the second one, 600 ms in
            // all, after which the list is empty.
            host.Tick(300);
            Assert.Equal(all, active.Count);
            host.Tick(300);
            Assert.Empty(active);
        }
    }
}
