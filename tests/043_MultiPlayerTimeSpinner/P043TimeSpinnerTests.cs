/*
 * Runs the MultiPlayerTimeSpinner mod, which sets the calendar speed from the number of players
 * online. The speed eases toward a target between a base speed and a maximum, and the temporal
 * storm duration multiplier follows it. Tests read the calendar speed and the storm multiplier,
 * and send "/mpts" commands through RunLine. They also read the JSON config under ModConfig,
 * either the one the mod writes or one prepared before start.
 */
using System.IO;
using MultiPlayerTimeSpinner;
using Newtonsoft.Json.Linq;
using Vintagestory.Common;
using Xunit;

namespace Tests.P043
{
    public class P043TimeSpinnerTests
    {
        // Defaults: solo day 240 min -> base 0.1, max 0.5, full speed at 2 players, slow curve.
        static GameHost Start(System.Action<GameHost> before = null)
            => TestHost.Start(typeof(MultiPlayerTimeSpinneModSystem), "043_MultiPlayerTimeSpinner", before);

        /// <summary>
        /// The config file the mod writes at start and rewrites after each accepted set command.
        /// </summary>
        static string ConfigPath(GameHost host) => Path.Combine(host.DataPath, "ModConfig", "PlayerScaledCalendarTime.json");

        static float Speed(GameHost host) => host.Server.World.Calendar.CalendarSpeedMul;

        /// <summary>
        /// This world config value follows the calendar speed while the mod is enabled.
        /// </summary>
        static double StormMul(GameHost host) => host.Server.World.Config.GetDouble("tempstormDurationMul");

        [Fact]
        public void JoiningPlayersEaseCalendarTowardMaxAndLeavingEasesBack()
        {
            using var host = Start();
            Assert.Equal(0.1f, Speed(host), 5);
            Assert.True(File.Exists(ConfigPath(host)));

            host.Join("Ann");
            // One joined player still gives the base speed 0.1.
            Assert.Equal(0.1f, Speed(host), 5);
            host.Join("Bob");
            float eased = Speed(host);
            // With two players the target is the maximum 0.5, and the first step already lands
            // between 0.25 and 0.35.
            Assert.InRange(eased, 0.25f, 0.35f);
            Assert.Equal(eased, StormMul(host), 5);

            host.Tick(20000 * 12);
            // 12 rounds of 20000 ticks are enough to reach 0.5.
            Assert.Equal(0.5f, Speed(host), 3);

            host.Leave("Bob");
            host.Tick(20000);
            Assert.InRange(Speed(host), 0.25f, 0.35f);
        }

        [Fact]
        public void StatusAnswersFromTheCommandAndShowsTargetWhileEasing()
        {
            using var host = Start();
            host.Join("Bob");
            string status = host.RunLine("/mpts status");
            Assert.Contains("Online players: 2", status);
            Assert.Contains("Target calendar speed: 0.5", status);
            Assert.Contains("TIME ADJUSTMENT IN PROGRESS", status);

            // 40 rounds of 20000 ticks let the speed reach its target, after which the status no
            // longer reports an adjustment.
            host.Tick(20000 * 40);
            Assert.DoesNotContain("TIME ADJUSTMENT", host.RunLine("/mpts status"));
            Assert.Contains("/mpts set curve", host.RunLine("/mpts help"));
        }

        [Fact]
        public void SetRejectsBadInputAndStoresGoodValues()
        {
            using var host = Start();
            // The players value must be between 1 and 1000, so 0 is refused.
            Assert.Equal("Error: Value 0 out of range [1..1000].", host.RunLine("/mpts set players 0"));
            Assert.Equal("Error: 'x' is not a valid integer.", host.RunLine("/mpts set soloday x"));
            Assert.Equal("Error: Curve must be: slow, linear, or fast.", host.RunLine("/mpts set curve wobbly"));
            Assert.Equal("Error: 'maybe' is not a valid bool(true/false).", host.RunLine("/mpts set enabled maybe"));
            Assert.Equal("Error: Unknown key. Use /mpts set help", host.RunLine("/mpts set foo 1"));
            Assert.Contains("/mpts set curve", host.RunLine("/mpts set help"));

            // The key matches regardless of case, and the value "0,8" with a comma is stored as
            // 0.8.
            Assert.Equal("Updated 'maxspeed'. Changes applied.", host.RunLine("/mpts set MaxSpeed 0,8"));
            Assert.Equal(0.8, (double)JObject.Parse(File.ReadAllText(ConfigPath(host)))["MaxCalendarSpeedMul"], 5);
        }

