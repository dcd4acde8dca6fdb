/*
 * Tests for a companion locust mod: an ownable locust entity, hacking-spear command modes, pickup
 * and replacement as an item, and AI tasks for guarding, excavation, directed attacks and
 * prospecting. Start registers the locust entity type, joins Tom at Home and waits out the start
 * of the click cooldown. Locust spawns one with the commandable behavior, health and task AI, and
 * by default ties it to Tom as guard and owner. Spear and Hit select a tool mode and swing, then
 * tick past the cooldown. Most tests then tick the host and read watched attributes, positions,
 * blocks, stats or chat messages. Dispose takes off the mod's Harmony patches after each test.
 */
using System.Linq;
using HarmonyLib;
using RepairableLocust;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P063
{
    public class P063RepairableLocustTests : System.IDisposable
    {
        /// <summary>
        /// Entity code that Start maps to the locust class and that Locust spawns with.
        /// </summary>
        static readonly AssetLocation LocustCode = new AssetLocation("game:locust-hacked");
        /// <summary>
        /// The .5 offsets put Tom in the middle of block 512000; blocks at y 119 lie directly under
        /// Home's height of 120.
        /// </summary>
        static readonly Vec3d Home = new Vec3d(512000.5, 120, 512000.5);

        // Each test takes the part's patches off again, also where its host stays up.
        public void Dispose() => new Harmony("allarix.repairablelocust").UnpatchAll("allarix.repairablelocust");

        /// <summary>
        /// Returns a host in which Tom stands at Home and 300 ms have passed.
        /// </summary>
        static GameHost Start()
        {
            var host = TestHost.Start(typeof(RepairableLocust.RepairableLocust), "063_RepairableLocust");
            // Maps the locust code to the entity class so CreateEntity and respawns resolve.
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = LocustCode, Class = "EntityRepairableLocust" });
            host.Join("Tom").Entity.TeleportTo(Home);
            // Commands wait out the shared 250 ms click cooldown, counted from time 0.
            host.Tick(300);
            return host;
        }

        /// <summary>
        /// The joined player is found by the uid "uid-Tom".
        /// </summary>
        static EntityPlayer Tom(GameHost host) => host.Server.World.PlayerByUid("uid-Tom").Entity;

        /// <summary>A locust owned and guarding Tom, at the offset from Tom.</summary>
        static EntityRepairableLocust Locust(GameHost host, double dx = 2, double dz = 0, bool owned = true)
        {
            // The commandable behavior name is passed as the entity's behavior.
            var e = (EntityRepairableLocust)host.Server.CreateEntity("EntityRepairableLocust", LocustCode, "repairablelocustcommandable");
            // The ownership group attribute lets ClaimOwnership below file the locust under
            // "repairlocust".
            e.Properties.Attributes = JsonObject.FromJson("{ \"ownershipGroup\": \"repairlocust\" }");
            e.AddBehavior(new EntityBehaviorHealth(e));
            e.AddBehavior(new EntityBehaviorTaskAI(e));
            e.TeleportTo(Home.AddCopy(dx, 0, dz));
            // The guard link is set before spawning; ownership is claimed only after the entity is
            // in the world.
            if (owned) e.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");
            host.Server.WorldImpl.SpawnEntity(e);
            if (owned) host.Server.ModLoader.GetModSystem<ModSystemEntityOwnership>().ClaimOwnership(e, Tom(host));
            return e;
        }

        static ItemSlot Spear(GameHost host, int toolMode)
        {
            // Reuses the spear if an earlier call registered it, else adds it, so a test can
            // switch modes many times.
            var spear = (ItemHackingSpear)host.Server.World.GetItem(new AssetLocation("game:hackingspear")) ?? host.Server.WorldImpl.AddItem(new ItemHackingSpear { Code = new AssetLocation("game:hackingspear") });
            var slot = Tom(host).Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(spear);
            // Mode indexes follow the list asserted in the first test: 0 hit, 1 call, 2 passive, 3
            // directedattack, 4 markexcavation.
            spear.SetToolMode(slot, Tom(host).Player, null, toolMode);
            return slot;
        }

        /// <summary>
        /// A left-click with the held item, followed by 300 ms so the next command is past the 250
        /// ms cooldown.
        /// </summary>
        static void Hit(GameHost host, ItemSlot slot)
        {
            var handling = EnumHandHandling.NotHandled;
            slot.Itemstack.Collectible.OnHeldAttackStart(slot, Tom(host), null, null, ref handling);
            host.Tick(300);
        }

        [Fact]
        public void SpearGetsTheThreeCommandModesOnceAndTheCallbackAnimation()
        {
            using var host = Start();
            var slot = Spear(host, 2);
            var spear = slot.Itemstack.Collectible;

            // The spear lists five modes, the last three being passive, directedattack and
            // markexcavation.
            Assert.Equal(new[] { "hit", "call", "passive", "directedattack", "markexcavation" }, spear.GetToolModes(slot, null, null).Select(m => m.Code.Path));
            // In mode 2 the third-person hit animation is the callback swing; in mode 0 it goes
            // back to breakhand.
            Assert.Equal("hackingspear-callback", spear.GetHeldTpHitAnimation(slot, Tom(host)));
            spear.SetToolMode(slot, Tom(host).Player, null, 0);
            Assert.Equal("breakhand", spear.GetHeldTpHitAnimation(slot, Tom(host)));
        }

        [Fact]
        public void SpearCommandsTogglePassiveDirectAttacksAndQueueExcavation()
        {
            using var host = Start();
            var tom = Tom(host);
            // near is 2 blocks east of Tom; stranger is 5 blocks north.
            var near = Locust(host);
            var stranger = Locust(host, 0, -5);
            stranger.WatchedAttributes.SetString("guardedPlayerUid", "uid-Ann");
            // The stranger guards Ann, and its selection box lets Tom's look ray strike it.
            stranger.SetSelectionBox(1, 2);

            // Passive mode toggles only on Tom's locust, not on the one guarding Ann.
            Hit(host, Spear(host, 2));
            Assert.True(near.WatchedAttributes.GetBool("passiveMode"));
            Assert.False(stranger.WatchedAttributes.GetBool("passiveMode"));

            // Tom looks north (-Z) at the stranger 5 blocks away.
            Hit(host, Spear(host, 3));
            // The ordered target is valid at first, and after 300001 ms it is no longer returned.
            Assert.Same(stranger, DirectedTargetUtil.GetValidDirectedTarget(near));
            host.Tick(300001);
            Assert.Null(DirectedTargetUtil.GetValidDirectedTarget(near));

            // Marking a block while pointing at it queues it for excavation; the same mark while
            // sneaking empties the queue.
            tom.BlockSelection = new BlockSelection(new BlockPos(512003, 119, 512000), BlockFacing.UP, null);
            Hit(host, Spear(host, 4));
            Assert.Contains(near.ExcavationQueue, n => n.Pos == new BlockPos(512003, 119, 512000));
            tom.Controls.Sneak = true;
            Hit(host, Spear(host, 4));
            Assert.Empty(near.ExcavationQueue);
        }

        [Fact]
        public void ACallbackSwingAtNothingClearsEveryCompanionsDirectedTarget()
        {
            using var host = Start();
            var first = Locust(host);
            var second = Locust(host, -2);
            // The two locusts target each other, so both have an order to clear.
            first.WatchedAttributes.SetLong("directTargetEntityId", second.EntityId);
            second.WatchedAttributes.SetLong("directTargetEntityId", first.EntityId);
            // The callback animation is already playing when the directed-attack swing lands on no
            // entity.
            Tom(host).AnimManager.StartAnimation("hackingspear-callback");

            Hit(host, Spear(host, 3));
            Assert.False(first.WatchedAttributes.HasAttribute("directTargetEntityId"));
            Assert.False(second.WatchedAttributes.HasAttribute("directTargetEntityId"));
        }

        [Fact]
        public void StoppingTheGameTakesThePatchesOff()
        {
            // Disposing the host alone must leave no patches under the mod's Harmony id, checked
            // before the test's own Dispose runs.
            Start().Dispose();
            Assert.False(Harmony.HasAnyPatches("allarix.repairablelocust"));
        }

        [Fact]
        public void HeavyHitsAreCappedButHugeOnesAndHealingPassWhole()
        {
            using var host = Start();
            var locust = Locust(host);
            var health = locust.GetBehavior<EntityBehaviorHealth>();
            health.MaxHealth = 1000;
            health.Health = 500;

            // From 500: a 12 hit costs 5 (495), a 3 hit costs 3 (492), and a 150 hit costs the
            // full 150 (342).
            locust.ReceiveDamage(new DamageSource { Type = EnumDamageType.PiercingAttack }, 12);
            Assert.Equal(495, health.Health);
            // Each hit that lands leaves the locust immune for a moment.
            host.Tick(600);
            locust.ReceiveDamage(new DamageSource { Type = EnumDamageType.PiercingAttack }, 3);
            Assert.Equal(492, health.Health);
            host.Tick(600);
            locust.ReceiveDamage(new DamageSource { Type = EnumDamageType.PiercingAttack }, 150);
            Assert.Equal(342, health.Health);
        }

        [Fact]
        public void OwnerPicksTheLocustUpAndOnlyATinkererPlacesItBack()
        {
            using var host = Start();
            var tom = Tom(host);
            var item = host.Server.WorldImpl.AddItem(new ItemPickupRepairableLocust { Code = new AssetLocation("repairablelocust:creature-locust-hacked") });
            var locust = Locust(host);
            // The first slot of a fresh backpack inventory for Tom receives the picked-up locust.
            var bag = new InventoryPlayerBackpacks("backpack", "uid-Tom", host.Server)[0];

            // The owner's interact turns the locust into the item and removes the entity.
            locust.OnInteract(tom, bag, new Vec3d(), EnumInteractMode.Interact);
            Assert.Equal(item, bag.Itemstack.Item);
            Assert.Null(host.Server.World.GetEntityById(locust.EntityId));

            var at = new BlockSelection(new BlockPos(512010, 119, 512000), BlockFacing.UP, null);
            var handling = EnumHandHandling.NotHandled;
            // Without the tinkerer trait the held-interact does not place it, so the slot keeps
            // the item.
            item.OnHeldInteractStart(bag, tom, at, null, true, ref handling);
            Assert.False(bag.Empty);

            host.Server.ModLoader.GetModSystem<CharacterSystem>().characterClasses.Add(new CharacterClass { Code = "tinkerer", Traits = { "tinkerer" } });
            tom.WatchedAttributes.SetString("characterClass", "tinkerer");
            // Tom as tinkerer places it, the slot empties, and exactly one locust entity exists
            // again.
            item.OnHeldInteractStart(bag, tom, at, null, true, ref handling);
            Assert.True(bag.Empty);
            var placed = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityRepairableLocust>().Single();
            // Placed at the centre of the block above the selected one (y 119, face up, so y 120),
            // and owned by Tom.
            Assert.Equal(new Vec3d(512010.5, 120, 512000.5), placed.ServerPos.XYZ);
            Assert.Equal("uid-Tom", placed.WatchedAttributes.GetTreeAttribute("ownedby").GetString("uid"));
        }

        [Fact]
        public void GuardAiOnlySensesWhatAttacksTheGuardedPlayer()
        {
            using var host = Start();
            var locust = Locust(host);
            var wolf = (EntityAgent)host.Server.CreateEntity("EntityAgent", new AssetLocation("game:wolf"));
            wolf.AddBehavior(new EntityBehaviorTaskAI(wolf));
            wolf.TeleportTo(Home.AddCopy(4, 0, 0));
            host.Server.WorldImpl.SpawnEntity(wolf);
            // A guard seek task on the locust with a wildcard entity list.
            var seek = new AiTaskSeekTargetingEntityRepairableLocust(locust, JsonObject.FromJson("{ \"entityCodes\": [\"*\"] }"), null);
            // Fill in the guarded player (re-read on about one call in ten).
            for (int i = 0; i < 100; i++) seek.ShouldExecute();

            // A wolf doing nothing is not sensed.
            Assert.False(seek.CanSense(wolf, 10));
            var hunt = new AiTaskSeekEntity(wolf, null, null) { targetEntity = Tom(host) };
            wolf.GetBehavior<EntityBehaviorTaskAI>().TaskManager.ActiveTasksBySlot[0] = hunt;
            // Once the wolf's slot-0 task hunts Tom it is sensed; Tom himself never is, and
            // passive mode stops sensing altogether.
            Assert.True(seek.CanSense(wolf, 10));
            Assert.False(seek.CanSense(Tom(host), 10));
            locust.WatchedAttributes.SetBool("passiveMode", true);
            Assert.False(seek.CanSense(wolf, 10));
        }

        [Fact]
        public void CallingBringsAFarLocustBackAndResetsItsOrders()
        {
            using var host = Start();
            var far = Locust(host, 100, 0);
            // A sit order and a directed target that calling must clear.
            far.WatchedAttributes.SetBool("commandSit", true);
            far.WatchedAttributes.SetLong("directTargetEntityId", 5);

            var handling = EnumHandHandling.NotHandled;
            var slot = Spear(host, 0);
            // A right-click with the spear, here in mode 0, calls the locust from 100 blocks away
            // to within 2 of Tom.
            slot.Itemstack.Collectible.OnHeldInteractStart(slot, Tom(host), null, null, true, ref handling);

            Assert.True(far.ServerPos.DistanceTo(Tom(host).ServerPos) < 2);
            // Calling also clears the sit order and removes the directed target.
            Assert.False(far.WatchedAttributes.GetBool("commandSit"));
            Assert.False(far.WatchedAttributes.HasAttribute("directTargetEntityId"));
        }

        /// <summary>
        /// Adds a plain block with a material and optional JSON attributes.
        /// </summary>
        static Block AddBlock(GameHost host, string code, EnumBlockMaterial material, string attributes = null)
            => host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation(code), BlockMaterial = material, Attributes = attributes == null ? null : JsonObject.FromJson(attributes) });

        /// <summary>
        /// Sets a block at exact coordinates with no placement checks.
        /// </summary>
        static void Set(GameHost host, Block block, int x, int y, int z) => host.Server.World.BlockAccessor.SetBlock(block.BlockId, new BlockPos(x, y, z));

        /// <summary>
        /// Builds the task through its (entity, config, null) constructor by reflection, then adds
        /// it to the locust's task manager.
        /// </summary>
        static T AddTask<T>(EntityRepairableLocust locust, string config) where T : IAiTask
        {
            var task = (T)System.Activator.CreateInstance(typeof(T), locust, JsonObject.FromJson(config), null);
            locust.GetBehavior<EntityBehaviorTaskAI>().TaskManager.AddTask(task);
            return task;
        }

        /// <summary>
        /// A right-click on the locust with the given slot; the Controls set on the player pick
        /// what it means.
        /// </summary>
        static void Interact(EntityRepairableLocust locust, EntityPlayer by, ItemSlot slot) => locust.OnInteract(by, slot, new Vec3d(), EnumInteractMode.Interact);

        [Fact]
        public void OwnerSneakClickTogglesSittingWhichHoldsBackAllButIdleTasks()
        {
            using var host = Start();
            // The first 1500 ms let the click cooldown pass before any click.
            host.Tick(1500);
            var locust = Locust(host);
            var ann = host.Join("Ann").Entity;
            var commandable = locust.GetBehavior<EntityBehaviorRepairableLocustCommandable>();
            var tasks = locust.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
            var seek = new AiTaskSeekEntity(locust, null, null);
            var idle = new AiTaskIdle(locust, null, null);
            // Ann clicks first, then Tom, both sneaking with the right button down.
            foreach (var who in new[] { ann, Tom(host) })
            {
                who.Controls.Sneak = true;
                who.Controls.RightMouseDown = true;
                Interact(locust, who, new DummySlot());
            }

            // Sit ends true, so only one of the two clicks took effect.
            Assert.True(commandable.Sit);
            // While sitting, the seek task is held back but idle may still run, and the info text
            // reads "Waits".
            Assert.False(tasks.ShouldExecuteTask(seek));
            Assert.True(tasks.ShouldExecuteTask(idle));
            var info = new System.Text.StringBuilder();
            commandable.GetInfoText(info);
            Assert.Contains("Waits", info.ToString());

            // After the cooldown Tom clicks again with the same controls still held, and sitting
            // ends.
            host.Tick(1500);
            Interact(locust, Tom(host), new DummySlot());
            Assert.False(commandable.Sit);
            // With sitting off, seek may run and the info text names Tom as followed.
            Assert.True(tasks.ShouldExecuteTask(seek));
            info.Clear();
            commandable.GetInfoText(info);
            Assert.Contains("Follows Tom", info.ToString());
        }

        [Fact]
        public void MetalPartsReviveARodRestoresAWornDrillAndSprintClickTogglesTheLight()
        {
            using var host = Start();
            var locust = Locust(host);
            // lightHsv gives the colour the light toggle uses.
            locust.Properties.Attributes = JsonObject.FromJson("{ \"ownershipGroup\": \"repairlocust\", \"lightHsv\": [7, 4, 12] }");
            var parts = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:metal-parts") });
            var rod = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:rod-tinbronze") });
            var tom = Tom(host);

            // Metal parts on a dead locust revive it and use one of the two.
            locust.Die();
            var hand = new DummySlot(new ItemStack(parts, 2));
            Interact(locust, tom, hand);
            Assert.True(locust.Alive);
            Assert.Equal(1, hand.StackSize);

            // Each click waits out the cooldown first.
            host.Tick(300);
            hand = new DummySlot(new ItemStack(rod, 2));
            Interact(locust, tom, hand);
            // A rod restores the drill to 2000.
            Assert.Equal(2000, locust.drilldurability);
            host.Tick(300);
            Interact(locust, tom, hand);
            // After both rod clicks one rod is left.
            Assert.Equal(1, hand.StackSize);

            // The light starts off; sprint plus right-click turns it on with the HSV values from
            // the attributes, as bytes.
            Assert.Null(locust.LightHsv);
            host.Tick(1500);
            tom.Controls.Sprint = true;
            tom.Controls.RightMouseDown = true;
            Interact(locust, tom, new DummySlot());
            Assert.Equal(new byte[] { 7, 4, 12 }, locust.LightHsv);
            // A second click within the cooldown is ignored.
            Interact(locust, tom, new DummySlot());
            Assert.NotNull(locust.LightHsv);
            // Past the cooldown the same click turns the light off again.
            host.Tick(1500);
            Interact(locust, tom, new DummySlot());
            Assert.Null(locust.LightHsv);
        }

        [Fact]
        public void WalkSpeedFollowsTheBlockUnderfootButNotAMetalSpike()
        {
            using var host = Start();
            var locust = Locust(host);
            var mud = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:mud"), WalkSpeedMultiplier = 0.5f });
            var spike = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:metalspike-iron"), WalkSpeedMultiplier = 0.2f });

            // The locust stands at x 512002.5, so this block is under it; after 200 ms mud gives
            // 0.5.
            Set(host, mud, 512002, 119, 512000);
            host.Tick(200);
            Assert.Equal(0.5, locust.GetWalkSpeedMultiplier(), 6);
            Set(host, spike, 512002, 119, 512000);
            host.Tick(200);
            // Over the metal spike the multiplier stays at 1, not 0.2.
            Assert.Equal(1, locust.GetWalkSpeedMultiplier(), 6);
        }

        [Fact]
        public void UnownedLocustTurnsBackIntoTheWildOneWhileAGuardingOneClaimsItsPlayer()
        {
            using var host = Start();
            // Registers the wild locust type that an unowned locust turns into.
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = new AssetLocation("game:locust"), Class = "EntityAgent" });
            var wild = Locust(host, 5, 0, owned: false);
            var guarding = Locust(host, -5, 0, owned: false);
            guarding.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");

            // After 50 ms the unowned, unguarded locust is gone and a game:locust stands at its
            // position.
            host.Tick(50);
            Assert.Null(host.Server.World.GetEntityById(wild.EntityId));
            var replaced = host.Server.WorldImpl.LoadedEntities.Values.Single(e => e.Code.Path == "locust");
            Assert.Equal(Home.AddCopy(5, 0, 0), replaced.Pos.XYZ);
            // The one guarding Tom stays and gets Tom as owner.
            Assert.True(guarding.Alive);
            Assert.Equal("uid-Tom", guarding.WatchedAttributes.GetTreeAttribute("ownedby").GetString("uid"));
        }

        [Fact]
        public void UnownedLocustWithNoWildTypeStaysWithoutError()
        {
            using var host = Start();
            var locust = Locust(host, 5, 0, owned: false);

            // With no wild type registered, the unowned locust lives on and the host logs no
            // errors.
            host.Tick(50);
            Assert.True(locust.Alive);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void ExcavationAiDigsTheQueueAlongTheVeinUntilItsDecayRunsOut()
        {
            using var host = Start();
            var floor = AddBlock(host, "game:cobblestone-granite", EnumBlockMaterial.Stone);
            var ore = AddBlock(host, "game:ore-poor-nativecopper-granite", EnumBlockMaterial.Ore);
            var hard = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-obsidian"), BlockMaterial = EnumBlockMaterial.Stone, RequiredMiningTier = 4 });
            // A floor under the whole work area at y 119.
            for (int x = 511998; x <= 512008; x++) for (int z = 511998; z <= 512002; z++) Set(host, floor, x, 119, z);
            // An ore vein of three blocks at x 512004 to 512006, level with the locust.
            for (int x = 512004; x <= 512006; x++) Set(host, ore, x, 120, 512000);
            // Obsidian with mining tier 4 at the other end.
            Set(host, hard, 511998, 120, 512000);
            var locust = Locust(host);
            // A drill durability of 10 leaves room for the two blocks the run should dig.
            locust.drilldurability = 10;
            AddTask<AiTaskExcavateQueuedBlocks>(locust, "{ \"priority\": 1 }");
            // The node at the obsidian is given 2, the ore node 1.
            locust.ExcavationQueue.Enqueue(new ExcavationNode(new BlockPos(511998, 120, 512000), 2));
            locust.ExcavationQueue.Enqueue(new ExcavationNode(new BlockPos(512004, 120, 512000), 1));

            host.Tick(20_000);
            var acc = host.Server.World.BlockAccessor;
            // The obsidian stays whole.
            Assert.Equal("rock-obsidian", acc.GetBlock(new BlockPos(511998, 120, 512000)).Code.Path);
            // Two ore blocks go (512004 and 512005) and 512006 stays; durability falls from 10 to
            // 8, one per block dug.
            Assert.Equal(0, acc.GetBlock(new BlockPos(512004, 120, 512000)).BlockId);
            Assert.Equal(0, acc.GetBlock(new BlockPos(512005, 120, 512000)).BlockId);
            Assert.Equal(ore.BlockId, acc.GetBlock(new BlockPos(512006, 120, 512000)).BlockId);
            Assert.Equal(8, locust.drilldurability);
            // Afterwards the queue is empty and the locust is no longer excavating.
            Assert.Empty(locust.ExcavationQueue);
            Assert.False(locust.IsExcavating);
        }

        [Fact]
        public void DirectedAttackAiChasesAndHitsOnlyTheOrderedTarget()
        {
            using var host = Start();
            var locust = Locust(host);
            // Seek in slot 0 moves toward the directed target; melee in slot 1 may hit any entity
            // code.
            AddTask<AiTaskSeekDirectedTarget>(locust, "{ \"slot\": 0, \"priority\": 1, \"movespeed\": 0.05 }");
            AddTask<AiTaskMeleeAttackDirectedTarget>(locust, "{ \"slot\": 1, \"priority\": 2, \"entityCodes\": [\"*\"] }");
            EntityAgent Spawn(string code, double dx)
            {
                var e = (EntityAgent)host.Server.CreateEntity("EntityAgent", new AssetLocation(code));
                e.TeleportTo(Home.AddCopy(dx, 0, 0));
                host.Server.WorldImpl.SpawnEntity(e);
                return e;
            }
            // A deer 3 blocks east and a wolf 8 blocks east of Home.
            var deer = Spawn("game:deer-male", 3);
            var wolf = Spawn("game:wolf-male", 8);

            host.Tick(3000);
            // With no order the locust stays at its spawn point, 2 blocks east, even with both
            // animals near.
            Assert.Equal(Home.AddCopy(2, 0, 0), locust.ServerPos.XYZ);

            // Ordering the wolf, with the order's start time set to now.
            locust.WatchedAttributes.SetLong("directTargetEntityId", wolf.EntityId);
            locust.WatchedAttributes.SetLong("directTargetStartMs", host.Server.World.ElapsedMilliseconds);
            host.Tick(3000);
            // Within 3 s the locust is close to the wolf and has hurt it, while the deer stays
            // unhurt.
            Assert.True(locust.ServerPos.DistanceTo(wolf.ServerPos) <= 2);
            Assert.True(wolf.WatchedAttributes.GetFloat("onHurt") > 0);
            Assert.Equal(0, deer.WatchedAttributes.GetFloat("onHurt"));
        }

        [Fact]
        public void OwnedLocustNearbyDrillsForTheProspectingPickAndTheReadingFollowsLater()
        {
            using var host = Start();
            // Both rocks are propickable; the ore lies two blocks lower and two blocks east of the
            // first rock.
            var rock = AddBlock(host, "game:rock-granite", EnumBlockMaterial.Stone, "{ \"propickable\": true }");
            var ore = AddBlock(host, "game:ore-poor-nativecopper-granite", EnumBlockMaterial.Ore);
            Set(host, rock, 512001, 119, 512000);
            Set(host, rock, 512001, 119, 512001);
            Set(host, ore, 512003, 117, 512000);
            var locust = Locust(host);
            // A drill durability of 5 leaves room for the one block drilled.
            locust.drilldurability = 5;
            var assist = AddTask<AiTaskProspectingAssist>(locust, "{}");
            var pick = host.Server.WorldImpl.AddItem(new ItemProspectingPick { Code = new AssetLocation("game:prospectingpick-copper") });
            var tom = Tom(host);
            var slot = tom.Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(pick);
            var messages = ((ServerPlayer)tom.Player).Messages;

            // Breaking the rock with the pick removes it, makes the assist task active in slot 0,
            // costs one durability (5 to 4) and sends the assist message.
            pick.OnBlockBrokenWith(host.Server.World, tom, slot, new BlockSelection(new BlockPos(512001, 119, 512000), BlockFacing.UP, null));
            Assert.Equal(0, host.Server.World.BlockAccessor.GetBlock(new BlockPos(512001, 119, 512000)).BlockId);
            Assert.Same(assist, locust.GetBehavior<EntityBehaviorTaskAI>().TaskManager.ActiveTasksBySlot[0]);
            Assert.Equal(4, locust.drilldurability);
            Assert.Equal(new[] { "repairablelocust:locustassistprospecting" }, messages);
            // 3600 ms later the probe reading lists the ore once.
            host.Tick(3600);
            Assert.Equal("Probe results: game:ore-poor-nativecopper-granite x1", messages.Last());

            // A locust with a worn-out drill stops the probe altogether.
            locust.drilldurability = 0;
            messages.Clear();
            // With the drill at 0 the second rock stays and no message comes, even after waiting.
            pick.OnBlockBrokenWith(host.Server.World, tom, slot, new BlockSelection(new BlockPos(512001, 119, 512001), BlockFacing.UP, null));
            Assert.Equal(rock.BlockId, host.Server.World.BlockAccessor.GetBlock(new BlockPos(512001, 119, 512001)).BlockId);
            host.Tick(3600);
            Assert.Empty(messages);
        }

        [Fact]
        public void AWornDrillLaterInTheListStopsTheProbeBeforeAnyCompanionStarts()
        {
            using var host = Start();
            var rock = AddBlock(host, "game:rock-granite", EnumBlockMaterial.Stone, "{ \"propickable\": true }");
            Set(host, rock, 512001, 119, 512000);
            var working = Locust(host);
            working.drilldurability = 5;
            AddTask<AiTaskProspectingAssist>(working, "{}");
            // A second locust near Tom, with its drill durability as created and no assist task.
            Locust(host, -2);
            var pick = host.Server.WorldImpl.AddItem(new ItemProspectingPick { Code = new AssetLocation("game:prospectingpick-copper") });
            var slot = Tom(host).Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(pick);

            // The probe stops: the rock stays, the first locust loses AllowedToProspectAssist, and
            // its slot 0 stays empty.
            pick.OnBlockBrokenWith(host.Server.World, Tom(host), slot, new BlockSelection(new BlockPos(512001, 119, 512000), BlockFacing.UP, null));
            Assert.Equal(rock.BlockId, host.Server.World.BlockAccessor.GetBlock(new BlockPos(512001, 119, 512000)).BlockId);
            Assert.False(working.WatchedAttributes.GetBool("AllowedToProspectAssist"));
            Assert.Null(working.GetBehavior<EntityBehaviorTaskAI>().TaskManager.ActiveTasksBySlot[0]);
        }
    }
}
