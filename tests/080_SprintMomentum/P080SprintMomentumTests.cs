/*
 * Tests the SprintMomentum mod's static per-material table of time constants: how ground speed
 * ramps up on a material, which constant is picked for a set of flags, how a config file is
 * clamped and sent to clients, and the ease speeds set on the player's walk animation. The table
 * is static and shared by every test, so the class copies it when constructed and puts it back on
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using SprintMomentum;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P080
{
    /// <summary>The surface table is static: each test puts back the table it found.</summary>
    public class P080SprintMomentumTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these fields hold the table as it was just
        /// before that test.
        /// </summary>
        readonly SurfaceTaus savedDefault = MaterialMomentumConfig.Default;
        readonly System.Collections.Generic.Dictionary<EnumBlockMaterial, SurfaceTaus> savedMap = MaterialMomentumConfig.ExportMap();
        GameHost host;

        public void Dispose()
        {
            host?.Dispose();
            MaterialMomentumConfig.Default = savedDefault;
            // Restores both the default and every per-material entry a test may have replaced
            // through the config file or a sync packet.
            MaterialMomentumConfig.Apply(savedMap);
        }

        [Fact]
        public void GroundSpeedRampsUpSlowlyOnStone()
        {
            host = TestHost.Start(typeof(SprintEMomentumModSystem), "080_SprintMomentum");
            var player = host.Join("Bob").Entity;
            // A stone-material block under the player's feet, so the stone entry's constants
            // apply.
            var rock = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock"), BlockMaterial = EnumBlockMaterial.Stone });
            host.Server.World.BlockAccessor.SetBlock(rock.BlockId, player.ServerPos.AsBlockPos.AddCopy(0, -1, 0));
            // OnGround and the walk vector are set directly so the first tick already sees a
            // grounded player with input.
            player.OnGround = true;
            player.Controls.WalkVector.Set(0.1, 0, 0);

            // One 50 ms tick, the single step in the expected value.
            host.Tick(50);

            // Stone walk-up tau 1.5 over one 50 ms step: blend (1-e^-1) times ramp (1-e^-2)^2.
            double expected = 0.1 * (1 - Math.Exp(-1)) * Math.Pow(1 - Math.Exp(-2), 2);
            Assert.Equal(expected, player.ServerPos.Motion.X, 6);
        }

        [Fact]
        public void NoInputPicksStoppingTauEvenWhenSprinting()
        {
            // The two stone calls differ only in the third argument, which changes the result from
            // 3.0 to 1.0.
            Assert.Equal(3.0, MaterialMomentumConfig.PickBaseTau(EnumBlockMaterial.Stone, true, true, true));
            Assert.Equal(1.0, MaterialMomentumConfig.PickBaseTau(EnumBlockMaterial.Stone, true, false, true));
            // For Plant with these flags the result equals the default entry's WalkDown.
            Assert.Equal(MaterialMomentumConfig.Default.WalkDown, MaterialMomentumConfig.PickBaseTau(EnumBlockMaterial.Plant, false, true, false));
        }

        [Fact]
        public void ConfigFileValuesAreClampedAndSyncedToTheClient()
        {
            // The config file is written in the start callback so it exists before the mod loads
            // it.
            host = TestHost.Start(typeof(SprintEMomentumModSystem), "080_SprintMomentum", h =>
                File.WriteAllText(Path.Combine(h.Server.GetOrCreateDataPath("ModConfig"), "SprintMomentum.json"),
                    "{\"Materials\": {\"stone\": {\"WalkUp\": 500, \"WalkDown\": 0}, \"Bogus\": {\"WalkUp\": 1}}}"));
            // 500 comes back as 120 and 0 as 0.01, so both ends of the range are clamped.
            Assert.Equal(120, MaterialMomentumConfig.Get(EnumBlockMaterial.Stone).WalkUp);
            Assert.Equal(0.01, MaterialMomentumConfig.Get(EnumBlockMaterial.Stone).WalkDown);

            var bob = host.Join("Bob");
            // The hub log shows the server pushing the table to the joining client and the
            // client's hello message.
            Assert.Contains("server->client sprintmomentum:cfgsync ConfigSyncPacket", host.Hub.Log);
            Assert.Contains("client->server sprintmomentum:cfgsync ConfigHello", host.Hub.Log);

            // A table that differs from the server's replaces the client's: its stone values, and the default for what it leaves out.
            var pkt = new SprintMomentum.Networking.ConfigSyncPacket { Default = new SprintMomentum.Networking.SurfaceTausDto { WalkUp = 7 } };
            // Materials is indexed by the enum's integer value.
            pkt.Materials[(int)EnumBlockMaterial.Stone] = new SprintMomentum.Networking.SurfaceTausDto { WalkUp = 42, TurnStrength = 0.5 };
            host.Hub.ServerChannels["sprintmomentum:cfgsync"].SendPacket(pkt, bob);
            Assert.Equal((42, 0.5), (MaterialMomentumConfig.Get(EnumBlockMaterial.Stone).WalkUp, MaterialMomentumConfig.Get(EnumBlockMaterial.Stone).TurnStrength));
            // The packet has no wood entry, so wood reads the packet's default WalkUp of 7.
            Assert.Equal(7, MaterialMomentumConfig.Get(EnumBlockMaterial.Wood).WalkUp);
        }

        [Fact]
        public void ClientPlayerWalkAndSprintEaseSoftly()
        {
            host = TestHost.Start(typeof(SprintEMomentumModSystem), "080_SprintMomentum");
            host.Join("Bob");
            var anims = new AnimationManager();
            // Initialised with the client's own player entity, the one whose animations the mod
            // changes.
            anims.Init(host.Client, host.Client.WorldImpl.Player.Entity);

            var walk = new AnimationMetaData { Code = "walk" };
            var idle = new AnimationMetaData { Code = "idle" };
            anims.StartAnimation(walk);
            anims.StartAnimation(idle);

            // Walk eases in at 0.5 and out at 3, while idle keeps 10 and 10, so only walk is
            // softened.
            Assert.Equal((0.5f, 3f), (walk.EaseInSpeed, walk.EaseOutSpeed));
            Assert.Equal((10f, 10f), (idle.EaseInSpeed, idle.EaseOutSpeed));
        }
    }
}
