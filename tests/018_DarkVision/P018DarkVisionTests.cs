/*
 * Checks a dark vision feature on the client. The player's eye adaptation level rises over time in
 * darkness. A held light caps it, a lit block in view stops it, and the open sky keeps it at zero.
 * The minimum brightness, which is the adaptation times the maximum brightness, is sent to chosen
 * shader passes. The glow texture bound in the "findbright" pass is captured and passed on to
 * post-process programs, and shader patch files rewrite named shaders once. Other tests cover the
 * YAML config being written, migrated, reloaded and taken from the server, player stats overriding
 * the maximum brightness, a backpack lantern counting as a light, and debug commands.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DarkVision;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Xunit;

namespace Tests.P018
{
    public class P018DarkVisionTests
    {
        /// <summary>
        /// The optional callback runs before the host starts, which lets a test place config files,
        /// assets or mods there first.
        /// </summary>
        static GameHost Start(Action<GameHost> beforeStart = null) => TestHost.Start(typeof(DarkVisionMod), "018_DarkVision", beforeStart);

        /// <summary>
        /// The config path is fixed under GamePaths.ModConfig, so each host started in a test reads
        /// the file the previous one left.
        /// </summary>
        static string ConfigFile => Path.Combine(GamePaths.ModConfig, "darkvision.yaml");

        /// <summary>Alice joins and stands at 100,50,100 looking north; walled in by rock no light reaches her.</summary>
        static void Setup(GameHost host, bool walled = true)
        {
            host.FrameMs = 100;
            host.Join("Alice");
            host.Client.WorldImpl.Player.Entity.Pos.SetPos(100.5, 50, 100.5);
            if (!walled) return;
            var rock = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
            // This fills a 3 by 4 by 3 box, x and z from 99 to 101 and y from 49 to 52, with rock.
            // It leaves only x=100, z=100 at y 50 and 51 open, a two-high cell with a floor and a
            // ceiling around Alice's feet at y 50.
            for (int x = 99; x <= 101; x++) for (int y = 49; y <= 52; y++) for (int z = 99; z <= 101; z++)
                if (x != 100 || z != 100 || y == 49 || y == 52) host.Client.World.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(x, y, z));
        }

        static DarkVisionAPI Api(GameHost host) => host.Client.ModLoader.GetModSystem<DarkVisionAPI>();

        /// <summary>
        /// The new program has only its pass name set, so calling Use shows exactly which uniforms
        /// the feature adds for that pass.
        /// </summary>
        static ShaderProgramBase Pass(GameHost host, string passName)
        {
            var prog = (ShaderProgramBase)host.Client.ShaderImpl.NewShaderProgram();
            prog.PassName = passName;
            return prog;
        }

        static ShaderProgramBase Program(GameHost host, string name) => (ShaderProgramBase)host.Client.ShaderImpl.Programs[name];

        /// <summary>
        /// A non-zero LightHsv makes the block a light source when it is held or carried.
        /// </summary>
        static ItemStack Lit(GameHost host, string code) => new ItemStack(host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation(code), LightHsv = new byte[] { 4, 2, 14 } }));

        [Fact]
        public void InTheDarkTheEyesAdaptOverTimeAndTheMinimumBrightnessReachesTheShaders()
        {
            using var host = Start();
            Setup(host);
            host.Tick(5000);
            float early = Api(host).GetAdaptationLevel();
            host.Tick(15000);
            float adapted = Api(host).GetAdaptationLevel();

            // Ramp mode: 60 % within 15 s, then slowly on to full.
            Assert.InRange(early, 0.15f, 0.25f);
            Assert.InRange(adapted, 0.6f, 0.7f);
            // Here 0.25 is the maximum brightness factor. The stats test shows this factor
            // becoming 0.5 when the maximum brightness is set to 0.5.
            Assert.Equal(adapted * 0.25f, Api(host).GetCurrentMinUnlitBright(), 3);

            var chunks = Pass(host, "chunkopaque");
            chunks.Use();
            // The chunk pass gets the smoothed minimum brightness, not the current one.
            Assert.Equal(Api(host).GetSmoothedMinUnlitBright(), (float)chunks.Uniforms["minUnlitBright"]);
            Assert.True((float)chunks.Uniforms["minUnlitBright"] > 0.1f);
        }

        [Fact]
        public void UnderTheOpenSkyOrWithATorchInHandTheEyesStayLittleAdapted()
        {
            using (var host = Start())
            {
                Setup(host, walled: false);
                host.Tick(20000);
                // Unwalled, the player is under the open sky and adaptation stays at exactly 0
                // even after 20 seconds.
                Assert.Equal(0f, Api(host).GetAdaptationLevel());
            }
            using (var host = Start())
            {
                Setup(host);
                host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = Lit(host, "game:torch-basic-lit-up");
                host.Tick(25000);
                // A held light caps the adaptation at light-source-adaptation-cap.
                Assert.Equal(0.3f, Api(host).GetAdaptationLevel(), 3);
            }
        }

        [Fact]
        public void ALampInViewKeepsTheEyesFromAdaptingUntilThePlayerTurnsAway()
        {
            using var host = Start();
            Setup(host);
            // Through an opening in the east wall, a lamp lights the end of a short walled tunnel.
            var ba = host.Client.WorldImpl.BlockAccessorImpl;
            // The rock id is read back from the cell's ceiling, so the tunnel uses the same block
            // that Setup registered.
            int rock = ba.GetBlockId(new BlockPos(100, 52, 100));
            for (int x = 101; x <= 103; x++) for (int y = 49; y <= 52; y++) for (int z = 99; z <= 101; z++)
            {
                var pos = new BlockPos(x, y, z);
                // `y is 50 or 51` is a single pattern, so air goes only at x 101 and 102, z 100, y
                // 50 to 51. That opens the cell's east wall into a tunnel closed at x 103.
                bool tunnel = x < 103 && z == 100 && y is 50 or 51;
                ba.SetBlock(tunnel ? 0 : rock, pos);
                // Only the tunnel's far end, at x 102, gets a block light level of 14.
                if (tunnel && x == 102) ba.BlockLight[pos] = 14;
            }
            var alice = host.Client.WorldImpl.Player.Entity;
            // A yaw of -π/2 points Alice down the tunnel at the lit end, and a yaw of 0 turns her
            // away.
            alice.Pos.Yaw = -GameMath.PIHALF;
            host.Tick(20000);
            float facingTheLamp = Api(host).GetAdaptationLevel();
            alice.Pos.Yaw = 0;
            host.Tick(20000);

            Assert.Equal(0f, facingTheLamp);
            // After she turns away, 20 seconds of dark reach the same 0.6 to 0.7 range as the
            // plain walled cell.
            Assert.InRange(Api(host).GetAdaptationLevel(), 0.6f, 0.7f);
        }

        [Fact]
        public void UniformsGoOnlyToTheAllowedPassesAndTheGlowTextureIsTakenFromFindbright()
        {
            using var host = Start();
            var gui = Pass(host, "gui");
            gui.Use();
            // The gui pass is not among the passes that get uniforms, while EntityAnimated does
            // get desaturationStrength.
            Assert.False(gui.Uniforms.ContainsKey("minUnlitBright"));
            var entities = Pass(host, "EntityAnimated");
            entities.Use();
            Assert.True(entities.Uniforms.ContainsKey("desaturationStrength"));

            var findbright = Pass(host, "findbright");
            findbright.Use();
            findbright.BindTexture2D("glowTex", 4711, 1);
            findbright.Stop();
            gui.Use();
            // Texture 99 bound in the gui pass must not replace the id that was captured from the
            // findbright pass.
            gui.BindTexture2D("glowTex", 99, 1);
            Assert.Equal(4711, DarkVisionMod.CapturedGlowTexId);
        }

        [Fact]
        public void ShaderPatchFilesRewriteTheNamedShaderOnceWhenItLoads()
        {
            // The patch targets chunkopaque.fsh and inserts its content line just before the
            // literal text "void main".
            const string patch = "@@target chunkopaque.fsh\n@@patch declare\nop: insert_before\nmatch: literal\n@@pattern\nvoid main\n@@content\nuniform float minUnlitBright;\n@@end\n";
            using var host = Start(h => h.Server.AssetsImpl.Add(new AssetLocation("darkvision:config/shaderpatches/minbright.txt"), Encoding.UTF8.GetBytes(patch)));
            var program = new ShaderProgram
            {
                PassName = "chunkopaque",
                VertexShader = new ShaderAPI.Shader { Type = EnumShaderType.VertexShader, Code = "void main() { }" },
                FragmentShader = new ShaderAPI.Shader { Type = EnumShaderType.FragmentShader, Code = "out vec4 c;\nvoid main() { }" },
            };

            Assert.True(ShaderRegistry.LoadShaderProgram(program));
            // Loading the same program a second time must not insert the patch again.
            ShaderRegistry.LoadShaderProgram(program);

            string code = program.FragmentShader.Code;
            Assert.StartsWith("out vec4 c;\nuniform float minUnlitBright;\nvoid main() { }", code);
            // Splitting on the inserted line and skipping the first piece leaves exactly one
            // piece, so the line occurs once. The marker comment checked next records that the
            // patch was applied.
            Assert.Single(code.Split("uniform float minUnlitBright;").Skip(1));
            Assert.Contains("//DARKVISION_PATCHED:chunkopaque.fsh", code);
            // The patch targets only the fragment shader file, so the vertex shader stays
            // untouched.
            Assert.DoesNotContain("DARKVISION", program.VertexShader.Code);
        }

        [Fact]
        public void ThePostProcessPassesGetTheSceneTheExposureAndTheStreaksOfTheGlow()
        {
            using var host = Start();
            Setup(host);
            host.Tick(10000);
            var desat = Program(host, "darkvision_desat");
            // The desaturation program samples color texture 0 of the primary framebuffer as its
            // scene.
            Assert.Equal(host.Client.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], desat.Textures["primaryScene"]);
            Assert.Equal(1f, desat.Uniforms["exposureMult"]);
            // Ten seconds of darkness give an exposure lag above 0.1 while the exposure multiplier
            // stays at 1.
            Assert.True((float)desat.Uniforms["exposureLag"] > 0.1f);

            try
            {
                // A forced lag replaces the computed one until it is cleared. The finally block
                // clears it even when an assert fails.
                Api(host).SetForcedLag(0.75f);
                var findbright = Pass(host, "findbright");
                findbright.Use();
                findbright.BindTexture2D("glowTex", 4242, 0);
                findbright.Stop();
                host.Tick(100);
                Assert.Equal(0.75f, desat.Uniforms["exposureLag"]);
                // The glow texture id from findbright, 4242 here, is the one the streaks blur
                // program receives.
                Assert.Equal(4242, Program(host, "darkvision_streaksblur").Textures["glowTex"]);
                Assert.Equal(1f, Program(host, "darkvision_streaks").Uniforms["streaksIntensity"]);
            }
            finally { Api(host).ClearForcedLag(); }
        }

        [Fact]
        public void PlayerStatsOverrideTheMaximumBrightness()
        {
            using var host = Start();
            Setup(host);
            host.Tick(1000);
            // The max-brightness stat, set under the "race" code, overrides the config value. It
            // then replaces the 0.25 factor in the minimum brightness with 0.5.
            host.Client.WorldImpl.Player.Entity.Stats.Set(StatsManager.STAT_MAX_BRIGHTNESS, "race", 0.5f);
            host.Tick(10000);
            Assert.Equal(0.5f, DarkVisionMod.MaxBrightnessValue);
            Assert.Equal(Api(host).GetAdaptationLevel() * 0.5f, Api(host).GetCurrentMinUnlitBright(), 3);
        }

        [Fact]
        public void TheDefaultConfigIsWrittenAnOldOneMigratedAndAnEditedOneReloaded()
        {
            using (var host = Start())
            {
                // With no file present, the first start writes the default config, which begins
                // with "version: 6".
                Assert.StartsWith("version: 6", File.ReadAllText(ConfigFile));
            }
            // This older file has no version line and uses the key "exposure-mult". Migration adds
            // version 6, renames the key to "exposure-multiplier" and keeps max-brightness at 0.4.
            using (var host = Start(h => { Directory.CreateDirectory(GamePaths.ModConfig); File.WriteAllText(ConfigFile, "exposure-mult: 1.5\nmax-brightness: 0.4\n"); }))
            {
                string migrated = File.ReadAllText(ConfigFile);
                Assert.Contains("version: 6", migrated);
                Assert.Contains("exposure-multiplier: 1.5", migrated);
                Setup(host);
                host.Tick(1000);
                Assert.Equal(1.5f, DarkVisionMod.ExposureMultiplier);
                Assert.Equal(0.4f, DarkVisionMod.MaxBrightnessValue);

                File.WriteAllText(ConfigFile, migrated.Replace("max-brightness: 0.4", "max-brightness: 0.6"));
                // The write time is moved a minute ahead so the reload check sees a newer file.
                // The three-second tick then lets the 0.6 value be read.
                File.SetLastWriteTime(ConfigFile, DateTime.Now.AddMinutes(1));
                host.Tick(3000);
                Assert.Equal(0.6f, DarkVisionMod.MaxBrightnessValue);
            }
            // A minimum brightness level at its top value of 32 still keeps the rest of the file,
            // as the server reads it and as a singleplayer client does.
            foreach (bool singleplayer in new[] { false, true })
            using (var host = Start(h => { Directory.CreateDirectory(GamePaths.ModConfig); File.WriteAllText(ConfigFile, "version: 6\nmin-brightness-level: 32\nmax-brightness: 0.4\n"); }))
            {
                // Each pass runs the same file once as a client of a server and once in
                // singleplayer.
                host.Client.IsSinglePlayer = singleplayer;
                Setup(host);
                host.Tick(1000);
                Assert.Equal(0.4f, DarkVisionMod.MaxBrightnessValue);
            }
        }

        [Fact]
        public void TheServersEnforcedConfigIsUsedByClientsButNotInSingleplayer()
        {
            foreach (bool singleplayer in new[] { false, true })
            {
                using var host = Start(h => { Directory.CreateDirectory(GamePaths.ModConfig); File.WriteAllText(ConfigFile, "version: 6\nmax-brightness: 0.5\nenforce-server-config: true\n"); });
                // The client's own file now says otherwise, unnoticed by either side's reload check.
                var written = File.GetLastWriteTime(ConfigFile);
                File.WriteAllText(ConfigFile, "version: 6\nmax-brightness: 0.1\nenforce-server-config: true\n");
                // The old write time is restored, so the edit to 0.1 does not look like a change.
                File.SetLastWriteTime(ConfigFile, written);
                host.Client.IsSinglePlayer = singleplayer;
                Setup(host);
                host.Tick(1000);
                // Joining, the client gets the server's config: it keeps it, or in singleplayer reads its own file anew.
                Assert.Equal(singleplayer ? 0.1f : 0.5f, DarkVisionMod.MaxBrightnessValue);
            }
        }

        [Fact]
        public void ALitLanternInTheUsefulStuffBackpackCountsAsALight()
        {
            // The mod id "usefulstuff17" is added to the client's mod list before startup, which
            // is when the backpack contents start to count.
            using var host = Start(h => h.Client.ModLoaderImpl.ModList.Add(new Mod { Info = new ModInfo { ModID = "usefulstuff17" } }));
            Setup(host);
            // The bags in the first slots, their contents after them.
            var player = host.Client.WorldImpl.Player;
            var backpack = new InventoryGeneric(8, "backpack", player.PlayerUID, host.Client);
            // The backpack is registered under "backpack-" plus the player's UID. The bag sits in
            // slot 0 and the lit lantern in slot 4.
            player.InventoryManager.Inventories["backpack-" + player.PlayerUID] = backpack;
            backpack[0].Itemstack = new ItemStack(host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("usefulstuff17:backpack-leather") }));
            backpack[4].Itemstack = Lit(host, "usefulstuff17:lantern-iron");
            host.Tick(25000);
            // A lantern in the backpack caps adaptation at 0.3, the same cap as a torch held in
            // hand.
            Assert.Equal(0.3f, Api(host).GetAdaptationLevel(), 3);
        }

        [Fact]
        public void DebugCommandsToggleTheirDisplays()
        {
            using var host = Start();
            Setup(host);
            host.RunLine(".dvdebug");
            host.RunLine(".dvdynamic");
            host.RunLine(".dvdebug");
            // The first ".dvdebug" turns logging on and the second turns it off, with ".dvdynamic"
            // enabling particles in between. The last three chat lines must appear in that order.
            Assert.Equal(new[] { "Debug logging enabled (raycast / blockpos + dyn lights)", "Dynamic light debug particles enabled", "Debug logging disabled" }, host.Client.ChatLines.TakeLast(3));
        }
    }
}
