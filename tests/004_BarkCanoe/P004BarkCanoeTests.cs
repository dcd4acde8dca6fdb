/*
 * Drives the bark canoe mod through a test host with a server and a client. Each test spawns a
 * canoe entity the way its entity type would, with the creature carrier, ownership and rideable
 * accessory behaviours. It then checks the health display, speed from passengers and deep water,
 * pick-up, sawing, attacks, pitch repair, wrecks on death, ownership and control, plaque textures,
 * paddling sent over the network, the physics postfix and config syncing. Items and blocks a test
 * needs are registered on the server world through Add before the canoe touches them. Health,
 * owner and passenger counts are read back from the canoe's watched attributes.
 */
using System.IO;
using System.Linq;
using BarkCanoe;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P004
{
    public class P004BarkCanoeTests
    {
        /// <summary>
        /// Two seat entries, front then back. Spawn wraps the whole attribute string in braces, so
        /// this is a JSON fragment that tests join to further keys with commas.
        /// </summary>
        const string Seats = "seats:[{seatId:'front'},{seatId:'back'}]";

        /// <summary>
        /// Starts the host with the canoe mod system and the 004 asset folder, with no setup
        /// callback.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(BarkCanoeModSystem), "004_BarkCanoe");

        /// <summary>A canoe as the entity type makes it: registered class and behaviour, seats and accessory slots.</summary>
        static EntityCanoe Spawn(ICoreAPI api, string attributes, double x = 512000, double y = 120, double z = 512000, long id = 0)
        {
            // The entity code and the variant wood=oak are what drop codes such as bark-{wood}
            // resolve against, giving bark-oak in the saw test.
            var type = new EntityProperties { Code = new AssetLocation("barkcanoe", "barkcanoe-oak"), Class = "EntityCanoe", Attributes = JsonObject.FromJson("{" + attributes + "}") };
            type.Variant["wood"] = "oak";
            // The class registry builds the type registered under the "EntityCanoe" name, which is
            // why the result can be cast to EntityCanoe.
            var canoe = (EntityCanoe)api.ClassRegistry.CreateEntity(type);
            canoe.EntityId = id;
            // Behaviours are added in this order before SpawnEntity. The ownership behaviour is
            // created by its registered name "canoeownership", so it is the mod's own class.
            canoe.AddBehavior(new EntityBehaviorCreatureCarrier(canoe));
            canoe.AddBehavior(api.ClassRegistry.CreateEntityBehavior(canoe, "canoeownership"));
            canoe.AddBehavior(new EntityBehaviorRideableAccessories(canoe));
            // ServerPos is set even for a client-side spawn; by default the canoe goes to 512000,
            // 120, 512000.
            canoe.ServerPos.SetPos(x, y, z);
            api.World.SpawnEntity(canoe);
            return canoe;
        }

        /// <summary>
        /// Registers a block or an item on the server world, choosing the method by runtime type,
        /// and returns the same object for use in stacks and asserts.
        /// </summary>
        static T Add<T>(GameHost host, T c) where T : CollectibleObject
        {
            // The cast through object lets the generic T be cast to Item; anything that is neither
            // a Block nor an Item would fail that cast.
            if (c is Block b) host.Server.WorldImpl.AddBlock(b); else host.Server.WorldImpl.AddItem((Item)(object)c);
            return c;
        }

        /// <summary>
        /// The hotbar slot the player's hand uses, passed to every OnInteract call.
        /// </summary>
        static ItemSlot Hand(ServerPlayer p) => p.InventoryManager.ActiveHotbarSlot;

        [Fact]
        public void InfoTextShowsHealthBarAndPassengersChangeSpeed()
        {
            using var host = Start();
            host.Join("Rower");
            // Spawned on the client with no one seated, so the info text and speed come only from
            // the given attributes and the watched counts set below.
            var canoe = Spawn(host.Client, Seats + ",deconstructible:true,health:69,maxhealth:100,speedMultiplier:1.5,passengerEffect:0.6");
            // 69 of 100 health is 69 percent; 69 percent of the 20 bar cells is 13.8, and the bar
            // shows 13 full cells followed by 7 empty ones.
            Assert.StartsWith("[■■■■■■■■■■■■■□□□□□□□] 69/100 HP (69%)\n", canoe.GetInfoText());
            // Below max health with deconstructible set, the condition line reads Damaged and
            // Repairable.
            Assert.Contains("Condition: Damaged (Repairable)", canoe.GetInfoText());
            // Passenger counts are written straight into watched attributes, and SpeedMultiplier
            // is expected to reflect them at once, without any tick.
            canoe.WatchedAttributes.SetInt("helpingPassengers", 3);
            canoe.WatchedAttributes.SetInt("hinderingPassengers", 1);
            // 2.7 equals the base 1.5 plus the passenger effect 0.6 for each helper beyond the
            // hinderers: 1.5 + 0.6 × (3 − 1).
            Assert.Equal(2.7f, canoe.SpeedMultiplier, 3);
        }

        [Fact]
        public void DeepWaterBelowTheCanoeStoresTheSpeedPenalty()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // The water block carries LiquidCode "water"; the granite block has none.
            var water = Add(host, new Block { Code = new AssetLocation("game:water-still-7"), LiquidCode = "water" });
            var rock = Add(host, new Block { Code = new AssetLocation("game:rock-granite") });
            // A column of 31 water blocks, from y 70 up to 100, with granite at y 69 as its floor.
            for (int y = 70; y <= 100; y++) world.BlockAccessor.SetBlock(water.BlockId, new BlockPos(512000, y, 512000));
            world.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(512000, 69, 512000));
            // The canoe floats at the top of the column, at the block centre 512000.5.
            var canoe = Spawn(host.Server, Seats, 512000.5, 100, 512000.5);
            // Fifty ticks give the canoe time to check the depth below it and store the result in
            // the watched attribute deepWaterMultiplier.
            host.Tick(50);
            // 31 blocks of water below give the stored penalty of 0.31.
            Assert.Equal(0.31f, canoe.WatchedAttributes.GetFloat("deepWaterMultiplier"), 3);

            // 19 blocks of water are no deep water.
            for (int y = 70; y <= 81; y++) world.BlockAccessor.SetBlock(rock.BlockId, new BlockPos(512000, y, 512000));
            // The change is only seen after more ticks, and the stored value is then reset to
            // exactly 1 rather than kept at the old penalty.
            host.Tick(50);
            Assert.Equal(1f, canoe.WatchedAttributes.GetFloat("deepWaterMultiplier"));
        }

        [Fact]
        public void SneakingWithEmptyHandPicksUpAnEmptyCanoe()
        {
            using var host = Start();
            // The item shares the entity's code, barkcanoe:barkcanoe-oak, and is what the
            // picked-up canoe becomes in the hotbar.
            var item = Add(host, new Item { Code = new AssetLocation("barkcanoe", "barkcanoe-oak") });
            var player = host.Join("Rower");
            var canoe = Spawn(host.Server, Seats);
            // Sneak with an empty hand on a canoe with no passengers turns the interact into a
            // pick-up: the entity dies and a canoe item goes to the hotbar.
            player.Entity.Controls.Sneak = true;
            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Interact);
            Assert.False(canoe.Alive);
            Assert.Contains(player.InventoryManager.GetHotbarInventory(), s => s.Itemstack?.Collectible == item);
        }

        [Fact]
        public void SawTakesNineHealthAndDropsTheDeconstructDropsAtZero()
        {
            using var host = Start();
            // A copper saw with the Saw tool type and no ToolTier.
            var saw = Add(host, new Item { Code = new AssetLocation("game:saw-copper"), Tool = EnumTool.Saw });
            var bark = Add(host, new Item { Code = new AssetLocation("game:bark-oak") });
            var player = host.Join("Rower");
            // With 18 health the first cut leaves 9 and the second reaches 0. The drop bark-{wood}
            // resolves to bark-oak through the oak variant.
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:18,deconstructDrops:[{code:'bark-{wood}',quantity:3}]");
            Hand(player).Itemstack = new ItemStack(saw);

            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Interact);
            Assert.Equal(9f, canoe.WatchedAttributes.GetFloat("health"));
            Assert.True(canoe.Alive);
            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Interact);
            Assert.False(canoe.Alive);
            // A single drop entity is expected, so the three barks come as one stack of 3 rather
            // than three entities.
            var drop = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Single();
            Assert.Equal(bark, drop.Itemstack.Collectible);
            Assert.Equal(3, drop.Itemstack.StackSize);
        }

        [Fact]
        public void SawOfAMountedRiderDoesNoDamage()
        {
            using var host = Start();
            var saw = Add(host, new Item { Code = new AssetLocation("game:saw-copper"), Tool = EnumTool.Saw });
            var player = host.Join("Rower");
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:50");
            // The player is seated before the saw is used, so the interaction comes from a rider,
            // and health must stay at 50.
            player.Entity.TryMount(canoe.GetBehavior<EntityBehaviorCreatureCarrier>().Seats[0]);
            Hand(player).Itemstack = new ItemStack(saw);
            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Interact);
            Assert.Equal(50f, canoe.WatchedAttributes.GetFloat("health"));
        }

        [Fact]
        public void AttacksDealMoreForTheOwnerAndByTheToolsTier()
        {
            using var host = Start();
            // ToolTier 2 on the pickaxe; the stick below has no tool type or tier.
            var pick = Add(host, new Item { Code = new AssetLocation("game:pickaxe-copper"), Tool = EnumTool.Pickaxe, ToolTier = 2 });
            var stick = Add(host, new Item { Code = new AssetLocation("game:stick") });
            var owner = host.Join("Owner");
            var other = host.Join("Other");
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:100");
            Hand(owner).Itemstack = new ItemStack(pick);
            Hand(other).Itemstack = new ItemStack(pick);
            // The first player to interact becomes the owner.
            canoe.OnInteract(owner.Entity, Hand(owner), canoe.Pos.XYZ, EnumInteractMode.Interact);

            // Damage per hit, read from the asserts: the owner with the pickaxe takes 100 → 88
            // (12), another player with the same pickaxe 88 → 81 (7), and that player with a stick
            // 81 → 76 (5).
            canoe.OnInteract(owner.Entity, Hand(owner), canoe.Pos.XYZ, EnumInteractMode.Attack);
            Assert.Equal(88f, canoe.WatchedAttributes.GetFloat("health"));
            canoe.OnInteract(other.Entity, Hand(other), canoe.Pos.XYZ, EnumInteractMode.Attack);
            Assert.Equal(81f, canoe.WatchedAttributes.GetFloat("health"));
            Hand(other).Itemstack = new ItemStack(stick);
            canoe.OnInteract(other.Entity, Hand(other), canoe.Pos.XYZ, EnumInteractMode.Attack);
            Assert.Equal(76f, canoe.WatchedAttributes.GetFloat("health"));
        }

        [Fact]
        public void PitchRepairsTwentyHealthOnceAndTellsThePlayer()
        {
            using var host = Start();
            var pitch = Add(host, new Item { Code = new AssetLocation("game:pitch") });
            var player = host.Join("Rower");
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:90");
            // Two pitch in hand, but only one should be spent, because the second use finds health
            // already full.
            Hand(player).Itemstack = new ItemStack(pitch, 2);

            // 90 + 20 would be 110, so the repair stops at the max of 100; the second interact
            // repairs nothing.
            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Interact);
            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Interact);
            Assert.Equal(100f, canoe.WatchedAttributes.GetFloat("health"));
            Assert.Equal(1, Hand(player).StackSize);
            // The player's messages record both outcomes in order, the first one with the before
            // and after health.
            Assert.Equal(new[] { "Repaired canoe! Health: 90 → 100", "Canoe is already at full health!" }, player.Messages);
        }

        [Fact]
        public void DeathPlacesTheWreckAndDropsLooseCargo()
        {
            using var host = Start();
            // The wreck code combines the wood variant and a facing, here oak and north for the
            // default yaw, and places a BlockEntityCanoeWreck.
            var wreck = Add(host, new Block { Code = new AssetLocation("barkcanoe", "barkcanoe-wrecked-oak-north"), EntityClass = "BlockEntityCanoeWreck" });
            var bread = Add(host, new Item { Code = new AssetLocation("game:bread") });
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:30");
            // Bread lying loose in the first accessory slot, which has to come out as a dropped
            // item when the canoe dies.
            canoe.GetBehavior<EntityBehaviorRideableAccessories>().Inventory[0].Itemstack = new ItemStack(bread);

            // Exactly the remaining 30 damage kills the canoe through ReceiveDamage.
            canoe.ReceiveDamage(new DamageSource { Type = EnumDamageType.BluntAttack }, 30);
            Assert.False(canoe.Alive);
            // The wreck is expected at the block that holds the canoe's position.
            var at = canoe.Pos.AsBlockPos;
            Assert.Equal(wreck, host.Server.World.BlockAccessor.GetBlock(at));
            Assert.IsType<BlockEntityCanoeWreck>(host.Server.World.BlockAccessor.GetBlockEntity(at));
            Assert.Contains(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>(), e => e.Itemstack.Collectible == bread);
        }

        [Fact]
        public void AttackKillsADamagedCanoeAtZeroAndOnlyDeathLeavesAWreck()
        {
            using var host = Start();
            var wreck = Add(host, new Block { Code = new AssetLocation("barkcanoe", "barkcanoe-wrecked-oak-north"), EntityClass = "BlockEntityCanoeWreck" });
            var stick = Add(host, new Item { Code = new AssetLocation("game:stick") });
            var player = host.Join("Rower");
            var unloaded = Spawn(host.Server, Seats + ",deconstructible:true,health:100", x: 512010);
            // An unload despawn is not a death, so no wreck block may appear where the unloaded
            // canoe stood.
            host.Server.WorldImpl.DespawnEntity(unloaded, new EntityDespawnData { Reason = EnumDespawnReason.Unload });
            Assert.NotEqual(wreck, host.Server.World.BlockAccessor.GetBlock(unloaded.Pos.AsBlockPos));

            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:5");
            // With 5 health and no maxhealth given, the spawned canoe already has damageState
            // "damaged" before any hit.
            Assert.Equal("damaged", canoe.WatchedAttributes.GetString("damageState"));
            Hand(player).Itemstack = new ItemStack(stick);
            // The stick hit took 5 in the attack test, exactly the 5 health left, so this attack
            // kills through the same death path as ReceiveDamage and must also leave a wreck.
            canoe.OnInteract(player.Entity, Hand(player), canoe.Pos.XYZ, EnumInteractMode.Attack);
            Assert.False(canoe.Alive);
            Assert.Equal(wreck, host.Server.World.BlockAccessor.GetBlock(canoe.Pos.AsBlockPos));
        }

        [Fact]
        public void DeathPlacesACarriedChestOnTheWreckWithItsContents()
        {
            using var host = Start();
            Add(host, new Block { Code = new AssetLocation("barkcanoe", "barkcanoe-wrecked-oak-north"), EntityClass = "BlockEntityCanoeWreck" });
            // A container block of the part's own container class stands for the chest.
            var chestBlock = Add(host, new Block { Code = new AssetLocation("barkcanoe", "chest-north"), EntityClass = "BlockEntityCanoeWreck" });
            var chest = Add(host, new Item { Code = new AssetLocation("game:chest-north") });
            var bread = Add(host, new Item { Code = new AssetLocation("game:bread") });
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:30");
            // The chest stack keeps its contents under Attributes, in inventory/slots, with slot
            // "0" holding 4 bread.
            var stored = new ItemStack(chest);
            var slots = new TreeAttribute();
            slots.SetItemstack("0", new ItemStack(bread, 4));
            stored.Attributes.GetOrAddTreeAttribute("inventory").SetAttribute("slots", slots);
            canoe.GetBehavior<EntityBehaviorRideableAccessories>().Inventory[0].Itemstack = stored;

            canoe.ReceiveDamage(new DamageSource { Type = EnumDamageType.BluntAttack }, 30);
            // The chest block is expected one block above the canoe's block position, on top of
            // the wreck.
            var above = canoe.Pos.AsBlockPos.UpCopy();
            Assert.Equal(chestBlock, host.Server.World.BlockAccessor.GetBlock(above));
            var placed = (BlockEntityContainer)host.Server.World.BlockAccessor.GetBlockEntity(above);
            // The 4 bread come back inside the placed container's inventory, and the chest item
            // itself is not dropped as an entity.
            Assert.Contains(placed.Inventory, s => s.Itemstack?.Collectible == bread && s.StackSize == 4);
            Assert.DoesNotContain(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityItem>(), e => e.Itemstack.Collectible == chest);
        }

        [Fact]
        public void FireDamageLeavesABurntWreckFacingTheCanoesYaw()
        {
            using var host = Start();
            var burnt = Add(host, new Block { Code = new AssetLocation("barkcanoe", "barkcanoe-burnt-oak-west") });
            var canoe = Spawn(host.Server, Seats + ",deconstructible:true,health:10");
            // A yaw of minus half pi selects the west variant of the burnt block.
            canoe.Pos.Yaw = -GameMath.PIHALF;
            // Fire damage chooses the burnt block family instead of the wrecked one.
            canoe.ReceiveDamage(new DamageSource { Type = EnumDamageType.Fire }, 10);
            Assert.Equal(burnt, host.Server.World.BlockAccessor.GetBlock(canoe.Pos.AsBlockPos));
        }

        [Fact]
        public void WreckRotsAfterTwoHoursAndKeepsItsContents()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var wreck = Add(host, new Block { Code = new AssetLocation("barkcanoe", "barkcanoe-wrecked-empty-south"), EntityClass = "BlockEntityCanoeWreck" });
            var rotten = Add(host, new Block { Code = new AssetLocation("barkcanoe", "barkcanoe-rotten-empty-south"), EntityClass = "BlockEntityCanoeWreck" });
            var bread = Add(host, new Item { Code = new AssetLocation("game:bread") });
            var pos = new BlockPos(512000, 110, 512000);
            // Setting the block creates its BlockEntityCanoeWreck, whose slot 2 then gets the
            // bread.
            world.BlockAccessor.SetBlock(wreck.BlockId, pos);
            ((BlockEntityCanoeWreck)world.BlockAccessor.GetBlockEntity(pos)).Inventory[2].Itemstack = new ItemStack(bread);

            // Ticks alone don't age the wreck, so the swap depends on game hours rather than tick
            // counts.
            host.Tick(5000);
            Assert.Equal(wreck, world.BlockAccessor.GetBlock(pos));
            // Two added calendar hours are what turn the wreck into the rotten variant on the next
            // ticks.
            world.CalendarImpl.TotalHoursValue += 2;
            host.Tick(5000);
            Assert.Equal(rotten, world.BlockAccessor.GetBlock(pos));
            // The block entity of the rotten block still has the bread in slot 2.
            Assert.Equal(bread, ((BlockEntityCanoeWreck)world.BlockAccessor.GetBlockEntity(pos)).Inventory[2].Itemstack.Collectible);
        }

        [Fact]
        public void FirstSeatedPlayerBecomesOwnerAndController()
        {
            using var host = Start();
            var first = host.Join("First");
            var second = host.Join("Second");
            var canoe = Spawn(host.Server, Seats);
            var carrier = canoe.GetBehavior<EntityBehaviorCreatureCarrier>();
            // Only the second player mounts, and into the back seat, so owner and controller don't
            // depend on the front seat.
            second.Entity.TryMount(carrier.Seats[1]);
            // Enough ticks pass for the owner's uid and name to be stored in watched attributes.
            host.Tick(1600);
            // The uid is the test host's "uid-" prefix plus the player name.
            Assert.Equal("uid-Second", canoe.WatchedAttributes.GetString("canoeOwnerUid"));
            Assert.Same(second.Entity, carrier.Controller);

            // A later rider takes neither ownership nor control.
            first.Entity.TryMount(carrier.Seats[0]);
            host.Tick(1600);
            Assert.Equal("Second", canoe.WatchedAttributes.GetString("canoeOwnerName"));
            Assert.Same(second.Entity, carrier.Controller);
            // Every seat is controllable in its config, while only the owner is the carrier's
            // controller.
            Assert.All(carrier.Seats, s => Assert.True(((EntitySeat)s).Config.Controllable));
        }

        [Fact]
        public void PlaqueTextFacesDrawTheCanoesOwnWritingSurface()
        {
            using var host = Start();
            var canoe = Spawn(host.Client, Seats);
            // A shared shape with a Hull element whose child face 0 uses plank and face 1 is null.
            // The null face is part of the input the tesselation must get through, and this object
            // must stay unchanged.
            var shared = new Shape { Elements = new[] { new ShapeElement { Name = "Hull", Children = new[] { new ShapeElement { Name = "PlaqueLeftFrontText", FacesResolved = new[] { new ShapeElementFace { Texture = "plank" }, null } } } } } };
            // shape starts as the same reference as shared and is passed by ref, so a cloned shape
            // can come back in its place.
            var shape = shared;
            bool cloned = false;
            string[] deleted = null;
            // cloned is expected to turn true, telling the caller that shape now points to a copy.
            canoe.GetBehavior<EntityBehaviorCanoeOwnership>().OnTesselation(ref shape, "shape", ref cloned, ref deleted);
            Assert.True(cloned);
            // The element is found by its lower-case name. Face 0 now points to a per-entity
            // writing surface, for example writingsurface-leftplaque-0 for entity id 0.
            Assert.Equal("writingsurface-leftplaque-" + canoe.EntityId, shape.GetElementByName("plaqueleftfronttext").FacesResolved[0].Texture);
            // The original shared shape still has plank, showing that only the clone was changed.
            Assert.Equal("plank", shared.GetElementByName("PlaqueLeftFrontText").FacesResolved[0].Texture);
        }

        [Fact]
        public void PassengerPaddlingWithTheOwnerSpeedsTheCanoeUp()
        {
            using var host = Start();
            var oar = Add(host, new Item { Code = new AssetLocation("game:oar") });
            var paddler = host.Join("Paddler");
            var owner = host.Join("Owner");
            var canoe = Spawn(host.Server, Seats + ",speedMultiplier:1.0,passengerEffect:0.6");
            var carrier = canoe.GetBehavior<EntityBehaviorCreatureCarrier>();
            owner.Entity.TryMount(carrier.Seats[0]);
            paddler.Entity.TryMount(carrier.Seats[1]);
            Hand(owner).Itemstack = new ItemStack(oar);
            Hand(paddler).Itemstack = new ItemStack(oar);
            // The owner's direction is set straight on the server behaviour; a passenger whose
            // direction matches it counts as helping.
            canoe.GetBehavior<EntityBehaviorCanoeOwnership>().SetPassengerPaddling(owner.Entity.EntityId, "forward");
            // The client's own player (the paddler) tells the server it paddles forward.
            ((Vintagestory.API.Client.IClientNetworkChannel)host.Client.Network.GetChannel(BarkCanoeOwnershipMod.ChannelName)).SendPacket(new PassengerPaddlingPacket { EntityId = canoe.EntityId, Direction = "forward" });

            // 1500 ticks let the packet reach the server and the passenger counts update.
            host.Tick(1500);
            Assert.Equal(1, canoe.WatchedAttributes.GetInt("helpingPassengers"));
            // One helper: 1.0 + 0.6 = 1.6. The patch class looks the multiplier up by entity id.
            Assert.Equal(1.6f, BoatSpeedPatches.GetBoatSpeedMultiplier(canoe.EntityId), 3);

            // Paddling against the owner hinders.
            ((Vintagestory.API.Client.IClientNetworkChannel)host.Client.Network.GetChannel(BarkCanoeOwnershipMod.ChannelName)).SendPacket(new PassengerPaddlingPacket { EntityId = canoe.EntityId, Direction = "backward" });
            host.Tick(750);
            Assert.Equal(1, canoe.WatchedAttributes.GetInt("hinderingPassengers"));
            // One hinderer: 1.0 − 0.6 = 0.4.
            Assert.Equal(0.4f, BoatSpeedPatches.GetBoatSpeedMultiplier(canoe.EntityId), 3);
        }

        [Fact]
        public void ClientPaddlingReachesTheServerAndAnimatesThePaddlerOnTheClient()
        {
            using var host = Start();
            var oar = Add(host, new Item { Code = new AssetLocation("game:oar") });
            // The client gets its own oar item with the same code, so the client-side stack can
            // resolve it.
            host.Client.WorldImpl.AddItem(new Item { Code = oar.Code });
            var paddler = host.Join("Paddler");
            var owner = host.Join("Owner");
            var canoe = Spawn(host.Server, Seats + ",speedMultiplier:1.0,passengerEffect:0.6");
            owner.Entity.TryMount(canoe.GetBehavior<EntityBehaviorCreatureCarrier>().Seats[0]);
            paddler.Entity.TryMount(canoe.GetBehavior<EntityBehaviorCreatureCarrier>().Seats[1]);
            Hand(paddler).Itemstack = new ItemStack(oar);
            // The paddler's direction is never set on the server here; it has to arrive from the
            // client.
            canoe.GetBehavior<EntityBehaviorCanoeOwnership>().SetPassengerPaddling(owner.Entity.EntityId, "forward");

            // The client's copy of the canoe, with its own player seated behind, oar in hand, paddling forward.
            var me = host.Client.WorldImpl.Player;
            // A client copy with the same entity id, so what the client reports names the server's
            // canoe.
            var clientCanoe = Spawn(host.Client, Seats, id: canoe.EntityId);
            me.Entity.TryMount(clientCanoe.GetBehavior<EntityBehaviorCreatureCarrier>().Seats[1]);
            me.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(host.Client.World.GetItem(oar.Code));
            // A fresh animation manager lets the test ask which animations are active on the
            // client player.
            me.Entity.AnimManager = new AnimationManager();
            // The Forward key, with an oar in hand in the back seat, is what the client has to
            // turn into forward paddling.
            me.Entity.Controls.Forward = true;

            host.Tick(1500);
            Assert.Equal(1, canoe.WatchedAttributes.GetInt("helpingPassengers"));
            Assert.True(me.Entity.AnimManager.IsAnimationActive("barkcanoeForward"));
            // The client copy is marked as mounted through the watched bool CanoeMounted.
            Assert.True(clientCanoe.WatchedAttributes.GetBool("CanoeMounted"));

            // Letting go of the oar clears the paddling on the server and stops the animation.
            me.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            // After the oar leaves the hand, the next ticks clear the paddling and stop the
            // animation.
            host.Tick(1500);
            Assert.False(me.Entity.AnimManager.IsAnimationActive("barkcanoeForward"));
        }

        [Fact]
        public void PhysicsPostfixScalesMotionOnlyOfABoatAPlayerRides()
        {
            using var host = Start();
            // The patched method is EntityBoat.OnPhysicsTick, and the postfix is found by its
            // Harmony owner id.
            var target = AccessTools.Method(typeof(EntityBoat), nameof(EntityBoat.OnPhysicsTick));
            Assert.Contains(Harmony.GetPatchInfo(target).Postfixes, p => p.owner == "com.barkcanoe.patches");
            var player = host.Join("Rower");
            var canoe = Spawn(host.Server, Seats + ",speedMultiplier:1.5");
            canoe.Pos.Motion.Set(0.1, 0, 0);
            // No rider yet, so the motion stays 0.1.
            canoe.OnPhysicsTick(0.05f);
            Assert.Equal(0.1, canoe.Pos.Motion.X, 6);

            player.Entity.TryMount(canoe.GetBehavior<EntityBehaviorCreatureCarrier>().Seats[0]);
            canoe.OnPhysicsTick(0.05f);
            // With a player in a seat, motion X is scaled by speedMultiplier: 0.1 × 1.5 = 0.15.
            Assert.Equal(0.15, canoe.Pos.Motion.X, 6);
            // Disposing before the using block ends shows that shutting the mod down removes its
            // postfix with that owner id.
            host.Dispose();
            Assert.Null(Harmony.GetPatchInfo(target)?.Postfixes.FirstOrDefault(p => p.owner == "com.barkcanoe.patches"));
        }

        [Fact]
        public void ServerTidiesItsConfigFileAndSyncsTheValuesToTheClient()
        {
            using var host = TestHost.Start(typeof(BarkCanoeModSystem), "004_BarkCanoe", h =>
            {
                Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig"));
                // Written in the setup callback, before the mod reads its config, with values the
                // mod has to change.
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "barkcanoeconfig.json"), "{BarkCanoeWaterSpeedMultiplier:2.0,BarkCanoeStorageFlag:5,BarkCanoeCanBeDestroyed:true}");
            });
            var file = JObject.Parse(File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "barkcanoeconfig.json")));
            // The rewritten file holds 1.5 for the multiplier given as 2.0, and 259 for the flag
            // given as 5.
            Assert.Equal(1.5f, (float)file["BarkCanoeWaterSpeedMultiplier"]);
            Assert.Equal(259, (int)file["BarkCanoeStorageFlag"]);
            // The join packet, not only the world config the client starts with, brings the values.
            host.Client.World.Config.SetBool("BarkCanoeCanBeDestroyed", false);
            host.Join("Rower");
            Assert.True(host.Client.World.Config.GetBool("BarkCanoeCanBeDestroyed"));
            // The tidied values are what the world uses.
            Assert.Equal(1.5f, host.Client.World.Config.GetFloat("BarkCanoeWaterSpeedMultiplier"));
            Assert.Equal(259, host.Server.World.Config.GetInt("BarkCanoeStorageFlag"));
        }
    }
}
