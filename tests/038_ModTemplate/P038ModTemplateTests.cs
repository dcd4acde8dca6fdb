/*
 * Runs a pumping device, an essence-drinking entity behaviour, an essence item, a fog weapon and a
 * banner-placing collectible behaviour inside a TestHost game. Each fact starts its own host
 * through Start, so no world state carries over between facts. Each fact builds or registers the
 * blocks and items it needs, sets them into the world through the block accessor, moves game time
 * forward with host.Tick, and then checks inventories, watched attributes, stat modifiers, sounds
 * and recorded damage. PlacePump and Drinker hold the shared setup. PlacePump can build on the
 * client world as well as the server world, so one fact can compare what each side does with the
 * same pump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using khazaddum;
using ModTemplate;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Xunit;

namespace Tests.P038
{
    /// <summary>An axle block entity turning at a set speed.</summary>
    public class P038Axle : BlockEntity
    {
        /// <summary>
        /// Gives the axle a mechanical power behaviour on its own network at speed -2. The pump
        /// facts count this as power 2 in their cycle arithmetic.
        /// </summary>
        public P038Axle() { Behaviors.Add(new BEBehaviorMPBase(this) { Network = new MechanicalNetwork { Speed = -2 } }); }
    }

    /// <summary>
    /// Entity behaviour that records incoming damage, so the fog weapon fact can count hits and
    /// inspect each one.
    /// </summary>
    class P038Hits : EntityBehavior
    {
        /// <summary>
        /// One entry per damage event, holding the damage type and the amount as it reached this
        /// behaviour.
        /// </summary>
        public readonly List<(EnumDamageType, float)> Hits = new List<(EnumDamageType, float)>();
        public P038Hits(Entity entity) : base(entity) { }
        public override string PropertyName() => "p038hits";
        /// <summary>
        /// Takes the amount from the ref parameter and only records it, so the damage passes on
        /// unchanged.
        /// </summary>
        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage) => Hits.Add((damageSource.Type, damage));
    }

    public class P038ModTemplateTests
    {
        /// <summary>
        /// The pump's cell. PlacePump puts kingstone directly below it and the axle one block
        /// north.
        /// </summary>
        static readonly BlockPos PumpPos = new BlockPos(0, 5, 0);

        /// <summary>
        /// Starts a host that loads the assembly defining BlockEntityPumpingDevice, under this fact
        /// group's name.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(BlockEntityPumpingDevice), "038_ModTemplate");

        /// <summary>
        /// Builds a collectible through the registry lookup passed in, so the object is the class
        /// registered under className rather than a plain Block or Item.
        /// </summary>
        static T Create<T>(CoreAPIBase api, Func<string, Type> classOf, string className, string code) where T : CollectibleObject
        {
            // Activator.CreateInstance needs a parameterless constructor. The cast throws if the
            // registered class is not a T.
            var obj = (T)Activator.CreateInstance(classOf(className));
            obj.Code = new AssetLocation(code);
            return obj;
        }

        /// <summary>A pump on kingstone with a turning axle to its north; returns its block entity.</summary>
        static BlockEntityPumpingDevice PlacePump(GameHost host, CoreAPIBase side = null)
        {
            // With no side given, the pump is built in the server world.
            var api = side ?? host.Server;
            var world = api.WorldImpl;
            // Animatable is registered before the pump block is added, because the pump's
            // BlockEntityBehaviors list names it.
            api.RegisterBlockEntityBehaviorClass("Animatable", typeof(BEBehaviorAnimatable));
            api.RegisterBlockEntityClass("P038Axle", typeof(P038Axle));
            // The essence item has to exist in this world so the pump has something to produce.
            world.AddItem(new Item { Code = new AssetLocation("game:kingsessence") });
            // Created by registered class name, so the world holds the mod's block class under the
            // mod's code.
            var pump = Create<Block>(api, api.ClassRegistry.GetBlockClass, "khazaddum.BlockPumpingDevice", "khazaddum:pumpingdevice");
            pump.EntityClass = "khazaddum.BlockEntityPumpingDevice";
            pump.Shape = new CompositeShape();
            // Only Animatable is listed. Any other behaviour the pump entity uses has to be added
            // by its own code.
            pump.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "Animatable" } };
            world.AddBlock(pump);
            // Kingstone and the axle block are plain blocks. Only the axle gets an entity class,
            // the P038Axle above.
            var stone = world.AddBlock(new Block { Code = new AssetLocation("khazaddum:kingstone") });
            var axle = world.AddBlock(new Block { Code = new AssetLocation("game:woodenaxle-ns"), EntityClass = "P038Axle" });
            // Kingstone and the axle are set before the pump. Both neighbours are therefore
            // already in place when the last SetBlock creates the pump's block entity.
            world.BlockAccessor.SetBlock(stone.BlockId, PumpPos.DownCopy());
            world.BlockAccessor.SetBlock(axle.BlockId, PumpPos.NorthCopy());
            // Setting the pump creates its block entity from EntityClass. The next line reads that
            // entity back.
            world.BlockAccessor.SetBlock(pump.BlockId, PumpPos);
            // The cast throws if the entity at PumpPos is not the mod's pumping device.
            return (BlockEntityPumpingDevice)world.BlockAccessor.GetBlockEntity(PumpPos);
        }

        [Fact]
        public void PoweredPumpOnKingstoneFillsWithEssence()
        {
            using var host = Start();
            var be = PlacePump(host);
            // Speed 2 adds 4 a tick; 170 is passed after 43 ticks of 5 s and the essence comes on the 44th.
            host.Tick(43 * 5000);
            // After 43 cycles the slot is still empty, which pins the threshold between the 43rd
            // and 44th cycle.
            Assert.True(be.Inventory[0].Empty);
            host.Tick(5000);
            Assert.Equal("game:kingsessence", be.Inventory[0].Itemstack.Collectible.Code.ToString());
            Assert.Equal(1, be.Inventory[0].StackSize);

            // Without kingstone below nothing more is made.
            host.Server.WorldImpl.BlockAccessor.SetBlock(0, PumpPos.DownCopy());
            // Fifty more cycles at 4 each add 200, more than the 170 one essence needs. An
            // unchanged count therefore shows production has stopped.
            host.Tick(50 * 5000);
            Assert.Equal(1, be.Inventory[0].StackSize);
        }

        [Fact]
        public void PoweredPumpWorksItsAnimationAndSoundOnTheClientOnly()
        {
            using var host = Start();
            // The client copy is placed first through host.Client. Each side has its own world, so
            // the server copy placed next is a separate block entity.
            var be = PlacePump(host, host.Client);
            var server = PlacePump(host);
            // Keeps a reference to the live dictionary, so later checks see animations as they
            // start and stop.
            var anims = be.GetBehavior<BEBehaviorAnimatable>().animUtil.activeAnimationsByAnimCode;
            host.Tick(5000);
            Assert.True(anims.ContainsKey("work"));
            Assert.True(((LoadedSound)be.soundMech).IsPlaying);
            // The server pump runs no animation, even though it has the same power and kingstone.
            Assert.Empty(server.GetBehavior<BEBehaviorAnimatable>().animUtil.activeAnimationsByAnimCode);

            // Kingstone is removed only from the client world, and that alone stops the client
            // animation and sound.
            host.Client.WorldImpl.BlockAccessor.SetBlock(0, PumpPos.DownCopy());
            host.Tick(5000);
            Assert.False(anims.ContainsKey("work"));
            Assert.False(((LoadedSound)be.soundMech).IsPlaying);
        }

        [Fact]
        public void PumpBlockHoldsLiquidAndIsPickedAsAPlainBlock()
        {
            using var host = Start();
            var be = PlacePump(host);
            var pump = (BlockPumpingDevice)be.Block;
            var essence = host.Server.World.GetItem(new AssetLocation("game:kingsessence"));
            // With 100 items per litre, the 1.5 litres asked of TryPutLiquid come to 150 items out
            // of the 500 offered.
            essence.Attributes = JsonObject.FromJson("{ waterTightContainerProps: { itemsPerLitre: 100 } }");
            // The return value is the number of items moved: 1.5 × 100 = 150.
            Assert.Equal(150, pump.TryPutLiquid(PumpPos, new ItemStack(essence, 500), 1.5f));
            Assert.Equal(150, be.Inventory[0].StackSize);

            // Picking the pump gives back the bare block, one of it, with no contents attribute,
            // even though it holds 150 essence.
            var picked = pump.OnPickBlock(host.Server.World, PumpPos);
            Assert.Same(pump, picked.Block);
            Assert.Equal(1, picked.StackSize);
            Assert.Null(picked.Attributes["contents"]);
        }

        [Fact]
        public void ReloadedPumpMakesUpForItsUnloadedTime()
        {
            using var host = Start();
            var be = PlacePump(host);
            // Runs one cycle first, so the pump has some progress (4) before it is saved.
            host.Tick(5000);
            // Unloaded and saved, the given hours pass, then a new pump is loaded from the saved tree.
            BlockEntityPumpingDevice Reload(BlockEntityPumpingDevice unloaded, double hours)
            {
                // The entity is unloaded before it is serialised, the same order a chunk unload
                // uses.
                unloaded.OnBlockUnloaded();
                var tree = new TreeAttribute();
                unloaded.ToTreeAttributes(tree);
                // Calendar hours are moved forward between save and load. This gap is the time the
                // loaded pump has to make up.
                host.Server.WorldImpl.CalendarImpl.TotalHoursValue += hours;
                var loaded = (BlockEntityPumpingDevice)host.Server.ClassRegistry.CreateBlockEntity("khazaddum.BlockEntityPumpingDevice");
                // A block entity from CreateBlockEntity has no block and no behaviours. The block
                // and the Animatable behaviour are set by hand, as placement would set them.
                loaded.Block = be.Block;
                loaded.Behaviors.Add(new BEBehaviorAnimatable(loaded));
                // FromTreeAttributes runs before Initialize, so the saved progress and time are in
                // place when the entity starts.
                loaded.FromTreeAttributes(tree, host.Server.World);
                // Initialize is given the server API. This is where the reloaded pump works out
                // its catch-up.
                loaded.Initialize(host.Server);
                return loaded;
            }

            // 10 hours at time speed 60 are 120 cycles at power 2; with the 4 made before the unload, essence on the 43rd and 86th.
            var reloaded = Reload(be, 10);
            Assert.Equal(2, reloaded.Inventory[0].StackSize);

            // The progress toward the next essence is kept as well: the cycles left 140 of 170, so one hour more makes the third.
            var again = Reload(reloaded, 1);
            Assert.Equal(3, again.Inventory[0].StackSize);
        }

        /// <summary>
        /// Sets up a joined player who has the mod's BEKhazaddum behaviour and holds a container
        /// filled with 1000 essence. It returns the player, that behaviour and the hotbar slot.
        /// </summary>
        static (ServerPlayer player, EntityBehaviorKhazaddum dose, ItemSlot slot) Drinker(GameHost host, string container)
        {
            var world = host.Server.WorldImpl;
            var essence = world.AddItem(new Item { Code = new AssetLocation("game:kingsessence") });
            var bottle = world.AddBlock(new BlockContainer { Code = new AssetLocation(container) });
            var player = host.Join("Dwarf");
            // The behaviour is created by its registered name, so its type is whatever the mod
            // registered under BEKhazaddum.
            var dose = (EntityBehaviorKhazaddum)host.Server.ClassRegistry.CreateEntityBehavior(player.Entity, "BEKhazaddum");
            // Initialize runs with null attributes before AddBehavior, so the behaviour is set up
            // before it receives any events.
            dose.Initialize(player.Entity.Properties, null);
            player.Entity.AddBehavior(dose);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            // The container stack goes into the active hotbar slot first. SetContents then writes
            // the essence into that very stack's attributes.
            slot.Itemstack = new ItemStack(bottle);
            // The same essence item is registered once per Drinker call. Calling Drinker twice on
            // one host would add it again.
            bottle.SetContents(slot.Itemstack, new[] { new ItemStack(essence, 1000) });
            return (player, dose, slot);
        }

        [Fact]
        public void ASipOfEssenceBuffsThenDebuffsForItsDose()
        {
            using var host = Start();
            var (player, _, _) = Drinker(host, "game:bottle-clay-fired");
            var entity = player.Entity;

            // A bottle gives a dose of 25: the lowest tier, 5 s of buffs.
            entity.ReceiveSaturation(100);
            // kzkelt holds the accumulated dose and kzkelttm the buff seconds left. Both sit in
            // watched attributes, which are synced to clients.
            Assert.Equal(25, entity.WatchedAttributes.GetInt("kzkelt"));
            Assert.Equal(5, entity.WatchedAttributes.GetInt("kzkelttm"));
            // The walk speed modifier is stored under the khazaddum key, so other sources of walk
            // speed are left alone.
            Assert.Equal(0.2f, entity.Stats.Values["walkspeed"]["khazaddum"]);

            // 5.2 s passes the 5 s buff, so the timer reads 0 and the modifier is set back to 0
            // rather than removed.
            host.Tick(5200);
            Assert.Equal(0, entity.WatchedAttributes.GetInt("kzkelttm"));
            Assert.Equal(0f, entity.Stats.Values["walkspeed"]["khazaddum"]);
            // One second later the dose has cleared and the debuff counter has started. The player
            // lives through it at this dose.
            host.Tick(1000);
            Assert.Equal(0, entity.WatchedAttributes.GetInt("kzkelt"));
            Assert.True(entity.WatchedAttributes.GetInt("kzkeltdebuff") > 0);
            Assert.True(entity.Alive);

            // A sip within the 2 s debuff buffs again, and the end of the old debuff leaves the new buff be.
            entity.ReceiveSaturation(100);
            // 2.5 s outlasts the 2 s debuff. Its end must not undo the new buff, which is still
            // running.
            host.Tick(2500);
            Assert.Equal(0, entity.WatchedAttributes.GetInt("kzkeltdebuff"));
            Assert.True(entity.WatchedAttributes.GetInt("kzkelttm") > 0);
            Assert.Equal(0.2f, entity.Stats.Values["walkspeed"]["khazaddum"]);
        }

        [Fact]
        public void TenFullDrinksKillAfterTheBuffMinute()
        {
            using var host = Start();
            // A fired jug gives a larger dose per sip than the bottle: ten sips reach 1000,
            // against the bottle's 25 per sip.
            var (player, _, _) = Drinker(host, "game:jug-fired");
            var entity = player.Entity;
            // Each ReceiveSaturation call counts as one sip from the held container.
            for (int i = 0; i < 10; i++) entity.ReceiveSaturation(100);
            Assert.Equal(1000, entity.WatchedAttributes.GetInt("kzkelt"));
            // At dose 1000 the ore drop rate modifier reads 10.
            Assert.Equal(10f, entity.Stats.Values["oreDropRate"]["khazaddum"]);

            // Still alive at 59 s; dead by 62 s. Death therefore comes at about the end of the
            // one-minute buff.
            host.Tick(59000);
            Assert.True(entity.Alive);
            // Death also resets the dose to 0, as the next asserts check.
            host.Tick(3000);
            Assert.False(entity.Alive);
            Assert.Equal(0, entity.WatchedAttributes.GetInt("kzkelt"));
        }

        [Fact]
        public void EssenceOnTheGroundSpillsAndCannotBeUsedOnTheClient()
        {
            using var host = Start();
            var api = host.Server;
            // Built by registered class name, so the item is the mod's ItemKingsEssence and its
            // own ground behaviour runs.
            var essence = Create<Item>(api, api.ClassRegistry.GetItemClass, "ItemKingsEssence", "game:kingsessence");
            essence.Attributes = JsonObject.FromJson("{ waterTightContainerProps: { itemsPerLitre: 100 } }");
            api.WorldImpl.AddItem(essence);
            // 200 essence dropped at (1,5,1), above the ground.
            var dropped = api.WorldImpl.SpawnItemEntity(new ItemStack(essence, 200), new Vec3d(1, 5, 1));
            // A 50 ms tick is enough for the dropped entity to be removed and a splash sound
            // recorded.
            host.Tick(50);
            Assert.False(dropped.Alive);
            Assert.Contains("game:sounds/environment/smallsplash", api.WorldImpl.Sounds);

            host.Join("Dwarf");
            // The client needs its own essence instance, built with the client's class registry
            // and added to the client world.
            var clientEssence = host.Client.WorldImpl.AddItem(Create<Item>(host.Client, host.Client.ClassRegistry.GetItemClass, "ItemKingsEssence", "game:kingsessence"));
            var handling = EnumHandHandling.NotHandled;
            // Null block and entity selections. The handler sets PreventDefault, taking the use
            // without acting on the client.
            clientEssence.OnHeldInteractStart(new DummySlot(new ItemStack(clientEssence)), host.Client.WorldImpl.Player.Entity, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
        }

        [Fact]
        public void FogWeaponHurtsOnlyWhileItsFogLasts()
        {
            using var host = Start();
            var api = host.Server;
            // The fog staff is created as the mod's khazaddum.ItemParticles class, so it has the
            // fog behaviour.
            var weapon = api.WorldImpl.AddItem(Create<Item>(api, api.ClassRegistry.GetItemClass, "khazaddum.ItemParticles", "khazaddum:fogstaff"));
            var player = host.Join("Dwarf");
            var target = host.Join("Orc");
            var hits = new P038Hits(target.Entity);
            target.Entity.AddBehavior(hits);
            // A detached slot is enough here, since only the stack's collectible is used.
            var slot = new DummySlot(new ItemStack(weapon));

            // Starting the attack animation starts the fog. The 600 ms tick then lets it take
            // effect before the strike.
            weapon.OnHeldActionAnimStart(slot, player.Entity, EnumHandInteract.HeldItemAttack);
            // At 600 ms the fog is active, so the next attack lands exactly one hit.
            host.Tick(600);
            weapon.OnAttackingWith(api.World, player.Entity, target.Entity, slot);
            // Assert.Single fails on zero or more than one hit, and returns the one entry.
            var (type, damage) = Assert.Single(hits.Hits);
            Assert.Equal(EnumDamageType.PiercingAttack, type);
            Assert.InRange(damage, 0, 120);

            // 3.5 s more brings the total to 4.1 s after the start. By then the fog has ended and
            // an attack adds no hit.
            host.Tick(3500);
            // The second attack must not reach the target, so the count of hits stays at one.
            weapon.OnAttackingWith(api.World, player.Entity, target.Entity, slot);
            Assert.Single(hits.Hits);

            // A second start before the first tick is ignored, so the effect's one listener ends with it.
            int listeners = api.EventImpl.ListenerCount;
            weapon.OnHeldActionAnimStart(slot, player.Entity, EnumHandInteract.HeldItemAttack);
            weapon.OnHeldActionAnimStart(slot, player.Entity, EnumHandInteract.HeldItemAttack);
            host.Tick(4500);
            // Equal counts after 4.5 s show the second start added no listener, and the first
            // removed its own.
            Assert.Equal(listeners, api.EventImpl.ListenerCount);
        }

        [Fact]
        public void BannerItemPlacesItsBlockInFrontOfTheClickedFace()
        {
            using var host = Start();
            var api = host.Server;
            var banner = api.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:banner") });
            var item = new Item { Code = new AssetLocation("khazaddum:banner") };
            // The behaviour is created by its registered name BEBanerTryPlace, with the item as
            // its collectible.
            var bh = (CollectibleBehavior)Activator.CreateInstance(api.ClassRegistry.GetCollectibleBehaviorClass("BEBanerTryPlace"), item);
            // placeBlock names the block to set. It must match the game:banner block added above.
            bh.Initialize(JsonObject.FromJson("{ placeBlock: 'game:banner' }"));
            item.CollectibleBehaviors = new[] { bh };
            api.WorldImpl.AddItem(item);
            var player = host.Join("Dwarf");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(item, 2);
            // Clicking the top face of (0,5,0) places the banner one above, at (0,6,0).
            var sel = new BlockSelection(new BlockPos(0, 5, 0), BlockFacing.UP, null);

            var handling = EnumHandHandling.NotHandled;
            item.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            // Assert.Same checks that the block at (0,6,0) is the very block instance registered.
            Assert.Same(banner, api.WorldImpl.BlockAccessor.GetBlock(new BlockPos(0, 6, 0)));
            // One banner was consumed from the stack of two.
            Assert.Equal(1, slot.StackSize);

            // The cell is taken now.
            item.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            Assert.Equal(1, slot.StackSize);
        }
    }
}
