/*
 * Checks a crawl-and-dive feature for players on both the client and the server. Tapping the
 * "cad-crawl" hotkey toggles crawling, which changes walk speed, the Crawl animation, eye height,
 * collision box height and a watched crawling flag. Crawling is refused while sneaking or hanging,
 * and standing up is refused when a block is overhead. Sprinting is vetoed while crawling.
 * Pressing the hotkey while sprinting instead starts a dive, which turns into a slide and then a
 * crawl on landing. An optional server JSON config is written before startup, and its values must
 * reach the client.
 */
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P017
{
    public class P017CrawlAndDiveTests
    {
        const string Part = "017_CrawlAndDive";

        /// <summary>
        /// With no config string, no file is written and the feature runs on its defaults.
        /// Otherwise the JSON goes into ModConfig under the host's data path before the host
        /// starts.
        /// </summary>
        static GameHost Start(string config = null) => TestHost.Start(typeof(CrawlAndDive.CrawlAndDiveMod), Part, host =>
        {
            if (config == null) return;
            var dir = Directory.CreateDirectory(Path.Combine(host.DataPath, "ModConfig")).FullName;
            File.WriteAllText(Path.Combine(dir, "CrawlAndDiveServer.json"), config);
        });

        /// <summary>Joins a player (of the player type's size: eye 1.7, box 0.6 by 1.85) on both sides.</summary>
        static (EntityPlayer me, EntityPlayer onServer) Join(GameHost host)
        {
            // The tuple returns the client's own player entity and the server's entity for the
            // same player, so each test can check both sides.
            var sp = host.Join("Crawler");
            return (host.Client.WorldImpl.Player.Entity, sp.Entity);
        }

        /// <summary>Presses Z and lets it go again.</summary>
        static void Tap(GameHost host)
        {
            // Tap sets the raw Z key state together with the "cad-crawl" hotkey press. It releases
            // Z after 50 ms, and a further 50 ms tick follows the release.
            host.Client.InputImpl.KeyboardKeyStateRaw[(int)GlKeys.Z] = true;
            host.Client.InputImpl.Press("cad-crawl");
            host.Tick(50);
            host.Client.InputImpl.KeyboardKeyStateRaw[(int)GlKeys.Z] = false;
            host.Tick(50);
        }

        [Fact]
        public void ZTogglesCrawlingOnBothSides()
        {
            using var host = Start();
            var (me, onServer) = Join(host);

            Tap(host);
            foreach (var e in new[] { me, onServer })
            {
                Assert.Equal(0.4f, e.Stats.GetBlended("walkspeed"), 4);
                Assert.True(e.AnimManager.IsAnimationActive("Crawl"));
                // Crawl size is half the standing size: an eye height of 1.7 becomes 0.85, and a
                // box height of 1.85 becomes 0.925.
                Assert.Equal(0.85, e.Properties.EyeHeight, 6);
                Assert.Equal(0.925f, e.Properties.CollisionBoxSize.Y, 4);
            }
            Assert.True(me.WatchedAttributes.GetBool("crawlanddive:crawling"));

            Tap(host);
            foreach (var e in new[] { me, onServer })
            {
                Assert.Equal(1f, e.Stats.GetBlended("walkspeed"), 4);
                Assert.False(e.AnimManager.IsAnimationActive("Crawl"));
                Assert.Equal(1.7, e.Properties.EyeHeight, 6);
                Assert.Equal(1.85f, e.Properties.CollisionBoxSize.Y, 4);
            }
            // Standing up removes the crawling attribute entirely rather than setting it to false.
            Assert.False(me.WatchedAttributes.HasAttribute("crawlanddive:crawling"));
        }

        [Fact]
        public void LeavingWhileCrawlingGivesTheServerEntityItsSizeBack()
        {
            using var host = Start();
            var (_, onServer) = Join(host);
            Tap(host);
            Assert.Equal(0.85, onServer.Properties.EyeHeight, 6);

            host.Leave("Crawler");
            // Leaving while crawling must restore the server entity to its standing eye height and
            // box height.
            Assert.Equal(1.7, onServer.Properties.EyeHeight, 6);
            Assert.Equal(1.85f, onServer.Properties.CollisionBoxSize.Y, 4);
        }

        [Fact]
        public void CrawlIsRefusedWhileSneakingOrHangingAndStandingNeedsHeadroom()
        {
            using var host = Start();
            var (me, _) = Join(host);
            me.Controls.Sneak = true;
            Tap(host);
            Assert.Contains("You can't crawl while sneaking.", host.Client.ChatLines);
            me.Controls.Sneak = false;
            // Hanging is read from another key, "catchledge:hanging", in the player's watched
            // attributes.
            me.WatchedAttributes.SetBool("catchledge:hanging", true);
            Tap(host);
            Assert.Contains("you cannot crawl while hanging.", host.Client.ChatLines);
            Assert.False(me.AnimManager.IsAnimationActive("Crawl"));
            me.WatchedAttributes.SetBool("catchledge:hanging", false);

            // With both sneaking and hanging cleared, this tap does start a crawl. The granite
            // then placed one block above the feet removes the headroom, so the next tap fails to
            // stand and the crawl continues.
            Tap(host);
            var stone = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var head = me.Pos.AsBlockPos.UpCopy();
            host.Client.WorldImpl.BlockAccessorImpl.SetBlock(stone.BlockId, head);
            Tap(host);
            Assert.Contains("You can't stand up here", host.Client.ChatLines);
            Assert.True(me.AnimManager.IsAnimationActive("Crawl"));
        }

        [Fact]
        public void SprintIsVetoedWhileCrawlingAndAHeldSprintIsSwallowedOnceAfter()
        {
            using var host = Start();
            var (me, _) = Join(host);
            Tap(host);

            host.Client.PerformAction(EnumEntityAction.Sprint, true);
            Assert.False(me.Controls.Sprint);
            Assert.Contains("You can't sprint while crawling.", host.Client.ChatLines);

            Tap(host);
            // After standing up, the first sprint action is still swallowed. Only the second one
            // sets Sprint.
            host.Client.PerformAction(EnumEntityAction.Sprint, true);
            Assert.False(me.Controls.Sprint);
            host.Client.PerformAction(EnumEntityAction.Sprint, true);
            Assert.True(me.Controls.Sprint);
        }

        [Fact]
        public void ZWhileSprintingDivesAndTheLandingSlidesIntoCrawl()
        {
            using var host = Start();
            var (me, onServer) = Join(host);
            // A walk animation is started on the server entity so the test can show that diving
            // stops it.
            onServer.AnimManager.StartAnimation("walk");
            me.Controls.Sprint = true;
            me.Controls.Forward = true;

            // The press is not followed by a tick, so the dive starts on the press itself. It
            // gives an upward motion of 0.11, clears Sprint and already uses the crawl eye height.
            host.Client.InputImpl.Press("cad-crawl");
            Assert.True(me.AnimManager.IsAnimationActive("diving"));
            Assert.True(onServer.AnimManager.IsAnimationActive("diving"));
            Assert.False(onServer.AnimManager.IsAnimationActive("walk"));
            Assert.Equal(0.11, me.Pos.Motion.Y, 6);
            Assert.False(me.Controls.Sprint);
            Assert.Equal(0.85, me.Properties.EyeHeight, 6);

            me.Pos.Motion.Y = -0.1;
            host.Tick(20);
            // Landing is split over two ticks, first falling at -0.1 and then on the ground. The
            // landing ends the dive on both sides, starts the Crawl animation, pushes the player
            // forward by at least 0.4 on Z, plays the sliding sound and shakes the camera by 0.4.
            me.OnGround = true;
            host.Tick(20);

            Assert.False(me.AnimManager.IsAnimationActive("diving"));
            Assert.False(onServer.AnimManager.IsAnimationActive("diving"));
            Assert.True(me.AnimManager.IsAnimationActive("Crawl"));
            Assert.True(me.Pos.Motion.Z >= 0.4);
            Assert.Contains("crawlanddive:sounds/sliding", host.Client.WorldImpl.Sounds);
            Assert.Equal(0.4f, host.Client.WorldImpl.CameraShake);
            Assert.Equal(0.85, me.Properties.EyeHeight, 6);
        }

        [Fact]
        public void TheServerConfigReachesTheClientAndCanDisableDiving()
        {
            // A CrawlSpeedDelta of -0.3 gives a walk speed of 1 - 0.3 = 0.7. DisableDive makes a
            // sprinting tap crawl instead of dive. The client also showing 0.7 proves the server's
            // config reached it.
            using var host = Start("{\"CrawlSpeedDelta\":-0.3,\"UpwardImpulse\":0.2,\"SlideSpeed\":0.5,\"DisableDive\":true}");
            var (me, onServer) = Join(host);
            me.Controls.Sprint = true;

            Tap(host);
            Assert.False(me.AnimManager.IsAnimationActive("diving"));
            Assert.True(me.AnimManager.IsAnimationActive("Crawl"));
            Assert.Equal(0.7f, me.Stats.GetBlended("walkspeed"), 4);
            Assert.Equal(0.7f, onServer.Stats.GetBlended("walkspeed"), 4);
        }
    }
}
