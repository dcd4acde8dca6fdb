/*
 * Checks a dodge move triggered by the "dodgeAlt" hotkey. A dodge adds speed along the player's
 * current motion, or forward when the player is standing still. It plays a direction animation and
 * a sound, then needs a cooldown before the next one. A dodge in the air is weaker, and none
 * happens while falling or while standing on water. A server JSON config must reach the client.
 * When a "vigor" mod is loaded, each dodge takes stamina through its API, and the server relays
 * the animation to other players.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DodgeMaster;
using Vintagestory.API.Common;
using Vintagestory.Common;
using Xunit;

namespace Tests.P019
{
    public class P019DodgeMasterTests
    {
        const string Part = "019_DodgeMaster";

        /// <summary>
        /// With no config string, no file is written. Otherwise DodgeMasterConfig.json goes under
        /// ModConfig in the host's data path before startup.
        /// </summary>
        static GameHost Start(string config = null) => TestHost.Start(typeof(DodgeMasterMod), Part, host =>
        {
            if (config == null) return;
            var dir = Directory.CreateDirectory(Path.Combine(host.DataPath, "ModConfig")).FullName;
            File.WriteAllText(Path.Combine(dir, "DodgeMasterConfig.json"), config);
        });

        /// <summary>Joins a player standing on the ground, after the first cooldown of the world has passed.</summary>
        static (EntityPlayer me, ServerPlayer sp) Join(GameHost host)
        {
            var sp = host.Join("Dodger");
            var me = host.Client.WorldImpl.Player.Entity;
            me.OnGround = true;
            // Waiting 1600 ms gets past the cooldown that is in effect when the world starts.
            host.Tick(1600);
            return (me, sp);
        }

        static bool Dodge(GameHost host)
        {
            // Returns whether the hotkey handler took the press, then ticks 20 ms so the dodge is
            // applied.
            bool handled = host.Client.InputImpl.Press("dodgeAlt");
            host.Tick(20);
            return handled;
        }

        [Fact]
        public void LeftAltDodgesForwardOnceAndThenCoolsDown()
        {
            using var host = Start();
            var (me, _) = Join(host);

            Assert.True(Dodge(host));
            Assert.Equal(1.005, me.Pos.Motion.Z, 6);
            Assert.True(me.AnimManager.IsAnimationActive("dodgef"));
            Assert.Contains("game:sounds/player/strike1.ogg", host.Client.WorldImpl.Sounds);

            // The press is still handled during the cooldown but adds nothing. After 1500 ms more,
            // the third dodge adds another 1.005, giving 2.01.
            Assert.True(Dodge(host));
            Assert.Equal(1.005, me.Pos.Motion.Z, 6);
            host.Tick(1500);
            Dodge(host);
            Assert.Equal(2.01, me.Pos.Motion.Z, 6);
        }

        [Fact]
        public void TheDodgeFollowsTheMotionAndIsWeakerInTheAir()
        {
            using var host = Start();
            var (me, _) = Join(host);
            me.Pos.Motion.Set(0.5, 0, 0);
            Dodge(host);
            // Motion along +X makes the dodge follow X, adding 1.005 to the 0.5 already there, and
            // plays the "dodgel" animation.
            Assert.Equal(0.5 + 1.005, me.Pos.Motion.X, 6);
            Assert.True(me.AnimManager.IsAnimationActive("dodgel"));

            host.Tick(1600);
            me.Pos.Motion.Set(0, 0, 0);
            me.OnGround = false;
            Dodge(host);
            // In the air without falling, a dodge is one fifth as strong: 1.005 / 5 = 0.201.
            Assert.Equal(0.201, me.Pos.Motion.Z, 6);
        }

        [Fact]
        public void NoDodgeInWaterOrWhileFalling()
        {
            using var host = Start();
            var (me, _) = Join(host);
            me.OnGround = false;
            // Off the ground with downward motion counts as falling, so no dodge happens and
            // motion stays the same.
            me.Pos.Motion.Set(0, -0.2, 0);
            Dodge(host);
            Assert.Equal(-0.2, me.Pos.Motion.Y, 6);
            Assert.Equal(0, me.Pos.Motion.Z);

            me.OnGround = true;
            me.Pos.Motion.Set(0, 0, 0);
            var water = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:water-still-7"), LiquidCode = "water" });
            // A water block under the player's feet blocks the dodge even on the ground.
            host.Client.WorldImpl.BlockAccessorImpl.SetBlock(water.BlockId, me.Pos.AsBlockPos.DownCopy(1));
            Dodge(host);
            Assert.Equal(0, me.Pos.Motion.Z);
        }

        [Fact]
        public void TheServerConfigReachesTheClientOnJoin()
        {
            using var host = Start("{\"DodgeCooldown\":0,\"DodgeSpeed\":200,\"DodgeForwardWhenStationary\":true,\"DodgeInAir\":true,\"VigorStaminaCost\":5}");
            var (me, _) = Join(host);
            Dodge(host);
            Dodge(host);
            // With zero cooldown both dodges land, each adding 2.0, for 4.0 in total. The client
            // using these values shows the server's config reached it.
            Assert.Equal(4.0, me.Pos.Motion.Z, 6);
        }

        [Fact]
        public void EachDodgeCostsVigorStaminaAndIsRelayedToOtherPlayers()
        {
            using var host = Start();
            var (me, sp) = Join(host);
            host.Join("Other");
            var vigor = new Vigor.VigorModSystem();
            host.Server.ModLoaderImpl.ModList.Add(new Mod { Info = new ModInfo { ModID = "vigor" } });
            host.Server.ModLoaderImpl.SystemList.Add(vigor);
            // The vigor system is added to the server only after startup and joining. The log is
            // cleared here, so only traffic from this one dodge is counted.
            host.Hub.Log.Clear();

            Dodge(host);

            // The stamina call names the dodger's server entity, with an amount of 20 and
            // ignoreFatigue set to false.
            Assert.Equal(new[] { (sp.Entity, 20f, false) }, vigor.API.Calls);
            Assert.Equal(1, host.Hub.Log.Count(l => l == "server->client dodgeMasterAnim DodgeAnimationPacket"));
        }

        [Fact]
        public void ADodgeRelayedByTheServerPlaysOnThatPlayer()
        {
            using var host = Start();
            Join(host);
            host.Join("Other");
            var other = host.Client.WorldImpl.Players.Single(p => p.PlayerName == "Other").Entity;

            ((Vintagestory.API.Server.IServerNetworkChannel)host.Server.Network.GetChannel("dodgeMasterAnim")).BroadcastPacket(new DodgeAnimationPacket { PlayerUID = "uid-Other", Code = "dodgeb" });

            // The relayed packet names the player by UID, and the client plays the given animation
            // on that player's entity.
            Assert.True(other.AnimManager.IsAnimationActive("dodgeb"));
        }
    }
}

namespace Vigor
{
    /// <summary>Test double of the outside stamina plug-in, which the part finds by this full name.</summary>
    public class VigorModSystem : ModSystem
    {
        /// <summary>
        /// The API property is where the dodge code sends its stamina calls.
        /// </summary>
        public P019VigorApi API { get; } = new P019VigorApi();
    }

    public class P019VigorApi
    {
        public readonly List<(EntityPlayer, float, bool)> Calls = new List<(EntityPlayer, float, bool)>();
        /// <summary>
        /// Each call is only recorded, in order, so the test can compare the exact arguments.
        /// </summary>
        public void ConsumeStamina(EntityPlayer player, float amount, bool ignoreFatigue) => Calls.Add((player, amount, ignoreFatigue));
    }
}
