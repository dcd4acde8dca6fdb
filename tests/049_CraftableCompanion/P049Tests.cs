/*
 * Exercises the companion mod on a test host by starting the mod, joining players, spawning a
 * companion and driving right clicks through OnInteract. Each spawned companion carries the
 * commandable and openable-container behaviours, plus health and task AI. The tests then check
 * watched attributes, behaviours, player inventories, opened dialogs and world state. Each test
 * builds its own host inside a using block and shares nothing with the others. What a click does
 * depends on the sneak and sprint controls set before OnInteract and on what the passed slot
 * holds.
 */
using System.Linq;
using System.Text;
using CraftableCompanion;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P049
{
    /// <summary>
    /// xUnit makes a fresh instance for each test and calls Dispose after it, so every test begins
    /// with none of the mod's Harmony patches left over from the previous one.
    /// </summary>
    public class P049Tests : System.IDisposable
    {
        /// <summary>
        /// The pickup test also registers an entity type under this code with the companion class,
        /// alongside the spawned entities that use it.
        /// </summary>
        static readonly AssetLocation CompanionCode = new AssetLocation("craftablecompanion:companion");

        // The part never unpatches, so each test takes its patch off again.
        public void Dispose() => new Harmony("allarix.craftablecompanion").UnpatchAll("allarix.craftablecompanion");

        /// <summary>
        /// Boots a host that loads the mod's system type with the mod data under the given name;
        /// callers dispose the host.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(CraftableCompanion.CraftableCompanion), "049_CraftableCompanion");

        /// <summary>
        /// Sets ownership in two places: the guardedPlayerUid watched attribute, and the ownership
        /// claim, which the other tests read back as the uid in the "ownedby" tree.
        /// </summary>
        static void Own(EntityCraftableCompanion c, EntityPlayer p)
        {
            c.WatchedAttributes.SetString("guardedPlayerUid", p.PlayerUID);
            new ModSystemEntityOwnership().ClaimOwnership(c, p);
        }

        /// <summary>
        /// Creates the companion by class name with its two mod behaviours, then adds health and
        /// task AI before spawning. The attributes are replaced with the given JSON, so one test
        /// can set maxhealth, lightHsv, quantitySlots or aitasks. A nonzero id lets a client-side
        /// copy carry the same id as its server counterpart.
        /// </summary>
        static EntityCraftableCompanion Spawn(CoreAPIBase api, long id = 0, string attributes = "{}")
        {
            var e = (EntityCraftableCompanion)api.CreateEntity("EntityCraftableCompanion", CompanionCode, "craftablecompanioncommandable", "craftablecompanionopenablecontainer");
            e.Properties.Attributes = JsonObject.FromJson(attributes);
            e.AddBehavior(new EntityBehaviorHealth(e));
            e.AddBehavior(new EntityBehaviorTaskAI(e));
            e.EntityId = id;
            e.ServerPos.SetPos(512001, 120, 512000);
            api.WorldImpl.SpawnEntity(e);
            return e;
        }

        /// <summary>
        /// Registers the item with the server world only while its id is still 0, then puts a stack
        /// of the given size into the player's active hotbar slot and returns that slot.
        /// </summary>
        static ItemSlot Holding(GameHost host, EntityPlayer player, Item item, int size = 1)
        {
            if (item.ItemId == 0) host.Server.WorldImpl.AddItem(item);
            var slot = player.Player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(item, size);
            return slot;
        }

        /// <summary>
        /// RightMouseDown, sneak and sprint are set on the player's controls before the call,
        /// because the companion chooses between wait, light toggle, pickup, repair and storage
        /// from these flags and the slot's contents. The flags are not reset afterwards.
        /// </summary>
        static void Click(EntityCraftableCompanion c, EntityPlayer p, ItemSlot slot, bool sneak = false, bool sprint = false)
        {
            p.Controls.RightMouseDown = true;
            p.Controls.Sneak = sneak;
            p.Controls.Sprint = sprint;
            c.OnInteract(p, slot, new Vec3d(), EnumInteractMode.Interact);
        }

        /// <summary>
        /// An unowned companion is claimed by whoever clicks it with an empty hand; both ownership
        /// records and the guarded name then point at that player, and the abandoned task no longer
        /// wants to run.
        /// </summary>
        [Fact]
        public void AbandonedCompanionIsClaimedByTheClickingPlayer()
        {
            using var host = Start();
            var tom = host.Join("Tom").Entity;
            var c = Spawn(host.Server);
            // With no owner tree the first tick marks it abandoned, and the abandoned task may run.
            host.Tick(50);
            Assert.Equal(-1, c.WatchedAttributes.GetLong("guardedEntityId"));
            Assert.True(new AiTaskCraftableCompanionAbandoned(c, null, null).ShouldExecute());

            Click(c, tom, tom.Player.InventoryManager.ActiveHotbarSlot);

            Assert.Equal("uid-Tom", c.WatchedAttributes.GetTreeAttribute("ownedby").GetString("uid"));
            Assert.Equal("uid-Tom", c.WatchedAttributes.GetString("guardedPlayerUid"));
            // GuardedName is the player's display name, resolved from the uid that the click
            // stored.
            Assert.Equal("Tom", c.GetBehavior<EntityBehaviorCraftableCompanionCommandable>().GuardedName);
            Assert.False(new AiTaskCraftableCompanionAbandoned(c, null, null).ShouldExecute());
        }

        /// <summary>
        /// Pickup and placement round trip: the entity's bytes go into an item stack and the entity
        /// leaves the world; placing the stack spawns a new companion that keeps its light and
        /// owner.
        /// </summary>
        [Fact]
        public void OwnerPicksTheCompanionUpIntoAnItemAndPlacesItBack()
        {
            using var host = Start();
            var tom = host.Join("Tom").Entity;
            var item = host.Server.WorldImpl.AddItem(new ItemPickupCraftableCompanion { Code = new AssetLocation("craftablecompanion:creature-companion") });
            host.Server.WorldImpl.EntityTypes.Add(new EntityProperties { Code = CompanionCode, Class = "EntityCraftableCompanion" });
            var c = Spawn(host.Server);
            // Only the guardedPlayerUid is set here, with no "ownedby" tree, yet the placed
            // companion ends up with one, so placing claims ownership for the placing player.
            c.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");
            c.lightEmitting = true;
            // The first backpack slot is passed as the click's slot, and that is where the pickup
            // item lands.
            var bag = new InventoryPlayerBackpacks("backpack", "uid-Tom", host.Server)[0];

            Click(c, tom, bag);

            Assert.Equal(item, bag.Itemstack.Item);
            Assert.NotNull(bag.Itemstack.Attributes.GetBytes("CraftableCompanionEntityBytes"));
            Assert.Null(host.Server.World.GetEntityById(c.EntityId));

            var handling = EnumHandHandling.NotHandled;
            var at = new BlockSelection(new BlockPos(10, 5, 10), BlockFacing.UP, null);
            item.OnHeldInteractStart(bag, tom, at, null, true, ref handling);

            var placed = Assert.Single(host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityCraftableCompanion>());
            Assert.True(placed.lightEmitting);
            // The block at (10, 5, 10) is clicked on its top face, so the companion lands at the
            // block's centre one level up: (10.5, 6, 10.5).
            Assert.Equal(new Vec3d(10.5, 6, 10.5), placed.ServerPos.XYZ);
            Assert.Equal("uid-Tom", placed.WatchedAttributes.GetTreeAttribute("ownedby").GetString("uid"));
            Assert.True(bag.Empty);
        }

        /// <summary>
        /// A player who is not the guarded player gets nothing in the slot, and the same entity
        /// instance stays in the world.
        /// </summary>
        [Fact]
        public void NonOwnerCannotPickItUp()
        {
            using var host = Start();
            var ann = host.Join("Ann").Entity;
            host.Server.WorldImpl.AddItem(new ItemPickupCraftableCompanion { Code = new AssetLocation("craftablecompanion:creature-companion") });
            var c = Spawn(host.Server);
            c.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");
            var bag = new InventoryPlayerBackpacks("backpack", "uid-Ann", host.Server)[0];

            Click(c, ann, bag);

            Assert.True(bag.Empty);
            Assert.Same(c, host.Server.World.GetEntityById(c.EntityId));
        }

        /// <summary>
        /// Metal parts revive a dead companion, use up one of the two held, and claim it for the
        /// clicker; a hacking spear then repairs it.
        /// </summary>
        [Fact]
        public void MetalPartsReviveAndSpearRepairs()
        {
            using var host = Start();
            var tom = host.Join("Tom").Entity;
            var c = Spawn(host.Server, attributes: "{\"maxhealth\": 1000}");
            c.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");
            c.Die();
            // A 300 ms tick is run after Die and before the owner's click.
            host.Tick(300);
            var parts = Holding(host, tom, new Item { Code = new AssetLocation("game:metal-parts") }, 2);

            Click(c, tom, parts);

            Assert.True(c.Alive);
            Assert.Equal(1, parts.StackSize);
            Assert.Equal("uid-Tom", c.WatchedAttributes.GetTreeAttribute("ownedby").GetString("uid"));

            var health = c.GetBehavior<EntityBehaviorHealth>();
            health.Health = 100;
            Click(c, tom, Holding(host, tom, new Item { Code = new AssetLocation("game:spear-generic-hacking") }));
            // The repair adds 300 health here: 100 goes to 400 under the 1000 maxhealth set
            // through the attributes.
            Assert.Equal(400, health.Health);
        }

        /// <summary>
        /// Built on the client side, because the help list is asked of the client world and its
        /// player.
        /// </summary>
        [Fact]
        public void InteractionHelpOffersReviveWhenOfflineAndStorageAccess()
        {
            using var host = Start();
            host.Join("Tom");
            host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:metal-parts") });
            var c = Spawn(host.Client);
            string[] Help() => c.GetInteractionHelp(host.Client.WorldImpl, null, host.Client.WorldImpl.Player).Select(w => w.ActionLangCode).ToArray();

            Assert.DoesNotContain("entityinteraction-revive", Help());
            Assert.Contains("craftablecompanion:accessstorage", Help());
            // Killing the companion adds the revive entry to the help list that GetInteractionHelp
            // returns.
            c.Die();
            Assert.Contains("entityinteraction-revive", Help());
        }

        /// <summary>
        /// A sprint click toggles the light on and off using the lightHsv bytes from the
        /// attributes, and it shares one cooldown with the sneak (wait) command.
        /// </summary>
        [Fact]
        public void SprintClickTogglesLightWithSharedCooldown()
        {
            using var host = Start();
            var tom = host.Join("Tom").Entity;
            var c = Spawn(host.Server, attributes: "{\"lightHsv\": [7, 7, 18]}");
            Own(c, tom);
            var hand = tom.Player.InventoryManager.ActiveHotbarSlot;
            // Two seconds of ticks run before the first click, and the light starts off even
            // though lightHsv is configured.
            host.Tick(2000);
            Assert.Null(c.LightHsv);

            Click(c, tom, hand, sprint: true);
            Assert.Equal(new byte[] { 7, 7, 18 }, c.LightHsv);
            // A sneak click (the wait command) right after is on the same cooldown and does nothing.
            Click(c, tom, hand, sneak: true);
            Assert.False(c.GetBehavior<EntityBehaviorCraftableCompanionCommandable>().Sit);

            // After 1.5 s the cooldown has passed, so the second sprint click switches the light
            // off again.
            host.Tick(1500);
            Click(c, tom, hand, sprint: true);
            Assert.Null(c.LightHsv);
        }

        /// <summary>
        /// A stored stamp far ahead of the 1000 ms world clock is treated as a clock that went
        /// back.
        /// </summary>
        [Fact]
        public void CooldownRestartsWhenTheWorldClockWentBack()
        {
            using var host = Start();
            var tom = host.Join("Tom");
            host.Tick(1000);
            tom.Entity.Attributes.SetLong("TotallyArbitraryCooldownStamp", 999999);
            // The first check reports no cooldown and restarts it. The next check, with the
            // default length, then sees the fresh stamp and reports a cooldown.
            Assert.False(CooldownHelper.IsOnCooldown(tom, 250));
            Assert.True(CooldownHelper.IsOnCooldown(tom));
        }

        /// <summary>
        /// Only the guarded player's sneak click puts the companion into waiting.
        /// </summary>
        [Fact]
        public void OwnerSneakClickMakesItWaitAndBlocksMovingTasks()
        {
            using var host = Start();
            var tom = host.Join("Tom").Entity;
            var ann = host.Join("Ann").Entity;
            var c = Spawn(host.Server);
            Own(c, tom);
            var cmd = c.GetBehavior<EntityBehaviorCraftableCompanionCommandable>();
            host.Tick(2000);

            // A click from the other player does nothing. Player cooldown stamps are stored on
            // each player's entity, so the owner's click 1.5 s later is not blocked by this one.
            Click(c, ann, ann.Player.InventoryManager.ActiveHotbarSlot, sneak: true);
            Assert.False(cmd.Sit);
            host.Tick(1500);
            Click(c, tom, tom.Player.InventoryManager.ActiveHotbarSlot, sneak: true);
            Assert.True(cmd.Sit);

            // While waiting, the task manager refuses a moving task such as flee but still allows
            // idle.
            var tm = c.GetBehavior<EntityBehaviorTaskAI>().TaskManager;
            Assert.False(tm.ShouldExecuteTask(new AiTaskFleeEntity(c, null, null)));
            Assert.True(tm.ShouldExecuteTask(new AiTaskIdle(c, null, null)));
            var info = new StringBuilder();
            cmd.GetInfoText(info);
            Assert.StartsWith("Waits", info.ToString());
        }

        /// <summary>
        /// A client and a server copy with the same id and four slots; a click on the client opens
        /// the contents dialog and sets the open flag on both copies.
        /// </summary>
        [Fact]
        public void RightClickOpensStorageAndBothSidesKnowItIsOpen()
        {
            using var host = Start();
            host.Join("Tom");
            var server = Spawn(host.Server, attributes: "{\"quantitySlots\": 4}");
            var client = Spawn(host.Client, server.EntityId, "{\"quantitySlots\": 4}");
            var me = (EntityPlayer)host.Client.WorldImpl.Player.Entity;

            Click(client, me, host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot);

            var dlg = Assert.Single(host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogCreatureContents>());
            Assert.Equal(4, dlg.Inv.Count);
            Assert.True(server.isStorageOpenServer);
            Assert.True(client.isStorageOpenClient);

            // Closing the dialog clears both flags again.
            dlg.TryClose();
            Assert.False(server.isStorageOpenServer);
            Assert.False(client.isStorageOpenClient);
        }

        /// <summary>
        /// The open task comes from the aitasks list in the entity attributes, and it plays its
        /// sounds from the server-side open flag.
        /// </summary>
        [Fact]
        public void OpenTaskFromTheEntityTypeSoundsWhileStorageIsOpen()
        {
            using var host = Start();
            var c = Spawn(host.Server, attributes: "{\"aitasks\": [{\"code\": \"craftablecompanionopen\", \"priority\": 1}]}");
            // Ownership is claimed through the game's ownership system only, with no
            // guardedPlayerUid set.
            new ModSystemEntityOwnership().ClaimOwnership(c, host.Join("Tom").Entity);
            var sounds = host.Server.WorldImpl.Sounds;

            // Setting the flag directly and ticking 50 ms gives the opening sound without any
            // close sound; clearing it gives the chest-close sound.
            c.isStorageOpenServer = true;
            host.Tick(50);
            Assert.Contains("craftablecompanion:sounds/openstorage", sounds);
            Assert.DoesNotContain("game:sounds/block/chestclose", sounds);

            c.isStorageOpenServer = false;
            host.Tick(50);
            Assert.Contains("game:sounds/block/chestclose", sounds);
        }

        /// <summary>
        /// A padlock click by the owner locks the storage; afterwards only the owner's click adds
        /// the "contents-&lt;entityId&gt;" inventory.
        /// </summary>
        [Fact]
        public void PadlockLocksStorageToTheOwner()
        {
            using var host = Start();
            var tom = host.Join("Tom").Entity;
            var ann = host.Join("Ann").Entity;
            var c = Spawn(host.Server);
            Own(c, tom);
            host.Tick(2000);
            var box = c.GetBehavior<EntityBehaviorCraftableOpenableContainer>();

            Click(c, tom, Holding(host, tom, new Item { Code = new AssetLocation("game:padlock-iron") }));
            Assert.True(box.IsLockedToOwner);

            // The non-owner's hand is emptied so the click is a plain storage attempt, not an item
            // use.
            ann.Player.InventoryManager.ActiveHotbarSlot.Itemstack = null;
            Click(c, ann, ann.Player.InventoryManager.ActiveHotbarSlot);
            Assert.DoesNotContain(ann.Player.InventoryManager.Inventories.Keys, k => k.StartsWith("contents-"));
            // A DummySlot with nothing in it stands for the owner's empty hand here.
            Click(c, tom, new DummySlot());
            Assert.Contains(tom.Player.InventoryManager.Inventories.Keys, k => k == "contents-" + c.EntityId);
        }

        /// <summary>
        /// The mod's postfix on the hacking spear's callLocust pulls a far, waiting companion of
        /// the spear holder to within 1.5 blocks horizontally and ends its wait.
        /// </summary>
        [Fact]
        public void SpearCallBringsTheFarOwnedCompanionBack()
        {
            using var host = Start();
            // Confirms that the mod's Harmony id owns a postfix on callLocust before anything else
            // runs.
            Assert.Contains("allarix.craftablecompanion", Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemHackingSpear), "callLocust")).Postfixes.Select(p => p.owner));
            var tom = host.Join("Tom").Entity;
            var c = Spawn(host.Server);
            c.WatchedAttributes.SetString("guardedPlayerUid", "uid-Tom");
            c.WatchedAttributes.SetBool("commandSit", true);
            // Moved about a hundred blocks east of its spawn point, so the call has to move it a
            // long way.
            c.TeleportTo(new Vec3d(512100, 120, 512000));
            var spear = host.Server.WorldImpl.AddItem(new ItemHackingSpear { Code = new AssetLocation("game:spear-generic-hacking") });

            var handling = EnumHandHandling.NotHandled;
            // Using the spear on nothing (null selections) is what runs callLocust and the
            // postfix.
            spear.OnHeldInteractStart(new DummySlot(new ItemStack(spear)), tom, null, null, true, ref handling);

            Assert.True(c.ServerPos.HorDistanceTo(tom.ServerPos) <= 1.5);
            Assert.False(c.WatchedAttributes.GetBool("commandSit"));
        }
    }
}
