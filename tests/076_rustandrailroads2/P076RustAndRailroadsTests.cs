using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using rustandrailroads2;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.Common;
using Xunit;

namespace Tests.P076
{
    public class P076RustAndRailroadsTests
    {
        static readonly BlockPos A = new BlockPos(512000, 110, 512000);
        static readonly BlockPos B = new BlockPos(512008, 110, 512000);

        static GameHost Start() => TestHost.Start(typeof(rustandrailroads2ModSystem), "076_rustandrailroads2", h =>
        {
            var world = h.Server.WorldImpl;
            world.AddBlock(new BlockPlatform { Code = new AssetLocation("rustandrailroads2:platform"), EntityClass = "BEPlatform", Attributes = new JsonObject(JObject.Parse("{gauge:'standard'}")) });
            world.AddItem(new ItemBlueprint { Code = new AssetLocation("rustandrailroads2:blueprint") });
            world.AddItem(new ItemTestCart { Code = new AssetLocation("rustandrailroads2:testcartitem") });
            world.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("rustandrailroads2:testcart"), Class = "EntityPushCart", Attributes = new JsonObject(JObject.Parse("{speed:0.1}")) });
        });

        static T Get<T>(GameHost host, string code) where T : CollectibleObject
            => (T)host.Server.World.Collectibles.First(c => c.Code.ToString() == code);

        static BEPlatform Place(GameHost host, BlockPos pos)
        {
            host.Server.World.BlockAccessor.SetBlock(Get<Block>(host, "rustandrailroads2:platform").BlockId, pos);
            return (BEPlatform)host.Server.World.BlockAccessor.GetBlockEntity(pos);
        }

        /// <summary>Two nodes linked with the held platform: left click on A stores it, right click on B links.</summary>
        static (BEPlatform a, BEPlatform b) Linked(GameHost host, IPlayer player)
        {
            var a = Place(host, A);
            var b = Place(host, B);
            var block = Get<BlockPlatform>(host, "rustandrailroads2:platform");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(block, 4);
            var handling = EnumHandHandling.NotHandled;
            block.OnHeldAttackStart(slot, player.Entity, new BlockSelection { Position = A }, null, ref handling);
            block.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = B }, null, true, ref handling);
            return (a, b);
        }

        [Fact]
        public void PlatformHeldLinksTwoNodesAndTheTrackRunsBetweenThem()
        {
            using var host = Start();
            var player = host.Join("P076");
            var (a, b) = Linked(host, player);

            Assert.Contains(B, a.ConnectedNodes);
            Assert.Contains(A, b.ConnectedNodes);
            Assert.Equal(8, a.GetDistanceTo(B));
            Assert.Equal(new Vec3d(512004, 110, 512000), a.GetPosition(0.5, B));
            Assert.Equal(B, player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey));

            host.Server.World.BlockAccessor.SetBlock(0, B);
            Assert.Empty(a.ConnectedNodes);
        }

        [Fact]
        public void NodesTooFarApartOrOfAnotherGaugeDoNotLink()
        {
            using var host = Start();
            var a = Place(host, A);
            Place(host, A.AddCopy(500, 0, 0));
            Assert.False(a.AddLink(A.AddCopy(500, 0, 0)));
            Assert.False(a.OkayToLink(B, "narrow"));
            Assert.Empty(a.ConnectedNodes);
        }

        [Fact]
        public void SignalsFollowTrainsAndTheWrenchAndReachTheirListeners()
        {
            using var host = Start();
            var (a, _) = Linked(host, host.Join("P076"));
            var listener = new P076SignalListener();
            a.AddListener(listener);
            Assert.True(listener.Last);

            a.EnteringNode(null);
            Assert.False(a.IsSignalClear());
            Assert.Equal((BEPlatform.BusySignalKey, true), (listener.Signal, listener.Last));
            a.ExitingNode(null);
            Assert.True(a.IsSignalClear());

            a.WrenchHit();
            Assert.False(a.IsSignalClear());
            Assert.False(listener.States[BEPlatform.EmptySignalKey]);
        }

        [Fact]
        public void NodePacketsRenameAndClearTheWholeNetworksSignals()
        {
            using var host = Start();
            var player = host.Join("P076");
            var (a, b) = Linked(host, player);
            b.WrenchHit();

            a.OnReceivedClientPacket(player, (int)BEPlatform.enPackets.NAME, SerializerUtil.Serialize("North Station"));
            a.OnReceivedClientPacket(player, (int)BEPlatform.enPackets.CLEARSIGNALS, null);

            Assert.Equal("North Station", a.Name);
            Assert.True(b.IsSignalClear());
            Assert.Contains("2 nodes' signals reset", ((ServerPlayer)player).Messages);
        }

        [Fact]
        public void BlueprintStoresThePositionAboveTheClickedBlock()
        {
            using var host = Start();
            var player = host.Join("P076");
            var blueprint = Get<ItemBlueprint>(host, "rustandrailroads2:blueprint");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(blueprint);
            var handling = EnumHandHandling.NotHandled;

            blueprint.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = A }, null, true, ref handling);

            var info = new StringBuilder();
            blueprint.GetHeldItemInfo(slot, info, host.Server.World, false);
            Assert.Contains("Linked to: ", info.ToString());
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
        }

        [Fact]
        public void TestCartItemSpawnsACartOnTheClickedFace()
        {
            using var host = Start();
            var player = host.Join("P076");
            var item = Get<ItemTestCart>(host, "rustandrailroads2:testcartitem");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(item, 2);
            var handling = EnumHandHandling.NotHandled;

            item.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = A, Face = BlockFacing.UP }, null, true, ref handling);

            var cart = Assert.Single(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityPushCart>());
            Assert.Equal(new Vec3d(512000.5, 111, 512000.5), cart.ServerPos.XYZ);
            Assert.Equal(1, slot.StackSize);
        }
    }

    public class P076SignalListener : ISignalReceiver
    {
        public string Signal;
        public bool Last;
        public readonly System.Collections.Generic.Dictionary<string, bool> States = new System.Collections.Generic.Dictionary<string, bool>();
        public void ReceiveSignal(string signal, bool state) { Signal = signal; Last = state; States[signal] = state; }
        public void ReceiveBlockPos(BlockPos forpos) { }
    }
}
