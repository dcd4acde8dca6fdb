/*
 * Tests for the firestarter mod's client and server parts on a two-sided test host, driven through
 * real mouse events, held items, climate, calendar and config files. Start registers a log, a fire
 * block with a burning behaviour, two torch states and six items on both worlds, joins one player
 * and puts a log block on both sides. Each test arranges the hands and weather with Hold and
 * AtHour, right-clicks the log with RightClick, and then completes the private hold timer of one
 * of the FirestarterClient handlers. The fire then shows up on the server at the log's north face.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Packets;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P029
{
    public class P029FirestarterTests
    {
        /// <summary>
        /// An empty block entity class, so the fire block has an entity that can carry the Burning
        /// behaviour.
        /// </summary>
        class P029FireEntity : BlockEntity { }

        /// <summary>
        /// The one target block. RightClick aims at its centre, and the fire is expected at its
        /// north neighbour.
        /// </summary>
        static readonly BlockPos Log = new BlockPos(512000, 120, 512002);

        /// <summary>
        /// The optional callback runs inside host start-up, ahead of the block and item
        /// registrations, so tests can write config files before the mods read them.
        /// </summary>
        static GameHost Start(Action<GameHost> before = null)
        {
            var host = TestHost.Start(typeof(FirestarterServer), "029_Packets", h =>
            {
                before?.Invoke(h);
                h.Server.RegisterBlockEntityClass("P029Fire", typeof(P029FireEntity));
                h.Server.RegisterBlockEntityBehaviorClass("Burning", typeof(BEBehaviorBurning));
                // The same block and item definitions go into both the server and the client
                // world, so codes looked up on either side resolve.
                foreach (var api in new CoreAPIBase[] { h.Server, h.Client })
                {
                    var w = api.WorldImpl;
                    // Only the log has CombustibleProps, which makes it the one block the fire
                    // starters treat as fuel.
                    w.AddBlock(new Block { Code = new AssetLocation("game:log-oak"), CombustibleProps = new CombustibleProperties { BurnDuration = 10 } });
                    w.AddBlock(new Block { Code = new AssetLocation("game:fire"), EntityClass = "P029Fire", BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Burning" } } });
                    w.AddBlock(new Block { Code = new AssetLocation("game:torch-basic-lit-up") });
                    w.AddBlock(new Block { Code = new AssetLocation("game:torch-basic-extinct-up") });
                    foreach (var code in new[] { "flint", "ingot-steel", "bow-crude", "firestarter", "clearquartz", "spyglass-crude" }) w.AddItem(new Item { Code = new AssetLocation("game", code) });
                }
            });
            host.Join("P");
            // The log is set on both worlds: the client-side handlers check the block they aim at,
            // and the server places the fire.
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(1, Log);
            host.Client.WorldImpl.BlockAccessorImpl.SetBlock(1, Log);
            return host;
        }

        /// <summary>
        /// Returns the server-side copy of the joined player. Tests read it for the UID, the
        /// inventory and the state of the left-hand slot.
        /// </summary>
        static ServerPlayer Player(GameHost host) => host.Server.WorldImpl.Players.OfType<ServerPlayer>().First();

        /// <summary>Puts the two stacks in the player's hands on both sides.</summary>
        static void Hold(GameHost host, string right, string left)
        {
            // Runs once for each side, pairing the server player with the server API and the
            // client player with the client API.
            foreach (var (api, player) in new (CoreAPIBase, IPlayer)[] { (host.Server, Player(host)), (host.Client, host.Client.WorldImpl.Player) })
            {
                // Looks the code up as an item first and falls back to a block, so a torch, which
                // is only a block, can also be held.
                CollectibleObject Get(string code) => (CollectibleObject)api.WorldImpl.GetItem(new AssetLocation("game", code)) ?? api.WorldImpl.GetBlock(new AssetLocation("game", code));
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get(right));
                // A null left code gives a DummySlot with no stack, which leaves the off hand
                // empty.
                player.Entity.LeftHandItemSlot = new DummySlot(left == null ? null : new ItemStack(Get(left)));
            }
        }

        static void AtHour(GameHost host, float hour)
        {
            // The server's clock, which the client's follows each frame.
            var calendar = host.Server.WorldImpl.CalendarImpl;
            // Moves to the given hour of the current day. For example, a total of 100.5 hours with
            // HourOfDay 4.5 and hour 12 gives 108. An earlier hour moves time back.
            calendar.TotalHoursValue = calendar.TotalHoursValue - calendar.HourOfDay + hour;
        }

        static MouseEvent RightClick(GameHost host)
        {
            // From where it stands, the player looks at the log two blocks ahead.
            var me = host.Client.WorldImpl.Player.Entity;
            // Aims from the client player's eye, which is its position plus LocalEyePos, at the
            // centre of the log.
            TestHost.Aim(host, Log.ToCenter(), me.Pos.XYZ.Add(me.LocalEyePos));
            var e = new MouseEvent { Button = EnumMouseButton.Right };
            host.Client.EventImpl.TriggerMouseDown(e);
            // The event is returned so the caller can read Handled, which is true when a handler
            // took over the click.
            return e;
        }

        /// <summary>Stands in for the 2 s System.Timers hold timer: it is stopped and its Elapsed handler run now, with
        /// the timer as sender; the next client frame runs what the handler queued for the main thread.</summary>
        static void FinishHold(GameHost host, object handler)
        {
            // The field name and the method name must match the handler's private members, or the
            // lookups return null and the test fails.
            var timerField = handler.GetType().GetField("holdTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            var timer = (System.Timers.Timer)timerField.GetValue(handler);
            Assert.NotNull(timer);
            // The timer is stopped first so the real System.Timers timer stops raising Elapsed
            // after the manual completion.
            timer.Stop();
            var complete = handler.GetType().GetMethod("OnHoldComplete", BindingFlags.NonPublic | BindingFlags.Instance);
            // The bow drill's hold also names the player entity.
            complete.Invoke(handler, complete.GetParameters().Length == 2 ? new object[] { timer, null } : new object[] { timer, null, host.Client.WorldImpl.Player.Entity });
            // One client tick runs the work the handler queued for the main thread, such as
            // sending the packet to the server.
            host.Tick(1);
        }

        static object Handler(GameHost host, string field)
        {
            var client = host.Client.ModLoaderImpl.GetModSystem<FirestarterClient>();
            // Reads a private handler field from the client mod system. A null result means that
            // handler was never created.
            return typeof(FirestarterClient).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        }

        [Fact]
        public void P029FlintAndSteelHoldLightsTheLog()
        {
            using var host = Start();
            Hold(host, "flint", "ingot-steel");
            Assert.True(RightClick(host).Handled);
            FinishHold(host, Handler(host, "flintAndSteelHandler"));

            // The fire goes on the face next to the log's north side, and the assertions below
            // look there.
            var firePos = Log.AddCopy(BlockFacing.NORTH);
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(firePos).Code.Path);
            var burning = host.Server.World.BlockAccessor.GetBlockEntity(firePos).GetBehavior<BEBehaviorBurning>();
            // The burning behaviour keeps the UID of the lighting player and the fuel block's
            // position.
            Assert.Equal(Player(host).PlayerUID, burning.StartedByPlayerUid);
            Assert.Equal(Log, burning.FuelPos);
        }

        [Fact]
        public void P029FlintAndSteelRefusesInTheRain()
        {
            using var host = Start();
            // Rain is set on the client's climate because the handler checks the weather on the
            // client before a hold starts.
            host.Client.WorldImpl.BlockAccessorImpl.Climate.Rainfall = 1f;
            Hold(host, "flint", "ingot-steel");
            RightClick(host);
            // A null holdTimer means the hold never started, so no fire packet can follow.
            Assert.Null(Handler(host, "flintAndSteelHandler").GetType().GetField("holdTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Handler(host, "flintAndSteelHandler")));
        }

        [Fact]
        public void P029SneakingBowDrillHoldLightsTheLogAndWearsTheFirestarter()
        {
            using var host = Start();
            Hold(host, "bow-crude", "firestarter");
            var bowdrill = Handler(host, "bowdrillHandler");
            var holdTimer = bowdrill.GetType().GetField("holdTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            // Without sneaking, the click counts as handled, yet no hold timer exists.
            Assert.True(RightClick(host).Handled);
            // This shows that the bow drill starts its hold only while sneaking.
            Assert.Null(holdTimer.GetValue(bowdrill));

            host.Client.WorldImpl.Player.Entity.Controls.Sneak = true;
            RightClick(host);
            FinishHold(host, bowdrill);
            // After one completed hold, the firestarter in the server player's left hand has a
            // durability attribute of 19.
            Assert.Equal(19, Player(host).Entity.LeftHandItemSlot.Itemstack.Attributes.GetInt("durability"));
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(BlockFacing.NORTH)).Code.Path);
        }

        [Fact]
        public void P029ArmAnimationReachesEveryClient()
        {
            using var host = Start();
            var client = host.Client.ModLoaderImpl.GetModSystem<FirestarterClient>();
            var me = host.Client.WorldImpl.Player;
            // Sending the packet with true and then false switches the local player's animation on
            // and then off.
            client.SendAnimationPacket(me.PlayerUID, "startfire", true);
            Assert.True(me.Entity.AnimManager.IsAnimationActive("startfire"));
            client.SendAnimationPacket(me.PlayerUID, "startfire", false);
            Assert.False(me.Entity.AnimManager.IsAnimationActive("startfire"));
        }

        [Fact]
        public void P029WindBlowsOutTheHeldTorchAndTheBackpackOnesGoOut()
        {
            using var host = Start();
            var player = Player(host);
            var lit = host.Server.World.GetBlock(new AssetLocation("game:torch-basic-lit-up"));
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(lit);
            // Three lit torches go into the first backpack slot, next to the one lit torch in the
            // active hotbar slot.
            player.InventoryManager.GetOwnInventory("backpack")[0].Itemstack = new ItemStack(lit, 3);
            host.Tick(300);
            // After 300 ticks with no wind the held torch is still lit, while the backpack stack
            // has become extinct.
            Assert.Equal("torch-basic-lit-up", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
            Assert.Equal("torch-basic-extinct-up", player.InventoryManager.GetOwnInventory("backpack")[0].Itemstack.Collectible.Code.Path);

            // The server wind is set to a speed of 1 along X, after which another 300 ticks put
            // out the held torch as well.
            host.Server.WorldImpl.BlockAccessorImpl.WindSpeed.Set(1, 0, 0);
            host.Tick(300);
            Assert.Equal("torch-basic-extinct-up", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void P029ConfigFilesAreWrittenAndSentToTheClient()
        {
            using var host = Start();
            var dir = Path.Combine(host.DataPath, "ModConfig", "Firestarter");
            // Start-up writes all eight config files into the mod's own folder under ModConfig.
            foreach (var file in new[] { "FirestartersModConfig.json", "FlintAndSteelConfig.json", "BowDrillConfig.json", "QuartzFirestarterConfig.json", "SpyglassFirestarterConfig.json", "TorchFirestarterConfig.json", "VanillaFirestarterConfig.json", "MiscellaneousConfig.json" })
                Assert.True(File.Exists(Path.Combine(dir, file)), file);
            // A non-null client config shows that the settings reached the client.
            Assert.NotNull(typeof(FirestarterClient).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Client.ModLoaderImpl.GetModSystem<FirestarterClient>()));
        }

        [Fact]
        public void P029ABadlyEditedConfigFileIsKeptAndTheClientStillStarts()
        {
            // The text has a trailing comma and an extra closing brace, so it is not valid JSON.
            const string slip = "{ \"CheckRain\": false, }}";
            string dir = null;
            using var host = Start(h =>
            {
                dir = Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig", "Firestarter")).FullName;
                // Four of the config files get the broken text before the mods load.
                foreach (var file in new[] { "TorchFirestarterConfig.json", "VanillaFirestarterConfig.json", "QuartzFirestarterConfig.json", "SpyglassFirestarterConfig.json" })
                    File.WriteAllText(Path.Combine(dir, file), slip);
            });
            // The file must still hold the broken text after start-up, so it was not overwritten
            // with defaults.
            Assert.Equal(slip, File.ReadAllText(Path.Combine(dir, "TorchFirestarterConfig.json")));
            Assert.Equal(slip, File.ReadAllText(Path.Combine(dir, "VanillaFirestarterConfig.json")));
            // The spyglass handler still exists, which shows that client start-up went on despite
            // the broken files.
            Assert.NotNull(Handler(host, "spyglassHandler"));
        }

        [Fact]
        public void P029QuartzFocusesSunOnlyInItsHours()
        {
            using var host = Start();
            // A quartz packet from a hand that holds no quartz lights nothing.
            host.Client.NetworkImpl.GetChannel("firestarter").SendPacket(new SetFirePacket { PosX = Log.X, PosY = Log.Y, PosZ = Log.Z, IsQuartz = true });
            // Code?.Path lets a block without a code compare as null instead of throwing.
            Assert.NotEqual("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(BlockFacing.NORTH)).Code?.Path);

            Hold(host, "clearquartz", null);
            AtHour(host, 22);
            // At hour 22 the quartz click is not handled, so no hold starts.
            Assert.False(RightClick(host).Handled);

            AtHour(host, 12);
            // At hour 12 the same click is handled and starts the hold that FinishHold then
            // completes.
            Assert.True(RightClick(host).Handled);
            FinishHold(host, Handler(host, "quartzHandler"));
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(BlockFacing.NORTH)).Code.Path);
        }

        [Fact]
        public void P029VanillaFirestarterClickIsCancelledInTheRain()
        {
            using var host = Start();
            Hold(host, "firestarter", null);
            // In clear weather the vanilla firestarter click is left unhandled for the game to
            // process.
            Assert.False(RightClick(host).Handled);
            host.Client.WorldImpl.BlockAccessorImpl.Climate.Rainfall = 1f;
            // In rain the handler takes the click, which cancels the vanilla use.
            Assert.True(RightClick(host).Handled);
        }

        [Fact]
        public void P029BrokenFlintIsTakenOnTheServerAndLightsNothing()
        {
            using var host = Start(h =>
            {
                var dir = Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig", "Firestarter"));
                // A break chance of 100 percent is written before start-up, so every strike breaks
                // the flint.
                File.WriteAllText(Path.Combine(dir.FullName, "FlintAndSteelConfig.json"), "{ \"BreakChanceEnabled\": true, \"BreakChancePercentage\": 100 }");
            });
            // The player stands in a combustible block: the break packet carries the feet position.
            var feet = Player(host).Entity.Pos.AsBlockPos;
            // The feet block is set only on the server, and it is the position that the break
            // packet carries.
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(1, feet);
            Hold(host, "flint", "ingot-steel");
            RightClick(host);
            // Four hundred ticks give the break packet time to reach the server and its result
            // time to come back to the client.
            host.Tick(400);

            // The flint is gone from the active hotbar slot on both the client and the server.
            Assert.True(host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Empty);
            Assert.True(Player(host).InventoryManager.ActiveHotbarSlot.Empty);
            Assert.Null(Handler(host, "flintAndSteelHandler").GetType().GetField("holdTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Handler(host, "flintAndSteelHandler")));
            // No fire appears on any face of either the feet block or the log.
            foreach (var face in BlockFacing.ALLFACES)
            {
                Assert.NotEqual("fire", host.Server.World.BlockAccessor.GetBlock(feet.AddCopy(face)).Code?.Path);
                Assert.NotEqual("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(face)).Code?.Path);
            }
        }

        [Fact]
        public void P029SpyglassFocusesTheSunOnACombustibleBlockOnAClearDay()
        {
            using var host = Start();
            Hold(host, "spyglass-crude", null);
            AtHour(host, 12);
            // A cloud density of 0.8 blocks the spyglass even at noon.
            host.Client.AmbientImpl.BlendedCloudDensity = 0.8f;
            Assert.False(RightClick(host).Handled);

            // With no cloud, the same click is handled.
            host.Client.AmbientImpl.BlendedCloudDensity = 0;
            Assert.True(RightClick(host).Handled);
            FinishHold(host, Handler(host, "spyglassHandler"));
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(BlockFacing.NORTH)).Code.Path);

            // A block that neither ignites nor burns is no target.
            host.Client.WorldImpl.BlockAccessorImpl.SetBlock(host.Client.World.GetBlock(new AssetLocation("game:torch-basic-extinct-up")).BlockId, Log);
            Assert.False(RightClick(host).Handled);
        }

        [Fact]
        public void P029TorchLightingIsCancelledOnlyWhenSneakingInBadWeather()
        {
            using var host = Start();
            Hold(host, "torch-basic-lit-up", null);
            // Rain is set ahead of the first click, so only sneaking changes between the first two
            // clicks.
            host.Client.WorldImpl.BlockAccessorImpl.Climate.Rainfall = 1f;
            // Not sneaking at a combustible block is plain torch placement.
            Assert.False(RightClick(host).Handled);

            host.Client.WorldImpl.Player.Entity.Controls.Sneak = true;
            // Sneaking in rain cancels the torch use.
            Assert.True(RightClick(host).Handled);
            host.Client.WorldImpl.BlockAccessorImpl.Climate.Rainfall = 0f;
            // Sneaking in dry weather leaves the click unhandled again.
            Assert.False(RightClick(host).Handled);
        }
    }
}
