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
        class P029FireEntity : BlockEntity { }

        static readonly BlockPos Log = new BlockPos(512000, 120, 512002);

        static GameHost Start()
        {
            var host = TestHost.Start(typeof(FirestarterServer), "029_Packets", h =>
            {
                h.Server.RegisterBlockEntityClass("P029Fire", typeof(P029FireEntity));
                h.Server.RegisterBlockEntityBehaviorClass("Burning", typeof(BEBehaviorBurning));
                foreach (var api in new CoreAPIBase[] { h.Server, h.Client })
                {
                    var w = api.WorldImpl;
                    w.AddBlock(new Block { Code = new AssetLocation("game:log-oak"), CombustibleProps = new CombustibleProperties { BurnDuration = 10 } });
                    w.AddBlock(new Block { Code = new AssetLocation("game:fire"), EntityClass = "P029Fire", BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Burning" } } });
                    w.AddBlock(new Block { Code = new AssetLocation("game:torch-basic-lit-up") });
                    w.AddBlock(new Block { Code = new AssetLocation("game:torch-basic-extinct-up") });
                    foreach (var code in new[] { "flint", "ingot-steel", "bow-crude", "firestarter", "clearquartz" }) w.AddItem(new Item { Code = new AssetLocation("game", code) });
                }
            });
            host.Join("P");
            host.Server.WorldImpl.BlockAccessorImpl.SetBlock(1, Log);
            host.Client.WorldImpl.BlockAccessorImpl.SetBlock(1, Log);
            return host;
        }

        static ServerPlayer Player(GameHost host) => host.Server.WorldImpl.Players.OfType<ServerPlayer>().First();

        /// <summary>Puts the two stacks in the player's hands on both sides.</summary>
        static void Hold(GameHost host, string right, string left)
        {
            foreach (var (api, player) in new (CoreAPIBase, IPlayer)[] { (host.Server, Player(host)), (host.Client, host.Client.WorldImpl.Player) })
            {
                CollectibleObject Get(string code) => (CollectibleObject)api.WorldImpl.GetItem(new AssetLocation("game", code)) ?? api.WorldImpl.GetBlock(new AssetLocation("game", code));
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Get(right));
                player.Entity.LeftHandItemSlot = new DummySlot(left == null ? null : new ItemStack(Get(left)));
            }
        }

        static MouseEvent RightClick(GameHost host)
        {
            ((ClientPlayer)host.Client.WorldImpl.Player).CurrentBlockSelection = new BlockSelection { Position = Log.Copy(), Face = BlockFacing.UP };
            var e = new MouseEvent { Button = EnumMouseButton.Right };
            host.Client.EventImpl.TriggerMouseDown(e);
            return e;
        }

        /// <summary>Stands in for the 2 s System.Timers hold timer: it is stopped and its Elapsed handler run now.</summary>
        static void FinishHold(object handler)
        {
            var timerField = handler.GetType().GetField("holdTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            var timer = (System.Timers.Timer)timerField.GetValue(handler);
            Assert.NotNull(timer);
            timer.Stop();
            handler.GetType().GetMethod("OnHoldComplete", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(handler, new object[] { null, null });
        }

        static object Handler(GameHost host, string field)
        {
            var client = host.Client.ModLoaderImpl.GetModSystem<FirestarterClient>();
            return typeof(FirestarterClient).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        }

        [Fact]
        public void P029FlintAndSteelHoldLightsTheLog()
        {
            using var host = Start();
            Hold(host, "flint", "ingot-steel");
            Assert.True(RightClick(host).Handled);
            FinishHold(Handler(host, "flintAndSteelHandler"));

            var firePos = Log.AddCopy(BlockFacing.NORTH);
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(firePos).Code.Path);
            var burning = host.Server.World.BlockAccessor.GetBlockEntity(firePos).GetBehavior<BEBehaviorBurning>();
            Assert.Equal(Player(host).PlayerUID, burning.StartedByPlayerUid);
            Assert.Equal(Log, burning.FuelPos);
        }

        [Fact]
        public void P029FlintAndSteelRefusesInTheRain()
        {
            using var host = Start();
            host.Client.WorldImpl.BlockAccessorImpl.Climate.Rainfall = 1f;
            Hold(host, "flint", "ingot-steel");
            RightClick(host);
            Assert.Null(Handler(host, "flintAndSteelHandler").GetType().GetField("holdTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Handler(host, "flintAndSteelHandler")));
        }

        [Fact]
        public void P029BowDrillWearsTheFirestarter()
        {
            using var host = Start();
            Hold(host, "bow-crude", "firestarter");
            ((ICoreClientAPI)host.Client).Network.GetChannel("firestarter").SendPacket(new SetFirePacket { PosX = Log.X, PosY = Log.Y, PosZ = Log.Z });
            Assert.Equal(19, Player(host).Entity.LeftHandItemSlot.Itemstack.Attributes.GetInt("durability"));
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(BlockFacing.NORTH)).Code.Path);
        }

        [Fact]
        public void P029ArmAnimationReachesEveryClient()
        {
            using var host = Start();
            var client = host.Client.ModLoaderImpl.GetModSystem<FirestarterClient>();
            var me = host.Client.WorldImpl.Player;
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
            player.InventoryManager.GetOwnInventory("backpack")[0].Itemstack = new ItemStack(lit, 3);
            host.Tick(300);
            Assert.Equal("torch-basic-lit-up", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
            Assert.Equal("torch-basic-extinct-up", player.InventoryManager.GetOwnInventory("backpack")[0].Itemstack.Collectible.Code.Path);

            host.Server.WorldImpl.BlockAccessorImpl.WindSpeed.Set(1, 0, 0);
            host.Tick(300);
            Assert.Equal("torch-basic-extinct-up", player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void P029ConfigFilesAreWrittenAndSentToTheClient()
        {
            using var host = Start();
            var dir = Path.Combine(host.DataPath, "ModConfig", "Firestarter");
            foreach (var file in new[] { "FirestartersModConfig.json", "FlintAndSteelConfig.json", "BowDrillConfig.json", "QuartzFirestarterConfig.json", "SpyglassFirestarterConfig.json", "TorchFirestarterConfig.json", "VanillaFirestarterConfig.json", "MiscellaneousConfig.json" })
                Assert.True(File.Exists(Path.Combine(dir, file)), file);
            Assert.NotNull(typeof(FirestarterClient).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Client.ModLoaderImpl.GetModSystem<FirestarterClient>()));
        }

        [Fact]
        public void P029QuartzFocusesSunOnlyInItsHours()
        {
            using var host = Start();
            Hold(host, "clearquartz", null);
            var calendar = host.Client.WorldImpl.CalendarImpl;
            calendar.TotalHoursValue = calendar.TotalHoursValue - calendar.HourOfDay + 22;
            Assert.False(RightClick(host).Handled);

            calendar.TotalHoursValue = calendar.TotalHoursValue - calendar.HourOfDay + 12;
            Assert.True(RightClick(host).Handled);
            FinishHold(Handler(host, "quartzHandler"));
            Assert.Equal("fire", host.Server.World.BlockAccessor.GetBlock(Log.AddCopy(BlockFacing.NORTH)).Code.Path);
        }

        [Fact]
        public void P029VanillaFirestarterClickIsCancelledInTheRain()
        {
            using var host = Start();
            Hold(host, "firestarter", null);
            Assert.False(RightClick(host).Handled);
            host.Client.WorldImpl.BlockAccessorImpl.Climate.Rainfall = 1f;
            Assert.True(RightClick(host).Handled);
        }
    }
}
