/*
 * Tests the ping-marker mod through its hotkey. Start stores a server config that turns global
 * pings on or off. Setup joins Alice, places her and, if asked, a granite block in her line of
 * sight, and waits out the hotkey cooldown. Tests press "ping" and count matching lines in the hub
 * log to see what was sent or relayed. They also check the sound, shader, draw calls, group rule,
 * cooldown, eye-colour tint and ten-second expiry.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Weldaria.PingMarkers;
using Xunit;

namespace Tests.P069
{
    public class P069PingMarkersTests
    {
        /// <summary>
        /// The hub logs one such line for each delivery from server to client, so the count equals
        /// the number of players who received the ping.
        /// </summary>
        const string Relayed = "server->client pingmarker PingData";

        /// <summary>
        /// The config is stored in the setup callback, before the mod reads
        /// PingMarkersConfig-Server.json.
        /// </summary>
        static GameHost Start(bool globalPings = false) => TestHost.Start(typeof(PingMarkersModSystem), "069_PingMarkers",
            h => h.Server.StoreModConfig(new PingMarkersConfigServer { EnableGlobalPings = globalPings }, "PingMarkersConfig-Server.json"));

        /// <summary>Alice (the client's player) stands at 100,50,100 looking north (-Z) at a block 5 blocks away; a second passes (the hotkey's cooldown counts from time 0).</summary>
        static ServerPlayer Setup(GameHost host, bool blockAhead = true)
        {
            var alice = host.Join("Alice");
            // The position is set on the client's own entity, because the client decides whether
            // the look ray hits anything.
            host.Client.WorldImpl.Player.Entity.Pos.SetPos(100, 50, 100);
            if (blockAhead)
            {
                var rock = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
                // The block exists only in the client world; the server never gets it.
                host.Client.World.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(100, 51, 95));
            }
            host.Tick(1000);
            return alice;
        }

        /// <summary>
        /// Only exact, whole-line matches in the hub log are counted.
        /// </summary>
        static int Count(GameHost host, string line) => host.Hub.Log.Count(l => l == line);

        [Fact]
        public void PingHotkeyIsRelayedToTheGroupAndDrawnAsMarkerWithLabel()
        {
            using var host = Start();
            var alice = Setup(host);
            var bob = host.Join("Bob");
            var team = host.Server.GroupsImpl.AddPlayerGroup("team");
            host.Server.GroupsImpl.AddMember(team, alice);
            host.Server.GroupsImpl.AddMember(team, bob);

            Assert.True(host.Client.InputImpl.Press("ping"));
            host.Tick(50);

            // Alice and Bob are both in the group, so the ping is relayed twice, once to each.
            Assert.Equal(2, Count(host, Relayed));
            Assert.Contains("game:sounds/player/projectilehit", host.Client.WorldImpl.Sounds);
            // The "ping" shader program is compiled by the time the marker is drawn.
            Assert.True(((ShaderAPI.ShaderProgram)host.Client.ShaderImpl.Programs["ping"]).Compiled);
            Assert.Contains("mesh", host.Client.RenderImpl.Drawn);
            // Besides the mesh, a draw entry starting with "2d " must appear, which is the
            // marker's label.
            Assert.Contains(host.Client.RenderImpl.Drawn, d => d.StartsWith("2d "));
        }

        [Fact]
        public void WithoutGroupThePlayerIsToldUnlessGlobalPingsAreOn()
        {
            using (var host = Start())
            {
                var alice = Setup(host);
                host.Client.InputImpl.Press("ping");
                // Without a group the player gets a chat message and nothing is relayed.
                Assert.Contains("You need to be in a group to send pings.", alice.Messages.Last());
                Assert.Equal(0, Count(host, Relayed));
            }
            using (var host = Start(globalPings: true))
            {
                Setup(host);
                host.Client.InputImpl.Press("ping");
                // With global pings on, Alice is the only player online, so there is one relay.
                Assert.Equal(1, Count(host, Relayed));
            }
        }

        [Fact]
        public void NothingHitSendsNothingAndCooldownSwallowsQuickRepeats()
        {
            using var host = Start(globalPings: true);
            Setup(host, blockAhead: false);
            // With no block ahead, Press returns false and no message is sent to the server.
            Assert.False(host.Client.InputImpl.Press("ping"));
            Assert.Equal(0, Count(host, "client->server pingmarker PingData"));

            // The extra second lets the earlier press's cooldown run out before the block is
            // placed.
            host.Tick(1000);
            var rock = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            host.Client.World.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(100, 51, 95));
            Assert.True(host.Client.InputImpl.Press("ping"));
            // The second press still returns true, but the cooldown swallows it: only one message
            // reaches the server.
            Assert.True(host.Client.InputImpl.Press("ping"));
            Assert.Equal(1, Count(host, "client->server pingmarker PingData"));
            // One second later the cooldown has passed, and the next press is sent.
            host.Tick(1000);
            host.Client.InputImpl.Press("ping");
            Assert.Equal(2, Count(host, "client->server pingmarker PingData"));
        }

        [Fact]
        public void MarkerTakesTheSendersEyeColourAndExpiresAfterTenSeconds()
        {
            using var host = Start(globalPings: true);
            Setup(host);
            // The eye colour is written into the client entity's skinConfig/appliedParts tree,
            // where the marker colour is read from.
            host.Client.WorldImpl.Player.Entity.WatchedAttributes.GetOrAddTreeAttribute("skinConfig").GetOrAddTreeAttribute("appliedParts").SetString("eyecolor", "ruby");

            host.Client.InputImpl.Press("ping");
            host.Tick(50);
            var color = (Vec4f)((ShaderAPI.ShaderProgram)host.Client.ShaderImpl.Programs["ping"]).Uniforms["color"];
            // The red and green channels of the shader's colour uniform are compared to three
            // decimals.
            Assert.Equal(0xae / 255f, color.X, 3);
            Assert.Equal(1 / 255f, color.Y, 3);

            host.Tick(10100);
            // Drawn is cleared so that only the next 50 ms frame is checked for the marker mesh.
            host.Client.RenderImpl.Drawn.Clear();
            host.Tick(50);
            Assert.DoesNotContain("mesh", host.Client.RenderImpl.Drawn);

            // A ping that expires while out of render distance is gone when the player comes back.
            host.Client.InputImpl.Press("ping");
            host.Tick(50);
            var me = host.Client.WorldImpl.Player.Entity;
            // Moving 20 000 blocks along Z takes the player out of render distance while the ten
            // seconds run out.
            me.Pos.SetPos(100, 50, 20100);
            host.Tick(10100);
            me.Pos.SetPos(100, 50, 100);
            host.Client.RenderImpl.Drawn.Clear();
            host.Tick(50);
            Assert.DoesNotContain("mesh", host.Client.RenderImpl.Drawn);
        }
    }
}
