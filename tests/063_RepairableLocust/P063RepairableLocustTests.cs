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
        static readonly AssetLocation LocustCode = new AssetLocation("game:locust-hacked");
        static readonly Vec3d Home = new Vec3d(512000.5, 120, 512000.5);

        // The part never unpatches, so each test takes its patches off again.
        public void Dispose() => new Harmony("allarix.repairablelocust").UnpatchAll("allarix.repairablelocust");

        static GameHost Start()
        {
            var host = TestHost.Start(typeof(RepairableLocust.RepairableLocust), "063_RepairableLocust");
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = LocustCode, Class = "EntityRepairableLocust" });
            host.Join("Tom").Entity.TeleportTo(Home);
            // Commands wait out the shared 250 ms click cooldown, counted from time 0.
            host.Tick(300);
            return host;
        }

        static EntityPlayer Tom(GameHost host) => host.Server.World.PlayerByUid("uid-Tom").Entity;

        /// <summary>A locust owned and guarding Tom, at the offset from Tom.</summary>
        static EntityRepairableLocust Locust(GameHost host, double dx = 2, double dz = 0)
        {
            var e = (EntityRepairableLocust)host.Server.CreateEntity("EntityRepairableLocust", LocustCode, "repairablelocustcommandable");
            e.Properties.Attributes = JsonObject.FromJson("{ \"ownershipGroup\": \"repairlocust\" }");
            e.AddBehavior(new EntityBehaviorHealth(e));
            e.AddBehavior(new EntityBehaviorTaskAI(e));
            e.TeleportTo(Home.AddCopy(dx, 0, dz));
            e.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");
            host.Server.WorldImpl.SpawnEntity(e);
            host.Server.ModLoader.GetModSystem<ModSystemEntityOwnership>().ClaimOwnership(e, Tom(host));
            return e;
        }

        static ItemSlot Spear(GameHost host, int toolMode)
        {
            var spear = (ItemHackingSpear)host.Server.World.GetItem(new AssetLocation("game:hackingspear")) ?? host.Server.WorldImpl.AddItem(new ItemHackingSpear { Code = new AssetLocation("game:hackingspear") });
            var slot = Tom(host).Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(spear);
            spear.SetToolMode(slot, Tom(host).Player, null, toolMode);
            return slot;
        }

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

            Assert.Equal(new[] { "hit", "call", "passive", "directedattack", "markexcavation" }, spear.GetToolModes(slot, null, null).Select(m => m.Code.Path));
            Assert.Equal("hackingspear-callback", spear.GetHeldTpHitAnimation(slot, Tom(host)));
            spear.SetToolMode(slot, Tom(host).Player, null, 0);
            Assert.Equal("breakhand", spear.GetHeldTpHitAnimation(slot, Tom(host)));
        }

        [Fact]
        public void SpearCommandsTogglePassiveDirectAttacksAndQueueExcavation()
        {
            using var host = Start();
            var tom = Tom(host);
            var near = Locust(host);
            var stranger = Locust(host, 0, -5);
            stranger.WatchedAttributes.SetString("guardedPlayerUid", "uid-Ann");
            stranger.SetSelectionBox(1, 1);

            Hit(host, Spear(host, 2));
            Assert.True(near.WatchedAttributes.GetBool("passiveMode"));
            Assert.False(stranger.WatchedAttributes.GetBool("passiveMode"));

            // Tom looks north (-Z) at the stranger 5 blocks away.
            Hit(host, Spear(host, 3));
            Assert.Same(stranger, DirectedTargetUtil.GetValidDirectedTarget(near));
            host.Tick(300001);
            Assert.Null(DirectedTargetUtil.GetValidDirectedTarget(near));

            tom.BlockSelection = new BlockSelection(new BlockPos(512003, 119, 512000), BlockFacing.UP, null);
            Hit(host, Spear(host, 4));
            Assert.Contains(near.ExcavationQueue, n => n.Pos == new BlockPos(512003, 119, 512000));
            tom.Controls.Sneak = true;
            Hit(host, Spear(host, 4));
            Assert.Empty(near.ExcavationQueue);
        }

        [Fact]
        public void HeavyHitsAreCappedButHugeOnesAndHealingPassWhole()
        {
            using var host = Start();
            var locust = Locust(host);
            var health = locust.GetBehavior<EntityBehaviorHealth>();
            health.MaxHealth = 1000;
            health.Health = 500;

            locust.ReceiveDamage(new DamageSource { Type = EnumDamageType.PiercingAttack }, 12);
            Assert.Equal(495, health.Health);
            locust.ReceiveDamage(new DamageSource { Type = EnumDamageType.PiercingAttack }, 3);
            Assert.Equal(492, health.Health);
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
            var bag = new InventoryPlayerBackpacks("backpack", "uid-Tom", host.Server)[0];

            locust.OnInteract(tom, bag, new Vec3d(), EnumInteractMode.Interact);
            Assert.Equal(item, bag.Itemstack.Item);
            Assert.Null(host.Server.World.GetEntityById(locust.EntityId));

            var at = new BlockSelection(new BlockPos(512010, 119, 512000), BlockFacing.UP, null);
            var handling = EnumHandHandling.NotHandled;
            item.OnHeldInteractStart(bag, tom, at, null, true, ref handling);
            Assert.False(bag.Empty);

            host.Server.ModLoader.GetModSystem<CharacterSystem>().characterClasses.Add(new CharacterClass { Code = "tinkerer", Traits = { "tinkerer" } });
            tom.WatchedAttributes.SetString("characterClass", "tinkerer");
            item.OnHeldInteractStart(bag, tom, at, null, true, ref handling);
            Assert.True(bag.Empty);
            var placed = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityRepairableLocust>().Single();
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
            var seek = new AiTaskSeekTargetingEntityRepairableLocust(locust, JsonObject.FromJson("{ \"entityCodes\": [\"*\"] }"), null);
            // Fill in the guarded player (re-read on about one call in ten).
            for (int i = 0; i < 100; i++) seek.ShouldExecute();

            Assert.False(seek.CanSense(wolf, 10));
            var hunt = new AiTaskSeekEntity(wolf, null, null) { targetEntity = Tom(host) };
            wolf.GetBehavior<EntityBehaviorTaskAI>().TaskManager.ActiveTasksBySlot[0] = hunt;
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
            far.WatchedAttributes.SetBool("commandSit", true);
            far.WatchedAttributes.SetLong("directTargetEntityId", 5);

            var handling = EnumHandHandling.NotHandled;
            var slot = Spear(host, 0);
            slot.Itemstack.Collectible.OnHeldInteractStart(slot, Tom(host), null, null, true, ref handling);

            Assert.True(far.ServerPos.DistanceTo(Tom(host).ServerPos) < 2);
            Assert.False(far.WatchedAttributes.GetBool("commandSit"));
            Assert.False(far.WatchedAttributes.HasAttribute("directTargetEntityId"));
        }
    }
}
