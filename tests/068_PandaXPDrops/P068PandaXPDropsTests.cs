/*
 * Runs the XP-drop mod on a test host. Start registers two skills on both sides, joins one player
 * and returns the client's renderer, and Gain sends experience from the server to that player.
 * Each test advances simulated time with Tick and then reads the renderer's drops and skill bar.
 * Together they check merging inside a time window, held survival xp, expiry and fading. The last
 * test calls XpDrop's alpha math directly, with no host.
 */
using System.IO;
using PandaXPDrops.Core;
using PandaXPDrops.Systems;
using Vintagestory.Common;
using XLib.XLeveling;
using Xunit;

namespace Tests.P068
{
    public class P068PandaXPDropsTests
    {
        /// <summary>The part on a host with two skills, cooking (id 0) and survival (id 1), and a joined player.</summary>
        static (GameHost host, XpDropRenderer renderer) Start()
        {
            var host = TestHost.Start(typeof(PandaXPDropsSystem), "068_PandaXPDrops");
            // Both server and client register the same two skills in the same order, cooking then
            // survival, so each side resolves the ids the summary gives.
            foreach (var api in new Vintagestory.API.Common.ICoreAPI[] { host.Server, host.Client })
            {
                XLeveling.Instance(api).RegisterSkill(new Skill("cooking"));
                XLeveling.Instance(api).RegisterSkill(new Skill("survival"));
            }
            host.Join("P068");
            // The renderer comes from the client's mod system, because drops and the bar are read
            // on the client.
            return (host, host.Client.ModLoader.GetModSystem<PandaXPDropsSystem>().Renderer);
        }

        static void Gain(GameHost host, int skillId, float xp)
            => XLeveling.Instance(host.Server).SendExperience((Vintagestory.API.Server.IServerPlayer)host.Server.World.AllOnlinePlayers[0], skillId, xp);

        [Fact]
        public void ExperienceFromTheServerShowsADropAndTheSkillBar()
        {
            var (host, renderer) = Start();
            using var _ = host;
            // Starting the mod writes its config file under ModConfig in the host's data path.
            Assert.True(File.Exists(Path.Combine(host.DataPath, "ModConfig", PandaXPDropsSystem.ConfigFile)));

            Gain(host, 0, 130);
            // The tick lets the server's message reach the client and the renderer build its drop.
            host.Tick(100);

            var drop = Assert.Single(renderer.Drops);
            Assert.Equal("cooking", drop.SkillName);
            Assert.Equal(130, drop.XpAmount);
            Assert.NotNull(drop.Texture);
            // 130 xp: level 2 reached at 100, then 30 of the 200 the next level needs.
            Assert.Equal(2, renderer.BarLevel);
            Assert.Equal(0.15f, renderer.BarProgress, 3);
        }

        [Fact]
        public void GainsWithinTheWindowAddUpAndTinyGainsAreIgnored()
        {
            var (host, renderer) = Start();
            using var _ = host;

            // The 5 and the 3 arrive 500 ms apart and still add up to one drop of 8. The 0.05 gain
            // is not added to that total.
            Gain(host, 0, 5);
            host.Tick(500);
            Gain(host, 0, 3);
            Gain(host, 0, 0.05f);
            host.Tick(100);
            Assert.Equal(8, Assert.Single(renderer.Drops).XpAmount);

            // About 1600 ms after the first drop, it is still listed but no longer takes new
            // gains, so the 2 starts a second drop.
            host.Tick(1500);
            Gain(host, 0, 2);
            host.Tick(100);
            Assert.Equal(2, renderer.Drops.Count);
        }

        [Fact]
        public void SurvivalXpIsShownOncePerBatchInterval()
        {
            var (host, renderer) = Start();
            using var _ = host;

            // Survival gains are held back at first: after 1000 ms nothing is shown. After the 300
            // 000 ms tick, the 1 and 2 appear as one drop of 3.
            Gain(host, 1, 1);
            Gain(host, 1, 2);
            host.Tick(1000);
            Assert.Empty(renderer.Drops);

            host.Tick(300_000);
            var drop = Assert.Single(renderer.Drops);
            Assert.Equal("survival", drop.SkillName);
            Assert.Equal(3, drop.XpAmount);
        }

        [Fact]
        public void DropsExpireAndTheBarFadesAfterItsIdleTimeout()
        {
            var (host, renderer) = Start();
            using var _ = host;

            Gain(host, 0, 10);
            host.Tick(100);
            var drop = Assert.Single(renderer.Drops);
            Assert.Equal(1f, renderer.BarAlpha);

            // After about 3.1 s the drop has expired and its Texture is null, so the renderer has
            // let go of it.
            host.Tick(3000);
            Assert.Empty(renderer.Drops);
            Assert.Null(drop.Texture);

            // About 8.8 s after the gain the bar is partly faded. After about 10.3 s it is fully
            // gone.
            host.Tick(5700);
            Assert.InRange(renderer.BarAlpha, 0.01f, 0.99f);
            host.Tick(1500);
            Assert.Equal(0f, renderer.BarAlpha);
        }

        [Fact]
        public void DropAlphaFadesLinearlyAfterTheFadeStart()
        {
            // The numbers match a 3 s lifetime with fading from 0.55 of it, which is 1.65 s. At
            // age 1.0 alpha is 1. At 2.325 it is (3 − 2.325) / (3 − 1.65) = 0.5. At 3 the drop is
            // expired and alpha is 0.
            var drop = new XpDrop { Age = 1.0 };
            Assert.Equal(1f, drop.GetAlpha(3, 0.55));
            drop.Age = 2.325;
            Assert.Equal(0.5f, drop.GetAlpha(3, 0.55), 3);
            drop.Age = 3;
            Assert.True(drop.IsExpired(3));
            Assert.Equal(0f, drop.GetAlpha(3, 0.55));
        }
    }
}
