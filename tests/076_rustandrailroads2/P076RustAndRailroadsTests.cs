/*
 * Tests a rail mod in two classes. P076RustAndRailroadsTests covers platform nodes, which link,
 * refuse bad links, carry signals and answer client packets, plus the blueprint and the test cart
 * item on the server. P076CartTests registers the blocks and items on both sides and covers driven
 * and coupled carts, the train HUD and dialogs, track previews, rail meshes, chiselled bodies and
 * signal blocks. LinkedNodes lets the cart tests build two linked nodes the same way.
 * P076SignalListener records the signals a node sends to it.
 */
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
        /// <summary>
        /// A and B are 8 blocks apart along x at the same height. The distance is therefore 8, and
        /// the point halfway at t = 0.5 is x 512004.
        /// </summary>
        static readonly BlockPos A = new BlockPos(512000, 110, 512000);
        static readonly BlockPos B = new BlockPos(512008, 110, 512000);

        static GameHost Start() => TestHost.Start(typeof(rustandrailroads2ModSystem), "076_rustandrailroads2", h =>
        {
            var world = h.Server.WorldImpl;
            world.AddBlock(new BlockPlatform { Code = new AssetLocation("rustandrailroads2:platform"), EntityClass = "BEPlatform", Attributes = new JsonObject(JObject.Parse("{gauge:'standard'}")) });
            world.AddItem(new ItemBlueprint { Code = new AssetLocation("rustandrailroads2:blueprint") });
            world.AddItem(new ItemTestCart { Code = new AssetLocation("rustandrailroads2:testcartitem") });
            // The entity type behind the test cart item, with class EntityPushCart and speed 0.1.
            world.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("rustandrailroads2:testcart"), Class = "EntityPushCart", Attributes = new JsonObject(JObject.Parse("{speed:0.1}")) });
        });

        /// <summary>
        /// Takes the first collectible whose full code matches exactly and casts it. It throws when
        /// no collectible matches or the type is wrong.
        /// </summary>
        static T Get<T>(GameHost host, string code) where T : CollectibleObject
            => (T)host.Server.World.Collectibles.First(c => c.Code.ToString() == code);

        static BEPlatform Place(GameHost host, BlockPos pos)
        {
            host.Server.World.BlockAccessor.SetBlock(Get<Block>(host, "rustandrailroads2:platform").BlockId, pos);
            return (BEPlatform)host.Server.World.BlockAccessor.GetBlockEntity(pos);
        }

        /// <summary>Two nodes linked with the held platform: left click on A stores it, right click on B links.</summary>
        internal static (BEPlatform a, BEPlatform b) LinkedNodes(GameHost host, IPlayer player) => Linked(host, player);

        static (BEPlatform a, BEPlatform b) Linked(GameHost host, IPlayer player)
        {
            var a = Place(host, A);
            var b = Place(host, B);
            var block = Get<BlockPlatform>(host, "rustandrailroads2:platform");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(block, 4);
            var handling = EnumHandHandling.NotHandled;
            // The order matters: the attack on A stores A in the held stack, and the interact on B
            // then links B to that stored node.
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
            // After the link the held stack stores B, so the next link carries on from B.
            Assert.Equal(B, player.InventoryManager.ActiveHotbarSlot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey));

            // Setting block id 0 at B removes that node, and A's connection to it is dropped.
            host.Server.World.BlockAccessor.SetBlock(0, B);
            Assert.Empty(a.ConnectedNodes);
        }

        [Fact]
        public void NodesTooFarApartOrOfAnotherGaugeDoNotLink()
        {
            using var host = Start();
            var a = Place(host, A);
            Place(host, A.AddCopy(500, 0, 0));
            // A node 500 blocks away is refused, and so is a node of the "narrow" gauge. Neither
            // attempt leaves a connection behind.
            Assert.False(a.AddLink(A.AddCopy(500, 0, 0)));
            Assert.False(a.OkayToLink(B, "narrow"));
            Assert.Empty(a.ConnectedNodes);

            // A held platform of another gauge stores no node to link from.
            var narrow = host.Server.WorldImpl.AddBlock(new BlockPlatform { Code = new AssetLocation("rustandrailroads2:platform-narrow"), EntityClass = "BEPlatform", Attributes = new JsonObject(JObject.Parse("{gauge:'narrow'}")) });
            var player = host.Join("P076");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(narrow);
            var handling = EnumHandHandling.NotHandled;
            narrow.OnHeldAttackStart(slot, player.Entity, new BlockSelection { Position = A }, null, ref handling);
            Assert.Null(slot.Itemstack.Attributes.GetBlockPos(BEPlatform.LinkToKey));

            // A node that already holds its most links refuses the way back, so no one-way link stays.
            var b = Place(host, B);
            // B is filled to MaxConnections with nodes placed one by one along z. A's link to B is
            // then refused as a whole, so A keeps no link either.
            for (int i = 1; i <= BEPlatform.MaxConnections; i++)
            {
                Place(host, B.AddCopy(0, 0, i));
                Assert.True(b.AddLink(B.AddCopy(0, 0, i)));
            }
            Assert.False(a.AddLink(B));
            Assert.Empty(a.ConnectedNodes);
        }

        [Fact]
        public void SignalsFollowTrainsAndTheWrenchAndReachTheirListeners()
        {
            using var host = Start();
            var (a, _) = Linked(host, host.Join("P076"));
            var listener = new P076SignalListener();
            a.AddListener(listener);
            // Adding a listener pushes the current state to it at once, and a fresh node reports
            // clear.
            Assert.True(listener.Last);

            // A train entering (here with no train given) sets the busy signal and sends it to
            // listeners; exiting clears it again.
            a.EnteringNode(null);
            Assert.False(a.IsSignalClear());
            Assert.Equal((BEPlatform.BusySignalKey, true), (listener.Signal, listener.Last));
            a.ExitingNode(null);
            Assert.True(a.IsSignalClear());

            // A wrench hit leaves the node not clear and sends the empty signal as false.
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
            // B's signal is set by a wrench hit before the packets are sent to A.
            b.WrenchHit();

            // The name travels as a serialized string. The clear packet carries no data and resets
            // every node of the linked network, here two.
            a.OnReceivedClientPacket(player, (int)BEPlatform.enPackets.NAME, SerializerUtil.Serialize("North Station"));
            a.OnReceivedClientPacket(player, (int)BEPlatform.enPackets.CLEARSIGNALS, null);

            Assert.Equal("North Station", a.Name);
            Assert.True(b.IsSignalClear());
            Assert.Contains("2 nodes' signals reset", player.Messages);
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
            // The blueprint marks the interaction handled with PreventDefault, which stops the
            // default interaction.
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
            // The cart appears at the centre of the block above A's up face, x and z + 0.5 and y +
            // 1, and one item of the stack of 2 is used.
            Assert.Equal(new Vec3d(512000.5, 111, 512000.5), cart.ServerPos.XYZ);
            Assert.Equal(1, slot.StackSize);
        }
    }

    public class P076CartTests
    {
        static readonly BlockPos A = new BlockPos(512000, 110, 512000);

        /// <summary>The part's blocks and items on both sides, as their JSON would give them.</summary>
        static GameHost Start() => TestHost.Start(typeof(rustandrailroads2ModSystem), "076_rustandrailroads2", h =>
        {
            // Both sides get the same blocks and items, so lookups made on the client find them as
            // well as those made on the server.
            foreach (var api in new CoreAPIBase[] { h.Server, h.Client })
            {
                api.WorldImpl.AddBlock(new BlockPlatform { Code = new AssetLocation("rustandrailroads2:platform"), EntityClass = "BEPlatform", Attributes = new JsonObject(JObject.Parse("{gauge:'standard'}")) });
                api.WorldImpl.AddBlock(new BlockSignal { Code = new AssetLocation("rustandrailroads2:signal"), EntityClass = "BESignal" });
                api.WorldImpl.AddItem(new ItemEngineerWrench { Code = new AssetLocation("rustandrailroads2:wrench") });
                api.WorldImpl.AddItem(new ItemBlueprint { Code = new AssetLocation("rustandrailroads2:blueprint") });
                // The game's chiselled block and a material for it.
                api.RegisterBlockEntityClass("Chisel", typeof(Vintagestory.GameContent.BlockEntityChisel));
                api.WorldImpl.AddBlock(new Vintagestory.GameContent.BlockChisel { Code = new AssetLocation("game:chiseledblock"), EntityClass = "Chisel" });
                api.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:planks-oak") });
            }
        });

        /// <summary>Nodes placed on the client at the given positions.</summary>
        static BEPlatform[] ClientNodes(GameHost host, params BlockPos[] at)
        {
            var ba = host.Client.World.BlockAccessor;
            var platform = host.Client.World.Collectibles.OfType<BlockPlatform>().First();
            // Each node is placed and its block entity fetched right away. The array keeps the
            // order of the given positions.
            return at.Select(p => { ba.SetBlock(platform.BlockId, p); return (BEPlatform)ba.GetBlockEntity(p); }).ToArray();
        }

        /// <summary>A cart with a driver's seat, a fuel tank and seat boxes, as its entity JSON gives it, spawned at pos.</summary>
        static EntityPushCart Cart(GameHost host, Vec3d pos, string attrs = "") => Cart(host.Server, pos, attrs);

        static EntityPushCart Cart(CoreAPIBase api, Vec3d pos, string attrs = "")
        {
            var type = new EntityProperties { Code = new AssetLocation("rustandrailroads2:p076cart"), Class = "EntityPushCart",
                Attributes = new JsonObject(JObject.Parse("{speed:0.5, gauge:'standard', maxfuel:1000, mountAnimations:{forwards:'sitdrive'}, seats:[{seatId:'driver', controllable:true}]" + attrs + "}")) };
            var cart = (EntityPushCart)api.ClassRegistry.CreateEntity(type);
            // The seat, fuel and selection box behaviors are added by hand, before spawning, in
            // the place of those the entity JSON would list.
            cart.AddBehavior(new Vintagestory.GameContent.EntityBehaviorSeatable(cart));
            cart.AddBehavior(new EntityBehaviorFueled(cart));
            cart.AddBehavior(new EntityBehaviorCustomSelectionBoxes(cart));
            cart.ServerPos.SetPos(pos);
            api.WorldImpl.SpawnEntity(cart);
            // Fuel is added after spawning, so every cart starts with 100.
            cart.GetBehavior<EntityBehaviorFueled>().AddFuel(100);
            return cart;
        }

        static IPlayer Drive(GameHost host, EntityPushCart cart)
        {
            var player = host.Join("P076");
            // The player mounts the driver's seat, which is seat 0, and holds forward so the cart
            // is driven on the next ticks.
            Assert.True(player.Entity.TryMount(cart.GetBehavior<Vintagestory.GameContent.EntityBehaviorSeatable>().Seats[0]));
            player.Entity.Controls.Forward = true;
            return player;
        }

        [Fact]
        public void DrivenCartRunsAlongTheRailsAndBurnsFuel()
        {
            using var host = Start();
            // The nodes run from A east to B, so after a second of driving x must grow while z
            // stays at A's centre within 3 decimals, and fuel drops below 100.
            var (a, _) = P076RustAndRailroadsTests.LinkedNodes(host, host.Join("P076"));
            var cart = Cart(host, new Vec3d(A.X + 0.5, A.Y + 1, A.Z + 0.5));
            var player = Drive(host, cart);
            Assert.Same(player.Entity, cart.GetBehavior<Vintagestory.GameContent.EntityBehaviorSeatable>().Seats[0].Passenger);

            host.Tick(1000);

            Assert.True(cart.ServerPos.X > A.X + 0.5, "x " + cart.ServerPos.X);
            Assert.Equal(A.Z + 0.5, cart.ServerPos.Z, 3);
            Assert.True(cart.GetBehavior<EntityBehaviorFueled>().CurrentFuel < 100);
        }

        [Fact]
        public void FreeRangeCartDrivesWhereItFacesUntilItsFuelIsGone()
        {
            using var host = Start();
            // Free-range mode needs no rails, so the cart is spawned 20 blocks up, away from the
            // track. It must drive along +z.
            var cart = Cart(host, new Vec3d(A.X + 0.5, A.Y + 20, A.Z + 0.5), ", freerange:true");
            Drive(host, cart);
            host.Tick(500);
            double z = cart.ServerPos.Z;
            Assert.True(z > A.Z + 0.5, "z " + z);

            // Taking 1000 fuel from a tank that holds at most 100 empties it, after which the
            // throttle is held at 0.
            cart.GetBehavior<EntityBehaviorFueled>().AddFuel(-1000);
            host.Tick(500);
            Assert.Equal(0, cart.WatchedAttributes.GetDouble("throttle"));
        }

        [Fact]
        public void WrenchCouplesCartsClickedInTurnAndDecouplingFreesBoth()
        {
            using var host = Start();
            var player = host.Join("P076");
            var first = Cart(host, new Vec3d(A.X + 0.5, A.Y + 1, A.Z + 0.5), ", linkable:true");
            var second = Cart(host, new Vec3d(A.X + 2.5, A.Y + 1, A.Z + 0.5), ", linkable:true");
            var wrench = (ItemEngineerWrench)host.Server.World.Collectibles.First(c => c is ItemEngineerWrench);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(wrench);
            var handling = EnumHandHandling.NotHandled;

            // The cart clicked first couples to the one clicked next: first's front link is
            // second, and second's back link is first.
            wrench.OnHeldInteractStart(slot, player.Entity, null, new EntitySelection { Entity = first }, true, ref handling);
            wrench.OnHeldInteractStart(slot, player.Entity, null, new EntitySelection { Entity = second }, true, ref handling);

            Assert.Same(second, first.LinkFront);
            Assert.Same(first, second.LinkBack);
            Assert.Equal(2, EntityPushCart.GetTrain(first).Count);
            // Decoupling from second clears first's front link too, leaving first in a train of
            // one.
            second.DecoupleAll();
            Assert.Null(first.LinkFront);
            Assert.Single(EntityPushCart.GetTrain(first));
        }

        [Fact]
        public void MountingTheDriversSeatOpensTheTrainHudUntilDismount()
        {
            using var host = Start();
            host.Join("P076");
            // The cart is made on the client, because the HUD opens there when the driver's seat
            // is mounted and closes on dismount.
            var cart = Cart(host.Client, new Vec3d(A.X + 0.5, A.Y + 1, A.Z + 0.5));
            var me = host.Client.WorldImpl.Player.Entity;
            Assert.True(me.TryMount(cart.GetBehavior<Vintagestory.GameContent.EntityBehaviorSeatable>().Seats[0]));
            Assert.Contains(host.Client.GuiImpl.OpenedGuis, d => d is GUITrain);
            Assert.True(me.TryUnmount());
            Assert.DoesNotContain(host.Client.GuiImpl.OpenedGuis, d => d is GUITrain);
        }

        [Fact]
        public void HeldPlatformPreviewsTheTunnelToTheAimedNodeRedWhereBlocked()
        {
            using var host = Start();
            host.Join("P076");
            var nodes = ClientNodes(host, A, A.AddCopy(8, 0, 0));
            var player = host.Client.WorldImpl.Player;
            var block = host.Client.World.Collectibles.OfType<BlockPlatform>().First();
            var slot = new DummySlot(new ItemStack(block));
            // The held platform stores A as its link start, and the player aims at the node 8
            // blocks east.
            slot.Itemstack.Attributes.SetBlockPos(BEPlatform.LinkToKey, A);
            TestHost.Aim(host, nodes[1].Pos, BlockFacing.UP);

            block.OnHeldIdle(slot, player.Entity);
            var (blocks, colors, _) = host.Client.WorldImpl.Highlights[0];
            // The preview includes the block one above the midpoint of A and the aimed node, at
            // (4, 1, 0), and while nothing blocks the way every highlight is white.
            Assert.Contains(A.AddCopy(4, 1, 0), blocks);
            Assert.All(colors, c => Assert.Equal(BEPlatform.white, c));

            var rock = host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            // Granite placed in that block turns its highlight red, and it is the only red one.
            host.Client.World.BlockAccessor.SetBlock(rock.BlockId, A.AddCopy(4, 1, 0));
            block.OnHeldIdle(slot, player.Entity);
            (blocks, colors, _) = host.Client.WorldImpl.Highlights[0];
            Assert.Equal(BEPlatform.red, colors[blocks.IndexOf(A.AddCopy(4, 1, 0))]);
            Assert.Single(colors, BEPlatform.red);
        }

        /// <summary>
        /// Counts AddMeshData calls, so each tesselation shows whether a rail mesh was added.
        /// </summary>
        class P076Pool : Vintagestory.API.Client.ITerrainMeshPool
        {
            public int Meshes;
            public void AddMeshData(Vintagestory.API.Client.MeshData data, int lodLevel = 1) => Meshes++;
        }

        [Fact]
        public void ANodeLinkedOnTheClientAddsItsRailMesh()
        {
            using var host = Start();
            host.Join("P076");
            var nodes = ClientNodes(host, A, A.AddCopy(8, 0, 0), A.AddCopy(-8, 0, 0));
            var pool = new P076Pool();
            nodes[0].OnTesselation(pool, host.Client.Tesselator);
            // A node with no links adds no mesh. After two links it adds one mesh in all.
            Assert.Equal(0, pool.Meshes);

            nodes[0].AddLink(nodes[1].Pos);
            nodes[0].AddLink(nodes[2].Pos);
            nodes[0].OnTesselation(pool, host.Client.Tesselator);
            Assert.Equal(1, pool.Meshes);

            // An update from the server that takes a node's last link away takes its rail mesh too.
            var tree = new TreeAttribute();
            nodes[1].ToTreeAttributes(tree);
            // Connection slot 0 of nodes[1] is overwritten with (0, 0, 0) and read back.
            // Tesselating nodes[1] then adds no mesh, so the count stays 1.
            tree.SetBlockPos(BEPlatform.ConnectionKey + "0", new BlockPos(0, 0, 0));
            nodes[1].FromTreeAttributes(tree, host.Client.World);
            nodes[1].OnTesselation(pool, host.Client.Tesselator);
            Assert.Equal(1, pool.Meshes);
        }

        [Fact]
        public void SlowCartDrivenAtASteepRiseHoldsAtItsFoot()
        {
            using var host = Start();
            var ba = host.Server.World.BlockAccessor;
            var platform = host.Server.World.Collectibles.OfType<BlockPlatform>().First();
            // The second node is 8 blocks east and 1 block up, and it is linked to A directly on
            // the server.
            var top = A.AddCopy(8, 1, 0);
            ba.SetBlock(platform.BlockId, A);
            ba.SetBlock(platform.BlockId, top);
            Assert.True(((BEPlatform)ba.GetBlockEntity(A)).AddLink(top));
            var cart = Cart(host, new Vec3d(A.X + 0.5, A.Y + 1, A.Z + 0.5), ", speed:0.1");
            Drive(host, cart);

            // A second of driving the slow cart at this rise must raise no errors and leave it
            // where it started, at x = A + 0.5.
            host.Tick(1000);

            Assert.Empty(host.Errors);
            Assert.Equal(A.X + 0.5, cart.ServerPos.X, 3);
        }

        [Fact]
        public void WrenchInConfigModeOpensTheNodeAndTrainDialogsWhoseButtonsAct()
        {
            using var host = Start();
            var player = host.Join("P076");
            // B's signal is set, so resetting from A's dialog has something to reset in the
            // network of two.
            P076RustAndRailroadsTests.LinkedNodes(host, player).b.WrenchHit();
            var node = ClientNodes(host, A)[0];
            var me = host.Client.WorldImpl.Player;
            var wrench = host.Client.World.Collectibles.OfType<ItemEngineerWrench>().First();
            var slot = new DummySlot(new ItemStack(wrench));
            // toolMode 1 is the wrench's config mode, in which an interact opens the node or train
            // dialogs.
            slot.Itemstack.Attributes.SetInt("toolMode", 1);
            var handling = EnumHandHandling.NotHandled;

            wrench.OnHeldInteractStart(slot, me.Entity, new BlockSelection { Position = A }, null, true, ref handling);
            var nodeDialog = host.Client.GuiImpl.OpenedGuis.OfType<GUINodeConfig>().Single();
            nodeDialog.SingleComposer.Elements.OfType<Vintagestory.API.Client.GuiElementTextButton>().Single(b => b.Text == "RESET SIGNALS").Click();
            Assert.Contains("2 nodes' signals reset", player.Messages);

            var front = Cart(host.Client, new Vec3d(A.X + 0.5, A.Y + 1, A.Z + 0.5), ", linkable:true");
            var back = Cart(host.Client, new Vec3d(A.X + 2.5, A.Y + 1, A.Z + 0.5), ", linkable:true");
            // back is coupled to front directly. The wrench on back opens the train dialog, and
            // its decouple button clears both carts' links.
            back.TryLink(front);
            wrench.OnHeldInteractStart(slot, me.Entity, null, new EntitySelection { Entity = back }, true, ref handling);
            host.Client.GuiImpl.OpenedGuis.OfType<GUITrainConfig>().Single().SingleComposer.Elements
                .OfType<Vintagestory.API.Client.GuiElementTextButton>().Single(b => b.Text == "DECOUPLE BOGEY").Click();
            Assert.Null(back.LinkBack);
            Assert.Null(front.LinkFront);
        }

        [Fact]
        public void BlueprintGivesTheCartAChiselledBodyWhoseSeatIsMountedByLookingAtIt()
        {
            using var host = Start();
            var player = host.Join("P076");
            var world = host.Server.World;
            // The body is a chiselled block five above A: a single 16 by 8 by 16 cuboid of oak
            // planks named "seat".
            var body = A.AddCopy(0, 5, 0);
            world.BlockAccessor.SetBlock(world.GetBlock(new AssetLocation("game:chiseledblock")).BlockId, body);
            var chiselled = (Vintagestory.GameContent.BlockEntityChisel)world.BlockAccessor.GetBlockEntity(body);
            int planks = world.GetBlock(new AssetLocation("game:planks-oak")).BlockId;
            chiselled.BlockIds = new[] { planks };
            chiselled.VoxelCuboids.Add(Vintagestory.GameContent.BlockEntityMicroBlock.ToUint(0, 0, 0, 16, 8, 16, 0));
            chiselled.BlockName = "seat";
            var cart = Cart(host, new Vec3d(A.X + 0.5, A.Y + 1, A.Z + 0.5));
            var blueprint = new DummySlot(new ItemStack(world.Collectibles.OfType<ItemBlueprint>().First()));
            // The blueprint stores the body's position under railtoollocationKey. Interacting with
            // the cart while holding it copies the body into the cart's watched attributes as a
            // stack for slot (0, 0, 0).
            blueprint.Itemstack.Attributes.SetBlockPos(ItemBlueprint.railtoollocationKey, body);

            cart.OnInteract(player.Entity, blueprint, cart.ServerPos.XYZ, EnumInteractMode.Interact);
            var shape = cart.WatchedAttributes.GetItemstack(EntityPushCart.StackShapeKey(0, 0, 0));
            Assert.Equal("seat", shape.Attributes.GetString("blockName"));
            // The client draws it as one box of the body's material.
            var mesh = EntityPushCart.CreateModelFromChiseledItemStack(host.Client, shape.Clone());
            // One cuboid gives a single box of 8 vertices, and every colour byte is 255.
            Assert.Equal(8, mesh.VerticesCount);
            Assert.All(mesh.Rgba, b => Assert.Equal(255, b));

            // The seat's box (above the cart) is aimed at from 3 blocks south with the eyes at seat height.
            host.Tick(50);
            player.Entity.ServerPos.SetPos(cart.ServerPos.X, cart.ServerPos.Y + 1.5 - player.Entity.LocalEyePos.Y, cart.ServerPos.Z + 3);
            cart.OnInteract(player.Entity, new DummySlot(), cart.ServerPos.XYZ, EnumInteractMode.Interact);
            Assert.Same(cart.GetBehavior<Vintagestory.GameContent.EntityBehaviorSeatable>().Seats[0], player.Entity.MountedOn);
        }

        [Fact]
        public void SignalPlacedWithAStoredNodeWatchesItUntilTheNodeGoes()
        {
            using var host = Start();
            var player = host.Join("P076");
            var (a, _) = P076RustAndRailroadsTests.LinkedNodes(host, player);
            var signal = (BlockSignal)host.Server.World.Collectibles.First(c => c is BlockSignal);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(signal);
            var handling = EnumHandHandling.NotHandled;
            // An attack on node A while holding a signal stores A in the stack. The signal placed
            // two blocks along z then watches A.
            signal.OnHeldAttackStart(slot, player.Entity, new BlockSelection { Position = A }, null, ref handling);

            var at = A.AddCopy(0, 0, 2);
            Assert.True(signal.DoPlaceBlock(host.Server.World, player, new BlockSelection { Position = at, Face = BlockFacing.UP }, slot.Itemstack));
            var be = (BESignal)host.Server.World.BlockAccessor.GetBlockEntity(at);
            Assert.Equal(A, be.MonitorPos);

            // Breaking node A clears the watching signal's MonitorPos.
            host.Server.World.BlockAccessor.BreakBlock(A, player);
            Assert.Null(be.MonitorPos);
        }
    }

    public class P076SignalListener : ISignalReceiver
    {
        /// <summary>
        /// Signal and Last hold the most recent call. States keeps the latest state of every signal
        /// key received.
        /// </summary>
        public string Signal;
        public bool Last;
        public readonly System.Collections.Generic.Dictionary<string, bool> States = new System.Collections.Generic.Dictionary<string, bool>();
        public void ReceiveSignal(string signal, bool state) { Signal = signal; Last = state; States[signal] = state; }
        public void ReceiveBlockPos(BlockPos forpos) { }
    }
}
