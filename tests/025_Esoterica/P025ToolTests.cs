/*
 * Four tests for the stone door, the Bieddes blade and the frangiclave, using P025DoorEntity and
 * P025Dummy from this file. ItemOf creates an item from the server's registered item class with a
 * given durability and adds it to the server world only. The two frangiclave tests fill a region
 * with stone, click its centre, and match the number of broken blocks against the wear on the
 * tool.
 */
using System.Linq;
using Esoterica;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P025
{
    /// <summary>A block entity for the door's behavior to live on.</summary>
    public class P025DoorEntity : BlockEntity { }

    /// <summary>A creature with no post-hit immunity, so every damage-over-time tick lands.</summary>
    public class P025Dummy : Entity { }

    /// <summary>The stone door, the Bieddes blade and the frangiclave.</summary>
    public class P025ToolTests
    {
        [Fact]
        public void StoneDoorIsPlacedHalfATurnFromAPlainDoor()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var player = host.Join("Mason");
            // The block entity class and the base game's Door behavior class are registered on the
            // server before the block's behavior lists name them.
            host.Server.RegisterBlockEntityClass("P025Door", typeof(P025DoorEntity));
            host.Server.RegisterBlockEntityBehaviorClass("Door", typeof(BEBehaviorDoor));
            var door = P025WorkstationTests.Place(host, "BlockStoneDoor", "esoterica:stonedoor", "P025Door", null);
            // Both the block entity behavior and the block behavior are attached by hand after
            // Place.
            door.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Door" } };
            door.BlockBehaviors = new BlockBehavior[] { new BlockBehaviorDoor(door) };
            // The player faces PIHALF; the door's expected rotation is that angle plus PI, half a
            // turn.
            player.Entity.Pos.Yaw = GameMath.PIHALF;
            var at = new BlockPos(16, 5, 16);
            string failure = null;

            Assert.True(door.TryPlaceBlock(world, player, new ItemStack(door), new BlockSelection { Position = at.Copy() }, ref failure));
            Assert.Same(door, world.BlockAccessor.GetBlock(at));
            var bh = world.BlockAccessor.GetBlockEntity(at).GetBehavior<BEBehaviorDoor>();
            // The comparison uses 4 decimal places because the sum of two float constants is not
            // exact.
            Assert.Equal(GameMath.PIHALF + GameMath.PI, bh.RotateYRad, 4);
        }

        static Item ItemOf(Vintagestory.Common.GameHost host, string cls, string code, int durability)
        {
            // Activator needs a public parameterless constructor on the registered class, and the
            // cast fails if that class is not an Item.
            var item = (Item)System.Activator.CreateInstance(host.Server.ClassRegistry.GetItemClass(cls));
            item.Code = new AssetLocation(code);
            item.Durability = durability;
            // Only the server world receives the item; the client gets no matching entry.
            return host.Server.WorldImpl.AddItem(item);
        }

        [Fact]
        public void BieddesBladeHitBleedsAndPoisonsTheTargetEveryHalfSecondUntilBothRunOut()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var attacker = host.Join("Hunter");
            var victim = new P025Dummy { Code = new AssetLocation("game:dummy") };
            var health = new EntityBehaviorHealth(victim);
            victim.AddBehavior(health);
            world.SpawnEntity(victim);
            health.MaxHealth = 100;
            // Health is set after spawning, so the victim starts at 100 of 100.
            health.Health = 100;
            var blade = ItemOf(host, "ItemBieddesBlade", "esoterica:bieddesblade", 200);
            var slot = attacker.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(blade);

            // The blade's attack hook is called directly rather than through a swing.
            blade.OnAttackingWith(world, attacker.Entity, victim, slot);
            // After 0.55 s, a single half-second tick has landed, taking 0.75.
            host.Tick(550);
            Assert.Equal(99.25f, health.Health, 3);
            // 10 s more bring the total loss to 15.5; after 6 s more the effects have stopped at a
            // loss of 20 and the bleeding attribute is removed.
            host.Tick(10000);
            Assert.Equal(84.5f, health.Health, 3);
            host.Tick(6000);
            Assert.Equal(80f, health.Health, 3);
            Assert.False(victim.WatchedAttributes.HasAttribute("biedde_bleeding"));
        }

        [Fact]
        public void FrangiclaveBreaksTheCubeAroundTheClickedBlockButNotUnbreakableOnesAndWearsPerBlock()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var player = host.Join("Miner");
            var key = ItemOf(host, "ItemFrangiclave", "esoterica:frangiclave", 100);
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var bedrock = world.AddBlock(new Block { Code = new AssetLocation("game:mantle"), RequiredMiningTier = 99 });
            var center = new BlockPos(40, 10, 40);
            // Stone fills x -2..2, y -1..1, z -1..1 around the centre: the 3×3×3 cube around the
            // clicked block, plus one extra layer on each x side.
            for (int x = -2; x <= 2; x++) for (int y = -1; y <= 1; y++) for (int z = -1; z <= 1; z++) world.BlockAccessor.SetBlock(stone.BlockId, center.AddCopy(x, y, z));
            // The block above the centre, one of the cube's 27 cells, becomes mantle with mining
            // tier 99.
            world.BlockAccessor.SetBlock(bedrock.BlockId, center.UpCopy());
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(key);
            var handling = EnumHandHandling.NotHandled;

            // Clicking the centre breaks 26 cells, all but the mantle, so durability falls from
            // 100 to 74, one point per block.
            key.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = center.Copy() }, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            Assert.Same(bedrock, world.BlockAccessor.GetBlock(center.UpCopy()));
            Assert.Equal(0, world.BlockAccessor.GetBlock(center.AddCopy(1, -1, 1)).BlockId);
            // x +2 lies outside the cube, so it stays stone.
            Assert.Same(stone, world.BlockAccessor.GetBlock(center.AddCopy(2, 0, 0)));
            Assert.Equal(74, slot.Itemstack.Collectible.GetRemainingDurability(slot.Itemstack));
        }

        [Fact]
        public void FrangiclaveLeavesTheBlocksInANeighboursClaim()
        {
            using var host = P025WorkstationTests.Start();
            var world = host.Server.WorldImpl;
            var player = host.Join("Miner");
            var key = ItemOf(host, "ItemFrangiclave", "esoterica:frangiclave", 100);
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            var center = new BlockPos(40, 10, 40);
            // Here only the 3×3×3 cube is stone.
            for (int x = -1; x <= 1; x++) for (int y = -1; y <= 1; y++) for (int z = -1; z <= 1; z++) world.BlockAccessor.SetBlock(stone.BlockId, center.AddCopy(x, y, z));
            // The claim spans x +1 to +5 across every y and z of the cube, covering its nine +X
            // cells.
            world.ClaimsImpl.Areas.Add((center.AddCopy(1, -1, -1), center.AddCopy(5, 1, 1), "neighbour"));
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(key);
            var handling = EnumHandHandling.NotHandled;

            // The 18 cells outside the claim break, so durability goes from 100 to 82.
            key.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = center.Copy() }, null, true, ref handling);
            Assert.Equal(0, world.BlockAccessor.GetBlock(center.AddCopy(-1, 0, 0)).BlockId);
            Assert.Same(stone, world.BlockAccessor.GetBlock(center.AddCopy(1, 0, 0)));
            Assert.Equal(82, slot.Itemstack.Collectible.GetRemainingDurability(slot.Itemstack));
        }
    }
}
