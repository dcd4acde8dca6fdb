/*
 * Tests for a water-powered panning machine mod, run in a test game host. Start loads the mod and
 * can write a config file. It then adds by hand the content the machine works with: a wooden pan
 * with a drop table, pannable gravel and sand, still water, a chest, an angled gear, the machine
 * in four facing variants and its top block. Place puts a machine at the fixed position At, Feed
 * hands it a stack through a right-click, and Internal reads its hidden washing and output slots
 * by reflection. The tests then drive it with timed ticks and a mechanical network, and check
 * chest contents, slots, sounds and blocks.
 */
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using PanningMachine;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Xunit;

namespace Tests.P061
{
    /// <summary>A plain four-slot container, as a chest in front of the machine.</summary>
    public class P061Chest : BlockEntityContainer
    {
        /// <summary>
        /// Four slots, made with no inventory id and no API; the tests only read it, summing nugget
        /// stacks across all slots.
        /// </summary>
        readonly InventoryGeneric inv = new InventoryGeneric(4, null, null);
        public override InventoryBase Inventory => inv;
        public override string InventoryClassName => "p061chest";
    }

    public class P061PanningMachineTests
    {
        /// <summary>
        /// Calls that hand this position to game code pass At.Copy() or a neighbour copy, because
        /// BlockPos is mutable and a callee changing it would move the shared target.
        /// </summary>
        static readonly BlockPos At = new BlockPos(10, 5, 10);