        [Fact]
        public void CurveShapesTheTargetBetweenBaseAndMax()
        {
            using var host = Start();
            host.Join("Bob");
            // With players set to 4, the status shows 2 players online, which is half of the
            // full-speed count.
            host.RunLine("/mpts set players 4");
            host.Tick(20000 * 40);
            // 2 of 4 players: slow curve 0.5^3 -> 0.1 + 0.4 * 0.125
            Assert.Equal(0.15f, Speed(host), 3);

            host.RunLine("/mpts set curve linear");
            host.Tick(20000 * 40);
            // The linear curve gives 0.1 + 0.4 × 0.5 = 0.3.
            Assert.Equal(0.3f, Speed(host), 3);

            host.RunLine("/mpts set curve fast");
            // The fast curve gives 0.4, which is 0.1 + 0.4 × 0.75 = 0.1 + 0.4 × (1 − 0.5²).
            Assert.Contains("Target calendar speed: 0.4", host.RunLine("/mpts status"));
        }

        [Fact]
        public void OnePlayerLimitIsSavedAndGivesFullSpeedToASinglePlayer()
        {
            using var host = Start();
            // A limit of 1 means a single player already gets the maximum speed 0.5.
            Assert.Equal("With Players set to 1 the game will run at full speed(0.5)", host.RunLine("/mpts set players 1"));
            Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(ConfigPath(host)))["FullSpeedPlayerLimit"]);

            Assert.Equal("Configuration reloaded and applied.", host.RunLine("/mpts reload"));
            host.Tick(20000 * 40);
            Assert.Equal(0.5f, Speed(host), 3);
        }

        [Fact]
        public void DisabledPinsServerDefaultAndStormFlagShortensStorms()
        {
            // The server's own speed is set to 0.7 before the mod starts, and the enabled mod
            // replaces it with its base 0.1.
            using var host = Start(h => h.Server.WorldImpl.CalendarImpl.CalendarSpeedMul = 0.7f);
            Assert.Equal(0.1f, Speed(host), 5);

            host.RunLine("/mpts set disabletemporalstorms true");
            // With storms disabled, the storm multiplier becomes 0.0002 instead of following the
            // speed.
            Assert.Equal(0.0002, StormMul(host), 6);

            host.RunLine("/mpts set enabled false");
            Assert.Equal(0.7f, Speed(host), 5);
            // Disabling the mod restores the server speed 0.7 and a storm multiplier of 1.0, and
            // later joins do not change them.
            Assert.Equal(1.0, StormMul(host), 5);
            host.Join("Bob");
            host.Tick(20000 * 3);
            Assert.Equal(0.7f, Speed(host), 5);
        }

        [Fact]
        public void StoredConfigIsReadSanitisedAndAMissingFileFailsReload()
        {
            GameHost host = null;
            // The host is built inside the try, so the finally disposes it even when a check
            // fails.
            try
            {
                host = Start(h =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath(h)));
                    // The stored file is disabled, with day length 0, player limit 0 and max speed
                    // −1, and its server default is 0.3.
                    File.WriteAllText(ConfigPath(h), "{\"Enabled\":false,\"SoloDayLengthMinutes\":0,\"FullSpeedPlayerLimit\":0,\"MaxCalendarSpeedMul\":-1,\"ServerDefaultCalendarSpeedMul\":0.3}");
                });
                // With the mod disabled, the speed is the stored server default 0.3.
                Assert.Equal(0.3f, Speed(host), 5);
                string config = host.RunLine("/mpts config");
                Assert.Contains("Mod is currently disabled", config);
                // The invalid zeros are replaced on load: the day length by 240 and the player
                // limit by 1.
                Assert.Contains("Day length for solo play (minutes): 240", config);
                Assert.Contains("Players needed for full speed: 1", config);

                File.Delete(ConfigPath(host));
                // Reload reports an error once the file is gone.
                Assert.Equal("Error: Failed to load config file.", host.RunLine("/mpts reload"));
            }
            finally { host?.Dispose(); }
        }
    }
}
