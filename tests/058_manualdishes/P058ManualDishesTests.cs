/*
 * Tests a mod that lets a player wash the dish they hold by holding right-click at water or at an
 * open container with enough water. Start builds a client and server world in which both sides
 * hold a meal and the client aims at still water. The first tests drive the wash through simulated
 * mouse events and host ticks and check the sound, the animation and the final item. The later
 * tests call AvailableContainers.CanWashNow, WashDish.OnWashRequest and
 * Animation.OnAnimationRequest directly. This isolates the water check, the item swap and the
 * server's animation handling.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using manualdishes;
using Xunit;

namespace Tests.P058
{
    public class P058ManualDishesTests
    {
        /// <summary>
        /// The water block is placed here only in the client world, so every water check in these
        /// tests runs on the client's view.
        /// </summary>
        static readonly BlockPos Pool = new BlockPos(512002, 119, 512000);

        /// <summary>
        /// Bundles one test's host, the server and client views of the same joined player, and the
        /// meal block registered separately on each side.
        /// </summary>
        class World
        {
            public GameHost Host;
            public ServerPlayer Player;
            public ClientPlayer Me;
            /// <summary>
            /// Server and client each have their own BlockMeal instance, so stacks given to each
            /// side must use that side's block.
            /// </summary>
            public BlockMeal ServerMeal, ClientMeal;
        }

        /// <summary>
        /// Registers a bowl meal whose eatenBlock attribute points at the burned bowl; the wash
        /// tests expect the washed dish to become that block.
        /// </summary>
        static BlockMeal Meal(WorldImpl world) => world.AddBlock(new BlockMeal
        {
            Code = new AssetLocation("game:bowl-meal"),
            Attributes = JsonObject.FromJson("{\"eatenBlock\":\"game:bowl-burned\"}")
        });

        /// <summary>The player holds a meal on both sides and looks at still water.</summary>
        static World Start()
        {
            var w = new World { Host = TestHost.Start(typeof(ModSystemManualDishes), "058_manualdishes") };
            w.Player = w.Host.Join("P058");
            w.Me = (ClientPlayer)w.Host.Client.WorldImpl.Player;
            w.ServerMeal = Meal(w.Host.Server.WorldImpl);
            w.ClientMeal = Meal(w.Host.Client.WorldImpl);
            // The burned bowl is registered only on the server, where the washed stack is created.
            w.Host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:bowl-burned") });
            var water = w.Host.Client.WorldImpl.AddBlock(new BlockWater { Code = new AssetLocation("game:water-still-7") });
            w.Host.Client.World.BlockAccessor.SetBlock(water.BlockId, Pool, BlockLayersAccess.Fluid);
            // Aims at the pool's top face, so the dish counts as aimed at water.
            TestHost.Aim(w.Host, Pool, BlockFacing.UP);
            // Both inventories are filled because the client decides whether to start washing and
            // the server swaps the item.
            w.Me.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.ClientMeal);
            w.Player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.ServerMeal);
            return w;
        }

        static MouseEvent Mouse(GameHost host, bool down)
        {
            // Returns the event so callers can read whether the mod set Handled on it.
            var e = new MouseEvent { Button = EnumMouseButton.Right };
            if (down) host.Client.EventImpl.TriggerMouseDown(e); else host.Client.EventImpl.TriggerMouseUp(e);
            return e;
        }

        [Fact]
        public void HoldingRightClickAtWaterForASecondWashesTheHeldMeal()
        {
            var w = Start();
            using var host = w.Host;

            // Pressing starts the wash at once: the event is consumed, the client plays the fill
            // sound, and the animation runs on both the client and the server entity.
            Assert.True(Mouse(host, true).Handled);
            Assert.Contains("game:sounds/effect/water-fill", host.Client.WorldImpl.Sounds);
            Assert.Contains("dishwash", w.Me.Entity.AnimationCodes);
            Assert.Contains("dishwash", w.Player.Entity.AnimationCodes);

            // A full second of ticks completes the wash, so the server slot now holds the
            // eatenBlock from Meal and both animations are cleared.
            host.Tick(1000);

            Assert.Equal("bowl-burned", w.Player.InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
            Assert.Empty(w.Me.Entity.AnimationCodes);
            Assert.Empty(w.Player.Entity.AnimationCodes);
        }

        [Fact]
        public void ReleasingEarlyCancelsTheWash()
        {
            var w = Start();
            using var host = w.Host;

            Mouse(host, true);
            // Releasing after 500 ms and then ticking a further 1000 ms shows that a released wash
            // does not finish later.
            host.Tick(500);
            Mouse(host, false);
            host.Tick(1000);

            Assert.Equal(w.ServerMeal, w.Player.InventoryManager.ActiveHotbarSlot.Itemstack.Block);
            Assert.Empty(w.Player.Entity.AnimationCodes);
        }

        [Fact]
        public void OnlyADishAimedAtWaterOrALitreOfWaterInAnOpenContainerCounts()
        {
            var w = Start();
            using var host = w.Host;
            var capi = host.Client;
            var acc = capi.World.BlockAccessor;
            var liquid = capi.WorldImpl.AddItem(new Item
            {
                Code = new AssetLocation("game:waterportion"),
                Attributes = JsonObject.FromJson("{\"waterTightContainerProps\":{\"itemsPerLitre\":100}}")
            });
            // Bucket and barrel blocks get entity classes mapped to the game's block entity types,
            // so GetBlockEntity returns those types below.
            var bucketBlock = capi.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:woodbucket"), EntityClass = "Bucket" });
            var barrelBlock = capi.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:barrel"), EntityClass = "Barrel" });
            capi.Registered.BlockEntityClassToTypeMapping["Bucket"] = typeof(BlockEntityBucket);
            capi.Registered.BlockEntityClassToTypeMapping["Barrel"] = typeof(BlockEntityBarrel);

            // Aiming at the pool's floor from inside the water: the water lies in front of the face aimed at.
            var floor = capi.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            acc.SetBlock(floor.BlockId, Pool.DownCopy());
            TestHost.Aim(host, Pool.ToCenter().Add(0, -0.5, 0), Pool.ToCenter());
            // The ray from the pool's bottom up to its centre meets the floor's top face, which
            // has water in front of it.
            Assert.True(AvailableContainers.CanWashNow(capi));
            TestHost.Aim(host, Pool.DownCopy(), BlockFacing.NORTH);
            // Aiming at the floor's north face finds no water in front of it, so washing is
            // refused.
            Assert.False(AvailableContainers.CanWashNow(capi));

            // The container sits five blocks above the pool, away from the water, so only its
            // contents can allow the wash.
            var at = Pool.AddCopy(0, 5, 0);
            acc.SetBlock(bucketBlock.BlockId, at);
            TestHost.Aim(host, at, BlockFacing.UP);
            var bucket = (BlockEntityBucket)acc.GetBlockEntity(at);
            // With itemsPerLitre at 100, 99 portions fall short of one litre and 100 portions make
            // exactly one.
            bucket.Inventory[0].Itemstack = new ItemStack(liquid, 99);
            Assert.False(AvailableContainers.CanWashNow(capi));
            bucket.Inventory[0].Itemstack = new ItemStack(liquid, 100);
            Assert.True(AvailableContainers.CanWashNow(capi));

            w.Me.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(liquid, 5);
            // A held water portion is not a dish, so the press is left unhandled and no animation
            // starts even though water is available.
            Assert.False(Mouse(host, true).Handled);
            Assert.Empty(w.Me.Entity.AnimationCodes);
            w.Me.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(w.ClientMeal);

            // The barrel replaces the bucket at the same spot; its liquid goes in slot 1, and 500
            // portions are five litres.
            acc.SetBlock(barrelBlock.BlockId, at);
            var barrel = (BlockEntityBarrel)acc.GetBlockEntity(at);
            barrel.Inventory[1].Itemstack = new ItemStack(liquid, 500);
            Assert.True(AvailableContainers.CanWashNow(capi));
            // The same water stops counting once the barrel is sealed.
            barrel.Sealed = true;
            Assert.False(AvailableContainers.CanWashNow(capi));
        }

        [Fact]
        public void WashingOneOfAStackGivesTheEmptyDishAndReturnsRot()
        {
            var w = Start();
            using var host = w.Host;
            var world = host.Server.WorldImpl;
            var rot = world.AddItem(new Item { Code = new AssetLocation("game:rot") });
            var pot = world.AddBlock(new BlockCookedContainerBase
            {
                Code = new AssetLocation("game:claypot-cooked"),
                Attributes = JsonObject.FromJson("{\"emptiedBlockCode\":\"game:claypot-empty\"}")
            });
            world.AddBlock(new Block { Code = new AssetLocation("game:claypot-empty") });
            var slot = w.Player.InventoryManager.ActiveHotbarSlot;
            var meals = new ItemStack(w.ServerMeal, 3);
            // The stack of three meals carries four rot as contents.
            w.ServerMeal.SetContents(meals, new[] { new ItemStack(rot, 4) });
            slot.Itemstack = meals;

            // The request is handled on the server only, against the player's active slot.
            WashDish.OnWashRequest(w.Player, new Network.WashDishRequestPacket());

            // One meal of three is washed: the stack drops to 2, the four rot go to the next
            // hotbar slot and the burned bowl to the one after.
            Assert.Equal(2, slot.StackSize);
            var hotbar = w.Player.InventoryManager.GetHotbarInventory();
            Assert.Equal("rot", hotbar[1].Itemstack.Collectible.Code.Path);
            Assert.Equal(4, hotbar[1].StackSize);
            Assert.Equal("bowl-burned", hotbar[2].Itemstack.Collectible.Code.Path);

            // A cooked pot uses emptiedBlockCode rather than eatenBlock, and a single-item stack
            // is replaced in place.
            slot.Itemstack = new ItemStack(pot);
            WashDish.OnWashRequest(w.Player, new Network.WashDishRequestPacket());
            Assert.Equal("claypot-empty", slot.Itemstack.Collectible.Code.Path);

            // A dish whose empty block is not known stays as it is.
            var odd = world.AddBlock(new BlockMeal { Code = new AssetLocation("game:bowl-odd") });
            slot.Itemstack = new ItemStack(odd);
            WashDish.OnWashRequest(w.Player, new Network.WashDishRequestPacket());
            Assert.Equal(odd, slot.Itemstack.Block);
        }

        [Fact]
        public void ServerStartsTheAnimationOnlyForADishButAlwaysStopsIt()
        {
            var w = Start();
            using var host = w.Host;
            var entity = w.Player.Entity;

            // With nothing held, a start request is ignored.
            w.Player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            manualdishes.Animation.OnAnimationRequest(w.Player, new Network.DishwashAnimationPacket { Start = true });
            Assert.Empty(entity.AnimationCodes);

            // The animation is started by hand and the slot stays empty, so the stop request must
            // clear it without a dish.
            entity.StartAnimation("dishwash");
            manualdishes.Animation.OnAnimationRequest(w.Player, new Network.DishwashAnimationPacket { Start = false });
            Assert.Empty(entity.AnimationCodes);
        }
    }
}