        /// <summary>The part started with the given config; the world holds the pan's drop table, gravel, sand, water, a chest and the machine's blocks.</summary>
        static GameHost Start(string config = null)
        {
            // The setup callback writes the given JSON under the mod config folder as
            // PanningMachineConfigData.json; with a null config the test writes no file.
            var host = TestHost.Start(typeof(PanningMachineModSystem), "061_PanningMachine", h =>
            {
                if (config == null) return;
                Directory.CreateDirectory(GamePaths.ModConfig);
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "PanningMachineConfigData.json"), config);
            });
            var world = host.Server.WorldImpl;
            // These names must match the EntityClass values below: the top block uses MPMultiblock
            // and the chest uses p061chest.
            host.Server.RegisterBlockEntityClass("MPMultiblock", typeof(BEMPMultiblock));
            host.Server.RegisterBlockEntityClass("p061chest", typeof(P061Chest));
            world.AddItem(new Item { Code = new AssetLocation("game:nugget-nativecopper") });
            world.AddItem(new Item { Code = new AssetLocation("game:stone-granite") });
            // Gravel always yields one copper nugget (avg 1, var 0). Sand yields stone-{rocktype},
            // which the second test reads back as stone-granite from the sand's rock variant.
            world.AddBlock(new Block
            {
                Code = new AssetLocation("game:pan-wooden"),
                Attributes = new JsonObject(JToken.Parse(@"{ panningDrops: {
                    'gravel-*': [ { type: 'item', code: 'game:nugget-nativecopper', chance: { avg: 1, var: 0 } } ],
                    'sand-*': [ { type: 'item', code: 'game:stone-{rocktype}', chance: { avg: 1, var: 0 } } ] } }"))
            });
            // Both blocks get the rock variant granite and the pannable attribute that the machine
            // accepts.
            foreach (var kind in new[] { "gravel", "sand" })
                world.AddBlock(new Block { Code = new AssetLocation("game:" + kind + "-granite"), VariantStrict = { ["rock"] = "granite" }, Attributes = new JsonObject(JToken.Parse("{ pannable: true }")) });
            // Whether a block of this water sits beside the machine is what the washing tests
            // switch on and off.
            world.AddBlock(new Block { Code = new AssetLocation("game:water-still-7"), LiquidCode = "water" });
            world.AddBlock(new Block { Code = new AssetLocation("game:chest"), EntityClass = "p061chest" });
            // Placed north of the machine in the placement test as its power neighbour.
            world.AddBlock(new BlockAngledGears { Code = new AssetLocation("game:angledgears-s") });
            // Makes one machine block per facing, each with the machine's block entity class and
            // mechanical behavior, so placement can switch between variants.
            foreach (var side in new[] { "north", "east", "south", "west" })
            {
                world.AddBlock(new BlockPanningMachine
                {
                    Code = new AssetLocation("panningmachine:panningmachine-" + side),
                    VariantStrict = { ["side"] = side },
                    EntityClass = "panningmachine.BEPanningMachine",
                    BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "panningmachine.BEBehaviorPanningMachine" } }
                });
            }
            // The top block is built from the class the mod registered under this name, then given
            // its code and the multiblock entity class.
            var top = (Block)System.Activator.CreateInstance(host.Server.Registered.GetBlockClass("panningmachine.BlockMPMultiblockPanningMachine"));
            top.Code = new AssetLocation("panningmachine:panningmachinetop");
            top.EntityClass = "MPMultiblock";
            world.AddBlock(top);
            // The joined player is later found by the uid "uid-Miner".
            host.Join("Miner");
            return host;
        }

        static Block BlockOf(GameHost host, string code) => host.Server.World.GetBlock(new AssetLocation(code));
        static IPlayer Miner(GameHost host) => host.Server.World.PlayerByUid("uid-Miner");

        /// <summary>
        /// Goes through the block's own TryPlaceBlock, asserts it worked and returns the block
        /// entity at At; the variant placed can differ from the side asked for.
        /// </summary>
        static BEPanningMachine Place(GameHost host, string side = "north")
        {
            string failure = null;
            Assert.True(BlockOf(host, "panningmachine:panningmachine-" + side).TryPlaceBlock(host.Server.World, Miner(host), null, new BlockSelection { Position = At.Copy() }, ref failure));
            return host.Server.World.BlockAccessor.GetBlockEntity(At) as BEPanningMachine;
        }

        /// <summary>The machine's internal inventory: [0] the item being washed, [1] the output.</summary>
        static InventoryBase Internal(BEPanningMachine machine)
            => (InventoryBase)typeof(BEPanningMachine).GetProperty("InternalInventory", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(machine);

        /// <summary>
        /// Sets a block by code straight into the world, with no placement checks.
        /// </summary>
        static void Set(GameHost host, string code, BlockPos pos) => host.Server.World.BlockAccessor.SetBlock(BlockOf(host, code).BlockId, pos);

        /// <summary>
        /// Puts count of the block in the miner's active hotbar slot and right-clicks the machine;
        /// OnInteract must report the click as handled.
        /// </summary>
        static void Feed(GameHost host, BEPanningMachine machine, string code, int count)
        {
            var hand = Miner(host).InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(BlockOf(host, code), count);
            Assert.True(machine.OnInteract(Miner(host), new BlockSelection { Position = At.Copy() }));
        }

        [Fact]
        public void PoweredMachineInWaterWashesEachItemIntoTheFrontContainer()
        {
            // One-unit interval and speed keep the run short; MaxPanningProcesses is set to 2.
            using var host = Start("{ PanningInterval: 1, SpeedMultiplier: 1, MaxPanningProcesses: 2 }");
            var machine = Place(host);
            Set(host, "game:water-still-7", At.EastCopy());
            // A north-facing machine has its front to the north, so the chest there is the output
            // target.
            Set(host, "game:chest", At.NorthCopy());
            Feed(host, machine, "game:gravel-granite", 2);
            // An empty hand shows that both gravel went in on one click.
            Assert.True(Miner(host).InventoryManager.ActiveHotbarSlot.Empty);
            // Joining a network at speed 1 supplies the power; the speed test shows the machine
            // lowers that speed on joining.
            machine.GetBehavior<BEBehaviorMPBase>().JoinNetwork(new MechanicalNetwork { Speed = 1 });

            host.Tick(20000);

            var chest = (P061Chest)host.Server.World.BlockAccessor.GetBlockEntity(At.NorthCopy());
            // Two fed gravel end as four nuggets in the chest, matched by four panning sounds
            // below.
            Assert.Equal(4, chest.Inventory.Sum(s => s.Itemstack?.Collectible.Code.Path == "nugget-nativecopper" ? s.StackSize : 0));
            Assert.True(machine.Inventory[0].Empty);
            // Both the input slot and the internal washing slot must be empty, so nothing is left
            // mid-wash.
            Assert.True(Internal(machine)[0].Empty);
            Assert.Equal(4, host.Server.WorldImpl.Sounds.Count(s => s.Contains("panning")));
        }

        [Fact]
        public void DryMachineWaitsAndAFullOutputBlocksUntilTakenByHand()
        {
            using var host = Start("{ PanningInterval: 1, SpeedMultiplier: 1 }");
            var machine = Place(host);
            Feed(host, machine, "game:sand-granite", 1);
            machine.GetBehavior<BEBehaviorMPBase>().JoinNetwork(new MechanicalNetwork { Speed = 1 });

            // Powered but dry, the one sand is still in the input slot after 5000 ms.
            host.Tick(5000);
            Assert.Equal(1, machine.Inventory[0].StackSize);
            var info = new StringBuilder();
            machine.GetBlockInfo(Miner(host), info);
            // The block info text carries a water-required line, matched here in its key form.
            Assert.Contains("panningmachine:water: panningmachine:required", info.ToString());

            Set(host, "game:water-still-7", At.EastCopy());
            host.Tick(10000);
            // No container in front: the one drop ({rocktype} from the sand's rock) waits in the output slot and blocks further washes.
            Assert.Equal("stone-granite", Internal(machine)[1].Itemstack.Collectible.Code.Path);
            // Only one panning sound, because the filled output slot stops any further wash.
            Assert.Equal(1, host.Server.WorldImpl.Sounds.Count(s => s.Contains("panning")));

            // With an empty hand the right-click takes the waiting output into the hand instead of
            // feeding.
            Miner(host).InventoryManager.ActiveHotbarSlot.Itemstack = null;
            machine.OnInteract(Miner(host), new BlockSelection { Position = At.Copy() });
            Assert.True(Internal(machine)[1].Empty);
            Assert.Equal("stone-granite", Miner(host).InventoryManager.ActiveHotbarSlot.Itemstack.Collectible.Code.Path);
        }

        [Fact]
        public void PlacementConnectsToPowerAndBuildsTheTopWhichBreaksBothParts()
        {
            using var host = Start();
            var access = host.Server.World.BlockAccessor;
            Set(host, "game:angledgears-s", At.NorthCopy());
            Place(host);

            // Asked for north, the machine is placed as the west variant beside the gear.
            Assert.Equal("panningmachine:panningmachine-west", access.GetBlock(At).Code.ToString());
            // Placement also sets the top block above, whose multiblock entity points back at the
            // machine's position.
            Assert.Equal(At, ((BEMPMultiblock)access.GetBlockEntity(At.UpCopy())).Principal);
            var machine = (BEPanningMachine)access.GetBlockEntity(At);
            machine.Inventory[0].Itemstack = new ItemStack(BlockOf(host, "game:gravel-granite"), 3);

            // Breaking the top removes both blocks (id 0 is air) and drops the three gravel held
            // in the input slot as one item entity.
            access.GetBlock(At.UpCopy()).OnBlockBroken(host.Server.World, At.UpCopy(), null);
            Assert.Equal(0, access.GetBlock(At).BlockId);
            Assert.Equal(0, access.GetBlock(At.UpCopy()).BlockId);
            Assert.Contains(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>(), e => e.Itemstack.Collectible.Code.Path == "gravel-granite" && e.Itemstack.StackSize == 3);

            // With a block two above At, placing a machine fails with the code notreplaceable.
            Set(host, "game:chest", At.UpCopy(2));
            string failure = null;
            Assert.False(BlockOf(host, "panningmachine:panningmachine-north").TryPlaceBlock(host.Server.World, Miner(host), null, new BlockSelection { Position = At.Copy() }, ref failure));
            Assert.Equal("notreplaceable", failure);

            // A top with no machine under it breaks at once.
            var lone = At.EastCopy(3);
            Set(host, "panningmachine:panningmachinetop", lone);
            // Of the full 1f resistance passed in, nothing remains.
            Assert.Equal(0f, access.GetBlock(lone).OnGettingBroken(Miner(host), new BlockSelection { Position = lone }, null, 1f, 0.1f, 0));
        }

        [Fact]
        public void FastNetworksAreSlowedToTheMachinesTopSpeed()
        {
            using var host = Start();
            var behavior = Place(host).GetBehavior<BEBehaviorMPBase>();
            var fast = new MechanicalNetwork { Speed = 1, clientSpeed = 1 };
            behavior.JoinNetwork(fast);
            // A speed-1 network is cut to 0.625 on both Speed and clientSpeed when the machine
            // joins.
            Assert.Equal(0.625f, fast.Speed, 4);
            Assert.Equal(0.625f, fast.clientSpeed, 4);

            // At 0.5, below that cap, the speed is left as it was.
            var slow = new MechanicalNetwork { Speed = 0.5f };
            behavior.JoinNetwork(slow);
            Assert.Equal(0.5f, slow.Speed);
            // The machine's resistance reads 0.085.
            Assert.Equal(0.085f, behavior.GetResistance());
        }

        [Fact]
        public void DroppedPannableItemsAreAbsorbedUpToAStack()
        {
            using var host = Start();
            var machine = Place(host);
            var world = host.Server.World;
            var gravel = BlockOf(host, "game:gravel-granite");
            // The input slot is two short of a full stack.
            machine.Inventory[0].Itemstack = new ItemStack(gravel, gravel.MaxStackSize - 2);
            var dropped = (EntityItem)world.SpawnItemEntity(new ItemStack(gravel, 5), At.UpCopy(3));
            var block = world.BlockAccessor.GetBlock(At);

            // With isImpact false the collision absorbs nothing: the dropped stack stays at 5.
            block.OnEntityCollide(world, dropped, At, BlockFacing.UP, new Vec3d(), false);
            Assert.Equal(5, dropped.Itemstack.StackSize);
            // On impact only the two free places are filled: 5 becomes 3 on the ground, and the
            // entity lives on.
            block.OnEntityCollide(world, dropped, At, BlockFacing.UP, new Vec3d(), true);
            Assert.Equal(gravel.MaxStackSize, machine.Inventory[0].StackSize);
            Assert.Equal(3, dropped.Itemstack.StackSize);
            Assert.True(dropped.Alive);

            machine.Inventory[0].Itemstack = null;
            // With the slot empty again, all three are taken and the item entity is removed.
            block.OnEntityCollide(world, dropped, At, BlockFacing.UP, new Vec3d(), true);
            Assert.Equal(3, machine.Inventory[0].StackSize);
            Assert.False(dropped.Alive);
        }
    }
}
