/*
 * Tests a mod's torch holders: held holder items that place wall or ground holder blocks, and
 * holder blocks that take and give back torches. AddBlock and AddItem create instances of the
 * classes the mod registers under the "syvafen." prefix and give them a code and variant values,
 * as loaded content would. Setup joins a player and puts a granite block at Wall as the surface to
 * build on. UseHeld drives the held item's interaction and Interact drives the block's
 * interaction, so each test checks placement, claim refusal, filling, emptying, drops and falling
 * separately.
 */
using System;
using System.Linq;
using syvafen;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P059
{
    public class P059SyvafenTests
    {
        /// <summary>
        /// Fixed spot of the granite block that every holder is placed against or beside.
        /// </summary>
        static readonly BlockPos Wall = new BlockPos(512003, 120, 512000);
        /// <summary>
        /// Sound asset the tests expect to hear when a holder is placed or filled.
        /// </summary>
        const string Planks = "syvafen:sounds/planks";

        static GameHost Start() => TestHost.Start(typeof(syvafenModSystem), "059_syvafensrclegacy");

        /// <summary>A block of a class the part registers, with its variants, as a blocktype would give it.</summary>
        static Block AddBlock(GameHost host, string cls, string code, params string[] variants)
        {
            // The class is looked up in the server's class registry, so the test fails here if the
            // mod did not register it.
            var block = (Block)Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("syvafen." + cls));
            block.Code = new AssetLocation(code);
            // Variants are read as key and value pairs, for example "side","north","plank","birch"
            // sets side=north and plank=birch.
            for (int i = 0; i < variants.Length; i += 2) block.VariantStrict[variants[i]] = variants[i + 1];
            return host.Server.WorldImpl.AddBlock(block);
        }

        static Item AddItem(GameHost host, string cls, string code, params string[] variants)
        {
            var item = (Item)Activator.CreateInstance(host.Server.ClassRegistry.GetItemClass("syvafen." + cls));
            item.Code = new AssetLocation(code);
            for (int i = 0; i < variants.Length; i += 2) item.VariantStrict[variants[i]] = variants[i + 1];
            return host.Server.WorldImpl.AddItem(item);
        }

        static (ServerPlayer player, Block torch, Block stone) Setup(GameHost host)
        {
            var player = host.Join("P059");
            // Lit torch block that the holders accept and that the filled holders drop or return.
            var torch = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:torch-basic-lit-up") });
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            host.Server.World.BlockAccessor.SetBlock(stone.BlockId, Wall);
            return (player, torch, stone);
        }

        static EnumHandHandling UseHeld(ServerPlayer player, BlockPos pos, BlockFacing face)
        {
            var handling = EnumHandHandling.NotHandled;
            var slot = player.InventoryManager.ActiveHotbarSlot;
            // Simulates the first tick of a right-click with the active item on the given face;
            // the returned handling shows whether the item acted.
            slot.Itemstack.Collectible.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = pos, Face = face }, null, true, ref handling);
            return handling;
        }

        static bool Interact(GameHost host, ServerPlayer player, BlockPos pos)
            => host.Server.World.BlockAccessor.GetBlock(pos).OnBlockInteractStart(host.Server.World, player, new BlockSelection { Position = pos, Face = BlockFacing.UP });

        [Fact]
        public void HolderItemPlacesTheWallHolderOfItsWoodOnTheClickedFace()
        {
            using var host = Start();
            var (player, _, _) = Setup(host);
            // The item's plank variant picks which wood's wall holder gets placed.
            var holder = AddItem(host, "WoodenHolder", "syvafen:woodenholder-birch", "plank", "birch");
            AddBlock(host, "WallEmpty", "syvafen:wallempty-north-birch", "side", "north", "plank", "birch");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(holder, 2);

            // Clicking the stone's north face places the holder in the block north of it, oriented
            // north, and takes one item from the stack of 2.
            Assert.Equal(EnumHandHandling.PreventDefault, UseHeld(player, Wall, BlockFacing.NORTH));

            Assert.Equal("wallempty-north-birch", host.Server.World.BlockAccessor.GetBlock(Wall.NorthCopy()).Code.Path);
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
        }

        [Fact]
        public void PlacementNeedsASolidFaceAndAFreeSpotAndLegacyHoldersFaceBackToTheWall()
        {
            using var host = Start();
            var (player, _, _) = Setup(host);
            var acc = host.Server.World.BlockAccessor;
            var holder = AddItem(host, "WoodenHolder", "syvafen:woodenholder-oak", "plank", "oak");
            AddBlock(host, "WallEmpty", "syvafen:wallempty-east-oak", "side", "east", "plank", "oak");
            var glass = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:glass") });
            // The glass's east side is made non-solid so it cannot carry a holder on that face.
            glass.SideSolid[BlockFacing.EAST.Index] = false;
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(holder, 3);

            var pane = Wall.AddCopy(0, 5, 0);
            acc.SetBlock(glass.BlockId, pane);
            // Clicking the glass's east face is refused and leaves the spot east of it empty.
            Assert.Equal(EnumHandHandling.NotHandled, UseHeld(player, pane, BlockFacing.EAST));
            Assert.Equal(0, acc.GetBlock(pane.EastCopy()).BlockId);

            // Solid stone but an occupied target spot: the glass now fills the block east of Wall,
            // so nothing is placed and the stack stays at 3.
            acc.SetBlock(glass.BlockId, Wall.EastCopy());
            Assert.Equal(EnumHandHandling.NotHandled, UseHeld(player, Wall, BlockFacing.EAST));
            Assert.Equal(3, slot.StackSize);

            var legacy = AddItem(host, "LegacyBaseWoodenHolder", "syvafen:legacywoodenholder");
            AddBlock(host, "LegacyWoodenHolderEmpty", "syvafen:woodentorchholderempty-north");
            AddBlock(host, "LegacyGroundHolderEmpty", "syvafen:groundholderempty");
            slot.Itemstack = new ItemStack(legacy, 2);
            // A legacy holder on a side face becomes a wall holder whose facing is the opposite of
            // the clicked face, so the south face gives a north-facing holder.
            UseHeld(player, Wall, BlockFacing.SOUTH);
            // On the top face the legacy item places the ground holder.
            UseHeld(player, Wall, BlockFacing.UP);
            Assert.Equal("woodentorchholderempty-north", acc.GetBlock(Wall.SouthCopy()).Code.Path);
            Assert.Equal("groundholderempty", acc.GetBlock(Wall.UpCopy()).Code.Path);
            Assert.True(slot.Empty);
            // Both placements emptied the two-item stack and each played the planks sound once.
            Assert.Equal(2, host.Server.WorldImpl.Sounds.Count(s => s == Planks));
        }

        [Fact]
        public void NoHolderIsPlacedInAnotherPlayersClaim()
        {
            using var host = Start();
            var (player, _, _) = Setup(host);
            var acc = host.Server.World.BlockAccessor;
            // A claim owned by another uid spans two blocks in every direction around Wall,
            // covering every spot a holder could be placed.
            host.Server.WorldImpl.ClaimsImpl.Areas.Add((Wall.AddCopy(-2, -2, -2), Wall.AddCopy(2, 2, 2), "uid-other"));
            var holder = AddItem(host, "WoodenHolder", "syvafen:woodenholder-oak", "plank", "oak");
            AddBlock(host, "WallEmpty", "syvafen:wallempty-north-oak", "side", "north", "plank", "oak");
            var legacy = AddItem(host, "LegacyBaseWoodenHolder", "syvafen:legacywoodenholder");
            AddBlock(host, "LegacyGroundHolderEmpty", "syvafen:groundholderempty");

            // Each item is tried on the face it would normally use: north for the wall holder and
            // up for the legacy ground holder.
            foreach (var (item, face) in new[] { (holder, BlockFacing.NORTH), (legacy, BlockFacing.UP) })
            {
                player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(item);
                UseHeld(player, Wall, face);
                // Nothing appears in front of the clicked face and the single item is not used up.
                Assert.Equal(0, acc.GetBlock(Wall.AddCopy(face)).BlockId);
                Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            }
        }

        [Fact]
        public void LitTorchFillsAnEmptyHolderAndIsUsedUp()
        {
            using var host = Start();
            var (player, torch, _) = Setup(host);
            var acc = host.Server.World.BlockAccessor;
            var empty = AddBlock(host, "WallEmpty", "syvafen:wallempty-north-oak", "side", "north", "plank", "oak");
            AddBlock(host, "WallFilled", "syvafen:wallfilled-north-oak", "side", "north", "plank", "oak");
            var at = Wall.NorthCopy();
            acc.SetBlock(empty.BlockId, at);

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") }));
            // A stick is not a torch, so the empty holder ignores it.
            Assert.False(Interact(host, player, at));

            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(torch, 2);
            // A lit torch turns the empty holder into the filled one of the same side and wood,
            // uses one torch of two and plays the planks sound.
            Assert.True(Interact(host, player, at));
            Assert.Equal("wallfilled-north-oak", acc.GetBlock(at).Code.Path);
            Assert.Equal(1, player.InventoryManager.ActiveHotbarSlot.StackSize);
            Assert.Contains(Planks, host.Server.WorldImpl.Sounds);
        }

        [Fact]
        public void TakingTheTorchOutGivesItBackAndTheOldWallHolderWantsATorchInHand()
        {
            using var host = Start();
            var (player, torch, _) = Setup(host);
            var acc = host.Server.World.BlockAccessor;
            var filled = AddBlock(host, "WallFilled", "syvafen:wallfilled-west-oak", "side", "west", "plank", "oak");
            AddBlock(host, "WallEmpty", "syvafen:wallempty-west-oak", "side", "west", "plank", "oak");
            acc.SetBlock(filled.BlockId, Wall);

            // An empty hand takes the torch out: the holder reverts to its empty form and the
            // torch goes to the first hotbar slot.
            Assert.True(Interact(host, player, Wall));
            Assert.Equal("wallempty-west-oak", acc.GetBlock(Wall).Code.Path);
            Assert.Equal(torch, player.InventoryManager.GetHotbarInventory()[0].Itemstack.Block);

            // The legacy wall holder wants a torch in hand, which stays there, and gives the inserted one back.
            var oldFilled = AddBlock(host, "LegacyWoodenHolderFilled", "syvafen:woodentorchholderfilled-east");
            AddBlock(host, "LegacyWoodenHolderEmpty", "syvafen:woodentorchholderempty-east");
            var old = Wall.AddCopy(0, 3, 0);
            acc.SetBlock(oldFilled.BlockId, old);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // The legacy filled holder refuses an empty hand.
            Assert.False(Interact(host, player, old));
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(torch, 1);
            // The held torch stays in hand and the holder's torch is added, so the hotbar holds
            // two torches in total.
            Assert.True(Interact(host, player, old));
            Assert.Equal("woodentorchholderempty-east", acc.GetBlock(old).Code.Path);
            Assert.Equal(2, player.InventoryManager.GetHotbarInventory().Sum(s => s.StackSize));
        }

        [Fact]
        public void BrokenHoldersDropTheirWoodsHolderAndTorchAndFallWithTheirWall()
        {
            using var host = Start();
            var (player, torch, _) = Setup(host);
            var world = host.Server.World;
            var spruceHolder = AddItem(host, "WoodenHolder", "syvafen:woodenholder-spruce", "plank", "spruce");
            var filled = AddBlock(host, "WallFilled", "syvafen:wallfilled-north-spruce", "side", "north", "plank", "spruce");
            var legacyGround = AddBlock(host, "LegacyGroundHolderEmpty", "syvafen:groundholderempty");
            var at = Wall.NorthCopy();
            world.BlockAccessor.SetBlock(filled.BlockId, at);

            // A filled holder drops its own wood's holder item first and then the torch.
            Assert.Equal(new[] { spruceHolder.Code.ToString(), torch.Code.ToString() }, filled.GetDrops(world, at, player).Select(s => s.Collectible.Code.ToString()));
            // Picking the block gives the holder item instead of the placed block.
            Assert.Equal(spruceHolder, filled.OnPickBlock(world, at).Item);

            // No oak holder item is registered: the legacy holder drops itself.
            world.BlockAccessor.SetBlock(legacyGround.BlockId, Wall.UpCopy());
            // Assert.Single requires exactly one drop, and it must be the legacy block itself.
            Assert.Equal(legacyGround, Assert.Single(legacyGround.GetDrops(world, Wall.UpCopy(), player)).Block);

            // Removing the stone that supports the holder and notifying the holder makes it fall,
            // leaving air.
            world.BlockAccessor.SetBlock(0, Wall);
            filled.OnNeighbourBlockChange(world, at, Wall);
            Assert.Equal(0, world.BlockAccessor.GetBlock(at).BlockId);
        }
    }
}
