/*
 * Tests the fire-fear mod against a test game host: config loading, which animals get the fear
 * behaviour, each species' reaction picked from probability tables, lit fire pits, thrown torches
 * and reactions to being hit. Start boots the host and writes any config into ModConfig before the
 * mod loads. It then fixes the world random, so each NextDouble roll returns the same number.
 * Animal spawns an agent with task AI and an animation manager at an X offset from a fixed point,
 * and PlayerWithTorch joins a player holding a lit torch. State is read from watched attributes:
 * the mode, the active and firebrave flags, and the seconds left. FearTheFireSystem keeps its
 * settings in static members that the tests read and one test writes.
 */
using System;
using System.IO;
using FearTheFireMod;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P053
{
    public class P053Tests
    {
        /// <summary>A world random that always rolls the same value, so the probability tables pick a known branch.</summary>
        class P053FixedRandom : Random
        {
            /// <summary>
            /// Only NextDouble is overridden. Other Random methods still give varied values.
            /// </summary>
            readonly double value;
            public P053FixedRandom(double value) { this.value = value; }
            public override double NextDouble() => value;
        }

        /// <summary>
        /// The config is written inside the setup callback, so the file exists before the mod
        /// system reads it. With no config the mod runs on its own defaults.
        /// </summary>
        static GameHost Start(double roll = 0.5, string config = null)
        {
            var host = TestHost.Start(typeof(FearTheFireSystem), "053_FearTheFireMod", h =>
            {
                if (config == null) return;
                Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig"));
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "BrasalixFearTheFireConfig.json"), config);
            });
            host.Server.WorldImpl.Rand = new P053FixedRandom(roll);
            return host;
        }

        /// <summary>
        /// The task AI behaviour is added here by hand. The animation manager is initialised so
        /// animation checks work. dx sets the distance along X from the fixed point: 5 is close, 40
        /// is used as out of range.
        /// </summary>
        static EntityAgent Animal(GameHost host, string code, double dx)
        {
            var e = (EntityAgent)host.Server.CreateEntity("EntityAgent", new AssetLocation(code));
            e.AddBehavior(new EntityBehaviorTaskAI(e));
            var anims = new AnimationManager();
            anims.Init(host.Server, e);
            e.AnimManager = anims;
            e.ServerPos.SetPos(512000 + dx, 120, 512000);
            host.Server.WorldImpl.SpawnEntity(e);
            return e;
        }

        static EntityPlayer PlayerWithTorch(GameHost host)
        {
            var p = host.Join("Tom");
            var torch = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:torch-basic-lit-up") });
            p.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(torch);
            return p.Entity;
        }

        /// <summary>
        /// Mode values, going by the comments below: 0 for none or back to normal, 1 idle watch, 2
        /// flee, 3 stay close.
        /// </summary>
        static int Mode(Entity e) => e.WatchedAttributes.GetInt("fearTheFire_mode");
        static AiTaskManager Tasks(Entity e) => e.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

        [Fact]
        public void StartKeepsStoredSettingsAndRewritesTheFileWithDescriptions()
        {
            // A stored radius of 10 is kept. A flee chance of 3 is clamped to 1. The file is then
            // rewritten with a "__desc" entry beside each setting.
            using var host = Start(config: "{\"DetectionRadius\": 10, \"ThrownTorchFleeChance\": 3}");

            Assert.Equal(10, FearTheFireSystem.DETECTION_RADIUS);
            Assert.Equal(1, FearTheFireSystem.THROWN_TORCH_CHANCE);
            var text = File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "BrasalixFearTheFireConfig.json"));
            Assert.Contains("DetectionRadius__desc", text);
        }

        [Fact]
        public void RaisedTorchAttachesFearToNearbyWolvesAndBearsOnly()
        {
            using var host = Start();
            PlayerWithTorch(host);
            var wolf = Animal(host, "game:wolf-male", 5);
            var sheep = Animal(host, "game:sheep-bighorn-male", 5);
            var farBear = Animal(host, "game:bear-male-brown", 40);

            // The wolf at 5 blocks gets the behaviour. The sheep is not a target species. The bear
            // at 40 blocks is outside the detection radius.
            host.Tick(250);

            Assert.True(wolf.HasBehavior<FearTheFireBehavior>());
            Assert.False(sheep.HasBehavior<FearTheFireBehavior>());
            Assert.False(farBear.HasBehavior<FearTheFireBehavior>());
            // An upper-case code still counts as a torch, so the match ignores case.
            Assert.True(FearTheFireSystem.IsTorch(new ItemStack(new Item { Code = new AssetLocation("game:TORCH-up") })));
        }

        [Fact]
        public void BearWatchesTheTorchThenTurnsFirebraveWhenTheTimerEnds()
        {
            // The timer (1 s) runs out while the torch is still up, or after it was lowered.
            foreach (var lowered in new[] { false, true })
            {
                // The bear's table is forced to idle watch, and the fear timer is 1 second.
                using var host = Start(config: "{\"BearProbIdleWatch\": 1, \"BearProbAttackAnyway\": 0, \"BearProbFlee\": 0, \"FearDurationSeconds\": 1}");
                var tom = PlayerWithTorch(host);
                var bear = Animal(host, "game:bear-male-brown", 5);

                host.Tick(300);

                Assert.Equal(1, Mode(bear)); // IdleWatch
                // Slot 7 holds the idle task and slot 6 the look-at task.
                Assert.IsType<AiTaskIdle>(Tasks(bear).ActiveTasksBySlot[7]);
                Assert.IsType<AiTaskLookAtEntityR>(Tasks(bear).ActiveTasksBySlot[6]);
                Assert.True(bear.AnimManager.IsAnimationActive("stand"));
                // Only the fear tasks may start while it watches.
                Assert.False(Tasks(bear).ShouldExecuteTask(new AiTaskFleeEntity(bear, null, null)));

                // In the second pass the torch is lowered before the timer ends. Either way the
                // bear ends up firebrave and no longer afraid.
                if (lowered) tom.Player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
                host.Tick(1000);

                Assert.False(bear.WatchedAttributes.GetBool("fearTheFire_active"));
                Assert.True(bear.WatchedAttributes.GetBool("fearTheFire_firebrave"));
            }
        }

        [Fact]
        public void TorchRaisedAgainWhileTheTimerRunsBringsBackTheWatch()
        {
            // No duration is set, so the default timer is still running when the torch comes back.
            using var host = Start(config: "{\"BearProbIdleWatch\": 1, \"BearProbAttackAnyway\": 0, \"BearProbFlee\": 0}");
            var tom = PlayerWithTorch(host);
            var bear = Animal(host, "game:bear-male-brown", 5);
            host.Tick(300);
            var slot = tom.Player.InventoryManager.ActiveHotbarSlot;
            var torch = slot.Itemstack;

            // Lowering the torch resets the mode to 0, but the fear is not over yet.
            slot.Itemstack = null;
            host.Tick(300);
            Assert.Equal(0, Mode(bear));
            slot.Itemstack = torch;
            host.Tick(300);

            Assert.Equal(1, Mode(bear)); // IdleWatch
            Assert.IsType<AiTaskIdle>(Tasks(bear).ActiveTasksBySlot[7]);
            // The idle task in slot 7 may run again.
            Assert.True(Tasks(bear).ShouldExecuteTask(Tasks(bear).ActiveTasksBySlot[7]));
        }

        [Fact]
        public void WolfOrbitsThePlayerOrFleesByItsTable()
        {
            // The wolf table is forced to stay close, which shows as path following with the run
            // animation.
            using var host = Start(config: "{\"WolfProbStayClose\": 1, \"WolfProbFlee\": 0}");
            PlayerWithTorch(host);
            var orbiting = Animal(host, "game:wolf-male", 5);
            host.Tick(300);

            Assert.Equal(3, Mode(orbiting)); // StayClose
            Assert.True(orbiting.GetBehavior<EntityBehaviorTaskAI>().PathTraverser.Active);
            Assert.True(orbiting.AnimManager.IsAnimationActive("run"));

            // Changes the static settings mid-test, so only the second wolf, spawned at -5 on the
            // other side, rolls flee.
            FearTheFireSystem.Config.WolfProbStayClose = 0;
            FearTheFireSystem.Config.WolfProbFlee = 1;
            var fleeing = Animal(host, "game:wolf-female", -5);
            host.Tick(3000);

            Assert.Equal(2, Mode(fleeing)); // Flee
            Assert.IsType<AiTaskFleeEntity>(Tasks(fleeing).ActiveTasksBySlot[7]);
            // The wolf spawned at X 511995, so this requires it to have moved more than 1 block
            // further away in 3 seconds.
            Assert.True(fleeing.ServerPos.X < 512000 - 6);
        }

        [Fact]
        public void LitFirepitMakesTheWolfRunAwayFromIt()
        {
            using var host = Start();
            host.Join("Tom");
            var wolf = Animal(host, "game:wolf-male", 5);
            // The cast gives direct access to the block entity map, so fire pits can be placed
            // without placing blocks.
            var ba = (BlockAccessor)host.Server.World.BlockAccessor;
            // The cold pit is found first; fleeing from it would lead towards the lit one.
            ba.BlockEntities[new BlockPos(512003, 120, 512000)] = new BlockEntityFirepit();
            var lit = new BlockPos(512008, 120, 512000);
            // A positive fuelBurnTime makes this pit lit. The wolf at +5 sits between the cold pit
            // at +3 and the lit one at +8.
            ba.BlockEntities[lit] = new BlockEntityFirepit { fuelBurnTime = 60 };

            // Without a torch the scan that attaches the behaviour runs every 5 s.
            host.Tick(5300);
            Assert.True(wolf.GetBehavior<EntityBehaviorTaskAI>().PathTraverser.Active);
            Assert.True(wolf.AnimManager.IsAnimationActive("run"));
            double before = wolf.ServerPos.DistanceTo(lit.ToVec3d());

            host.Tick(1000);
            // Within one more second, the distance to the lit pit must grow by over 1 block.
            Assert.True(wolf.ServerPos.DistanceTo(lit.ToVec3d()) > before + 1);
        }

        [Fact]
        public void LitFirepitScaresAFirebraveBearWhenTheSettingSaysSo()
        {
            // Gives a 1-second watch that ends in firebrave. FirepitsIgnoreFirebrave lets a lit
            // pit scare the bear anyway.
            using var host = Start(config: "{\"BearProbIdleWatch\": 1, \"BearProbAttackAnyway\": 0, \"BearProbFlee\": 0, \"FearDurationSeconds\": 1, \"FirepitsIgnoreFirebrave\": true}");
            PlayerWithTorch(host);
            var bear = Animal(host, "game:bear-male-brown", 5);
            host.Tick(1300);
            Assert.True(bear.WatchedAttributes.GetBool("fearTheFire_firebrave"));
            // The setting leaves it brave of the raised torch.
            host.Tick(500);
            Assert.False(bear.WatchedAttributes.GetBool("fearTheFire_active"));

            // The lit pit is 3 blocks from the bear, and in 2 seconds the distance must grow by
            // over 1 block.
            var lit = new BlockPos(512008, 120, 512000);
            ((BlockAccessor)host.Server.World.BlockAccessor).BlockEntities[lit] = new BlockEntityFirepit { fuelBurnTime = 60 };
            double before = bear.ServerPos.DistanceTo(lit.ToVec3d());
            host.Tick(2000);

            Assert.True(bear.ServerPos.DistanceTo(lit.ToVec3d()) > before + 1);
        }

        [Fact]
        public void ThrownTorchScaresAFirebraveWolfAgain()
        {
            // A roll of 0.1 is below the 0.2 chance, so seeing the thrown torch succeeds.
            using var host = Start(roll: 0.1, config: "{\"ThrownTorchFleeChance\": 0.2}");
            host.Join("Tom");
            var wolf = Animal(host, "game:wolf-male", 5);
            // The wolf starts firebrave, with the behaviour attached and initialised by hand,
            // since no raised torch will trigger the scan.
            wolf.WatchedAttributes.SetBool("fearTheFire_firebrave", true);
            var fear = new FearTheFireBehavior(wolf);
            wolf.AddBehavior(fear);
            fear.Initialize(wolf.Properties, null);
            var torch = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:torch-basic-lit-up") });
            // The torch is dropped 1 block past the wolf, at X 512006.
            host.Server.World.SpawnItemEntity(new ItemStack(torch), new Vec3d(512006, 120, 512000));

            host.Tick(50);

            Assert.False(wolf.WatchedAttributes.GetBool("fearTheFire_firebrave"));
            // Seeing the torch clears firebrave and starts a 20-second timer, compared to one
            // decimal place.
            Assert.Equal(20, wolf.WatchedAttributes.GetDouble("fearTheFire_secs"), 1);
            // The torch on the ground is the fire while the timer runs: the wolf keeps fleeing.
            host.Tick(1000);
            Assert.Equal(2, Mode(wolf)); // Flee
            Assert.IsType<AiTaskFleeEntity>(Tasks(wolf).ActiveTasksBySlot[7]);
        }

        [Fact]
        public void AttackOnAScaredAnimalFollowsTheRoll()
        {
            // 0.1 < 0.2: the attacked bear flees; 0.9: it reverts to vanilla and becomes firebrave.
            foreach (var (roll, mode, brave) in new[] { (0.1, 2, false), (0.9, 0, true) })
            {
                using var host = Start(config: "{\"BearProbIdleWatch\": 1, \"BearProbAttackAnyway\": 0, \"BearProbFlee\": 0}");
                var tom = PlayerWithTorch(host);
                var bear = Animal(host, "game:bear-male-brown", 5);
                host.Tick(300);
                // The random is swapped only after the watch began, so the species table used 0.5
                // and only the hit reaction uses the new roll.
                host.Server.WorldImpl.Rand = new P053FixedRandom(roll);

                var handling = EnumHandling.PassThrough;
                host.Server.EventImpl.TriggerPlayerInteractEntity(bear, tom.Player, tom.RightHandItemSlot, new Vec3d(), 1, ref handling);
                Assert.Equal(1, Mode(bear)); // a use (mode 1) is no attack
                // The argument 0 marks an attack, which is what triggers the roll.
                host.Server.EventImpl.TriggerPlayerInteractEntity(bear, tom.Player, tom.RightHandItemSlot, new Vec3d(), 0, ref handling);

                Assert.Equal(mode, Mode(bear));
                Assert.Equal(brave, bear.WatchedAttributes.GetBool("fearTheFire_firebrave"));
            }
        }
    }
}
