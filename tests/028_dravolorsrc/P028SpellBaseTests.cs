using dravolor.src;
using dravolor.src.system.effects;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Xunit;

namespace Tests.P028
{
    /// <summary>The mana and buff rules of the spell base, through a buff spell of the part's own spell table.</summary>
    public class P028SpellBaseTests
    {
        const string Mana = "entitybehavior-resource-currentmana_rm";

        /// <summary>Starts the part with swiftness 1 set to the given cost, duration and walk speed bonus in its spell config.</summary>
        static GameHost Start(int manacost, float duration)
            => TestHost.Start(typeof(DravoLor), "028_dravolorsrc", host =>
            {
                var config = RMModConfigSpells.Load(host.Server);
                config.SWIFTNESS1_BASE_MANACOST = manacost;
                config.SWIFTNESS1_BASE_DURATION = duration;
                config.SWIFTNESS1_BASE_STATS = 0.2f;
                config.SWIFTNESS2_BASE_DURATION = duration;
                config.SWIFTNESS2_BASE_STATS = 0.4f;
                RMModConfigSpells.Save(host.Server, config);
            });

        static EntityPlayer Mage(GameHost host, int mana)
        {
            var entity = host.Join("Mage").Entity;
            entity.WatchedAttributes.SetInt(Mana, mana);
            return entity;
        }

        static void Cast(EntityPlayer caster, string spell, bool scroll = false)
            => DravoLor.FullSpellDictionary[spell].OnCastStop(1f, null, caster, null, null, scroll, false, false, 0f);

        static float? WalkSpeedBonus(EntityPlayer entity, string spell)
            => entity.Stats.Values.TryGetValue("walkspeed", out var mods) && mods.TryGetValue("dravolor-" + spell, out var v) ? v : null;

        [Fact]
        public void CastSpendsTheSchoolModifiedCostAndTheBuffWearsOffAfterItsDuration()
        {
            using var host = Start(40, 2f);
            var mage = Mage(host, 100);
            // A quarter off alteration costs: 40 x (1 + 0.75 - 1) = 30.
            mage.Stats.Set("alterationmodifiermanacost", "gear", -0.25f, false);

            Cast(mage, "swiftness1");

            Assert.Equal(70, mage.WatchedAttributes.GetInt(Mana));
            Assert.Equal(0.2f, WalkSpeedBonus(mage, "swiftness1"));
            Assert.True(new StatusEffectsRM().IsEffectActive(mage, "swiftness1"));

            host.Tick(1500);
            Assert.Equal(0.2f, WalkSpeedBonus(mage, "swiftness1"));
            host.Tick(1000);
            Assert.Null(WalkSpeedBonus(mage, "swiftness1"));
            Assert.False(new StatusEffectsRM().IsEffectActive(mage, "swiftness1"));
        }

        [Fact]
        public void ScrollAndRestoredBuffsSpendNoManaAndARestoreKeepsTheTimeLeft()
        {
            using var host = Start(40, 30f);
            var mage = Mage(host, 100);

            Cast(mage, "swiftness1", scroll: true);
            Assert.Equal(100, mage.WatchedAttributes.GetInt(Mana));
            Assert.Equal(0.2f, WalkSpeedBonus(mage, "swiftness1"));

            new StatusEffectsRM().RemoveEffect(mage, "swiftness1");
            Assert.Null(WalkSpeedBonus(mage, "swiftness1"));

            // Back from a logout with 1.5 s of the buff left, the client asks for it again: the server applies it for that time only, for free.
            mage.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "swiftness1");
            mage.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "1.5");
            dravolor.src.system.RMHelpers.SendPacketToServerApplyAllBuffsForLogin("swiftness1", "1.5", host.Client.WorldImpl.Player.Entity);
            Assert.Equal(100, mage.WatchedAttributes.GetInt(Mana));
            Assert.Equal(0.2f, WalkSpeedBonus(mage, "swiftness1"));
            host.Tick(1800);
            Assert.Null(WalkSpeedBonus(mage, "swiftness1"));
        }

        [Fact]
        public void AStrongerTierOfABuffKeepsTheWeakerOneOff()
        {
            using var host = Start(0, 30f);
            var mage = Mage(host, 100);

            Cast(mage, "swiftness1");
            Cast(mage, "swiftness2");
            Assert.Null(WalkSpeedBonus(mage, "swiftness1"));
            Assert.Equal(0.4f, WalkSpeedBonus(mage, "swiftness2"));

            // The weaker tier is refused while the stronger one lasts, yet its cost (at least 1) is paid.
            int before = mage.WatchedAttributes.GetInt(Mana);
            Cast(mage, "swiftness1");
            Assert.Null(WalkSpeedBonus(mage, "swiftness1"));
            Assert.Equal(before - 1, mage.WatchedAttributes.GetInt(Mana));
        }
    }
}
