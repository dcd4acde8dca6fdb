/*
 * Exercises the walking stick mod inside a test host that runs a server side and a client side in
 * one process. Each test starts a fresh host and joins a player. It registers the items it needs
 * on whichever side the behavior runs and puts stacks into hotbar or off-hand slots. It then
 * drives the mod through ticks, key presses, held-interaction calls or chunk events, and asserts
 * on stats, slots, sounds, lights and dialogs. An item added with Add exists only on the world
 * passed in, so tests that involve both sides use AddBoth and fill the client and server slots
 * separately.
 */
using System;
using System.IO;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using WalkingStick;
using Xunit;

namespace Tests.P065
{
    public class P065WalkingStickTests
    {
        /// <summary>
        /// Every test starts through here with the mod system type and this test's folder name. The
        /// optional callback is passed on to TestHost.Start; the gun config test uses it to write a
        /// config file before the host starts.
        /// </summary>
        static GameHost Start(Action<GameHost> beforeStart = null) => TestHost.Start(typeof(WalkingStick.WalkingStick), "065_WalkingStick", beforeStart);

        /// <summary>An item of the registered class (plain Item without one) on one side's world.</summary>
        static Item Add(CoreAPIBase api, string code, string cls = null)
        {
            // With a class name, the item is created from the type the class registry returns for
            // that name, so the mod's subclass logic runs. Without one it is a plain Item, and
            // only its code matters.
            var item = cls == null ? new Item() : (Item)Activator.CreateInstance(api.ClassRegistry.GetItemClass(cls));
            item.Code = new AssetLocation(code);
            // The value AddItem returns is what callers get, so tests use the instance the world
            // handed back rather than the local.
            return api.WorldImpl.AddItem(item);
        }

        /// <summary>The same item on both sides.</summary>
        static (Item server, Item client) AddBoth(GameHost host, string code, string cls = null) => (Add(host.Server, code, cls), Add(host.Client, code, cls));

        /// <summary>
        /// Index i counts from 0 in the player's hotbar inventory; tests keep the item under test
        /// in slot 0.
        /// </summary>
        static ItemSlot Hotbar(IPlayer p, int i) => p.InventoryManager.GetHotbarInventory()[i];
        static IPlayer ClientPlayer(GameHost host) => host.Client.WorldImpl.Player;

        /// <summary>
        /// Returns null when the category or the source is missing, so a removed modifier can be
        /// told apart from one set to zero. For example, after the stick leaves the hotbar,
        /// Stat(entity, "walkspeed", "walkingstick") must be null.
        /// </summary>
        static float? Stat(Entity e, string category, string source) => e.Stats.Values.TryGetValue(category, out var s) && s.TryGetValue(source, out var v) ? v : null;

        /// <summary>
        /// Putting the stick in hotbar slot 0 must add the walkspeed and hungerrate modifiers under
        /// the "walkingstick" source and raise step height to 1.1 on both server and client
        /// physics. Emptying the slot must drop the walkspeed modifier and bring both sides back to
        /// 0.6.
        /// </summary>
        [Fact]
        public void HeldStickSetsWalkAndHungerStatsAndSyncsTheClient()
        {
            using var host = Start();
            var player = host.Join("Walker");
            var phys = player.Entity.GetBehavior<EntityBehaviorControlledPhysics>();
            var clientPhys = ClientPlayer(host).Entity.GetBehavior<EntityBehaviorControlledPhysics>();
            var stick = Add(host.Server, "walkingstick:walkingstick");

            Hotbar(player, 0).Itemstack = new ItemStack(stick);
            // MarkDirty reports the slot change to the inventory, and the 100 ms tick that follows
            // gives the mod time to react on both sides.
            Hotbar(player, 0).MarkDirty();
            host.Tick(100);

            Assert.Equal(0.05f, Stat(player.Entity, "walkspeed", "walkingstick"));
            Assert.Equal(-0.1f, Stat(player.Entity, "hungerrate", "walkingstick"));
            Assert.Equal(1.1f, phys.StepHeight);
            Assert.Equal(1.1f, clientPhys.StepHeight);
            // ConfigWalkAdd is a static on the mod class, and it must equal the 0.05 walkspeed
            // modifier asserted above.
            Assert.Equal(0.05f, WalkingStick.WalkingStick.ConfigWalkAdd);

            Hotbar(player, 0).Itemstack = null;
            Hotbar(player, 0).MarkDirty();
            host.Tick(100);
            Assert.Null(Stat(player.Entity, "walkspeed", "walkingstick"));
            Assert.Equal(0.6f, phys.StepHeight);
            Assert.Equal(0.6f, clientPhys.StepHeight);
        }

        /// <summary>
        /// A manually set offhanditem hunger rate of 0.2 must survive a rock in the off hand, and
        /// the stick must force it to 0. No tick runs, so the change has to follow directly from
        /// marking the slot dirty.
        /// </summary>
        [Fact]
        public void StickInOffHandCarriesNoOffHandHunger()
        {
            using var host = Start();
            var player = host.Join("Walker");
            var stick = Add(host.Server, "walkingstick:walkingstick-crude");
            var rock = Add(host.Server, "game:rock");
            player.Entity.Stats.Set("hungerrate", "offhanditem", 0.2f);

            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(rock);
            player.Entity.LeftHandItemSlot.MarkDirty();
            Assert.Equal(0.2f, Stat(player.Entity, "hungerrate", "offhanditem"));

            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(stick);
            player.Entity.LeftHandItemSlot.MarkDirty();
            Assert.Equal(0f, Stat(player.Entity, "hungerrate", "offhanditem"));
        }

        /// <summary>
        /// Only the client hotbar slot is filled. The server-side assertion after 200 ms of ticks
        /// therefore depends on the held animation reaching the server from the client.
        /// </summary>
        [Fact]
        public void HeldStickPlaysTheHoldingAnimationOnBothSides()
        {
            using var host = Start();
            var player = host.Join("Walker");
            var (_, stick) = AddBoth(host, "walkingstick:walkingstick");
            Hotbar(ClientPlayer(host), 0).Itemstack = new ItemStack(stick);

            host.Tick(200);

            Assert.True(ClientPlayer(host).Entity.AnimManager.IsAnimationActive("holding-walking-stick-right-arm"));
            Assert.True(player.Entity.AnimManager.IsAnimationActive("holding-walking-stick-right-arm"));
        }

        /// <summary>
        /// Runs on the client only. The ground storage block entity sits in a standalone chunk that
        /// is never placed in the world. Firing a chunk-dirty event for that chunk must add one
        /// point light, and firing it again after the stack is removed must take the light away.
        /// </summary>
        [Fact]
        public void LanternStickInGroundStorageLightsUpUntilRemoved()
        {
            using var host = Start();
            host.Join("Walker");
            var lantern = Add(host.Client, "walkingstick:walkingstick-lantern-iron");
            // The lantern is a plain Item from Add, so the light values the mod should pick up are
            // assigned here directly.
            lantern.LightHsv = new byte[] { 7, 7, 14 };
            var storage = new BlockEntityGroundStorage { Pos = new BlockPos(10, 5, 10) };
            storage.Inventory[0].Itemstack = new ItemStack(lantern);
            var chunk = new ServerChunk(32, null);
            chunk.BlockEntities[storage.Pos] = storage;
            var lights = host.Client.RenderImpl.PointLights;

            host.Client.EventImpl.TriggerChunkDirty(new Vec3i(0, 0, 0), chunk, EnumChunkDirtyReason.MarkedDirty);
            var light = Assert.Single(lights);
            // Block x 10 plus half a block gives 10.5, so the light sits at the center of the
            // storage block.
            Assert.Equal(10.5, light.Pos.X);

            storage.Inventory[0].Itemstack = null;
            host.Client.EventImpl.TriggerChunkDirty(new Vec3i(0, 0, 0), chunk, EnumChunkDirtyReason.MarkedDirty);
            Assert.Empty(lights);
        }

        /// <summary>
        /// Pressing the draw key on the client must swap the sheathed stick in server hotbar slot 0
        /// for the hidden blade. The stored hiddenBladeDurability of 42 must become the blade's
        /// durability attribute, and the sheath must land in the off hand.
        /// </summary>
        [Fact]
        public void DrawKeyDrawsTheSwordCaneBlade()
        {
            using var host = Start();
            var player = host.Join("Walker");
            var (sheathed, clientSheathed) = AddBoth(host, "walkingstick:walkingstick-sheathed", "ItemWalkingStickHidden");
            // The blade and the sheath only need to exist on the server, where the result of the
            // swap is read.
            Add(host.Server, "walkingstick:hidden-blade", "ItemWalkingStickHidden");
            Add(host.Server, "walkingstick:walkingstick-sheath", "ItemWalkingStickHidden");
            var stack = new ItemStack(sheathed);
            stack.Attributes.SetInt("hiddenBladeDurability", 42);
            Hotbar(player, 0).Itemstack = stack;
            // The client slot gets its own sheathed stack so the key handler finds the item there;
            // the durability attribute is only on the server stack.
            Hotbar(ClientPlayer(host), 0).Itemstack = new ItemStack(clientSheathed);

            Assert.True(host.Client.InputImpl.Press("walkingstick-drawsheathe"));

            Assert.Equal("hidden-blade", Hotbar(player, 0).Itemstack.Collectible.Code.Path);
            Assert.Equal(42, Hotbar(player, 0).Itemstack.Attributes.GetInt("durability"));
            Assert.Equal("walkingstick-sheath", player.Entity.LeftHandItemSlot.Itemstack.Collectible.Code.Path);
        }

        /// <summary>
        /// With a torch already in the off hand, the draw must leave both slots as they were and
        /// send the player the "offhand is occupied" message.
        /// </summary>
        [Fact]
        public void DrawingWithAnOccupiedOffHandChangesNothing()
        {
            using var host = Start();
            var player = host.Join("Walker");
            var (sheathed, clientSheathed) = AddBoth(host, "walkingstick:walkingstick-sheathed", "ItemWalkingStickHidden");
            Add(host.Server, "walkingstick:hidden-blade", "ItemWalkingStickHidden");
            Add(host.Server, "walkingstick:walkingstick-sheath", "ItemWalkingStickHidden");
            Hotbar(player, 0).Itemstack = new ItemStack(sheathed);
            Hotbar(ClientPlayer(host), 0).Itemstack = new ItemStack(clientSheathed);
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(Add(host.Server, "game:torch"));

            host.Client.InputImpl.Press("walkingstick-drawsheathe");

            Assert.Equal("walkingstick-sheathed", Hotbar(player, 0).Itemstack.Collectible.Code.Path);
            Assert.Equal("torch", player.Entity.LeftHandItemSlot.Itemstack.Collectible.Code.Path);
            Assert.Contains("Your offhand is occupied.", player.Messages);
        }

        /// <summary>A joined player holding the drawn gun on both sides, with the reload supplies in its hotbar.</summary>
        static ServerPlayer GunHolder(GameHost host, params string[] supplies)
        {
            var player = host.Join("Gunner");
            var (gun, clientGun) = AddBoth(host, "walkingstick:hidden-gun", "ItemWalkingStickGun");
            Hotbar(player, 0).Itemstack = new ItemStack(gun);
            Hotbar(ClientPlayer(host), 0).Itemstack = new ItemStack(clientGun);
            // Supplies start at hotbar slot 1 with two items each. A reload that takes one of each
            // therefore leaves every supply slot at 1.
            for (int i = 0; i < supplies.Length; i++) Hotbar(player, i + 1).Itemstack = new ItemStack(Add(host.Server, supplies[i]), 2);
            return player;
        }

        static GunReloadManager PressReload(GameHost host)
        {
            // The key press must be handled, and Single then requires exactly one reload dialog to
            // be open on the client.
            Assert.True(host.Client.InputImpl.Press("walkingstick-reload"));
            return host.Client.GuiImpl.OpenedGuis.OfType<GunReloadManager>().Single();
        }

        [Fact]
        public void ReloadDialogLoadsTheGunFromHotbarSupplies()
        {
            using var host = Start();
            var player = GunHolder(host, "game:blastingpowder", "walkingstick:paper-cartridge", "game:flaxfibers");

            var dialog = PressReload(host);
            // With the priming slot enabled, the dialog's only static text must name blasting
            // powder among the required supplies.
            Assert.Contains("blasting powder", dialog.SingleComposer.Elements.OfType<GuiElementStaticText>().Single().Text);
            Assert.True(dialog.SingleComposer.FindButton("Reload").Click());

            Assert.Equal(1, Hotbar(player, 0).Itemstack.Attributes.GetInt("isLoaded"));
            // Slots 1 to 3 started with two items each, so 1 left in each means one of each supply
            // was consumed. The dialog must also close after the reload.
            Assert.All(new[] { 1, 2, 3 }, i => Assert.Equal(1, Hotbar(player, i).StackSize));
            Assert.False(dialog.IsOpened());
        }

        [Fact]
        public void ServerGunConfigDropsThePrimingSlotOnBothSides()
        {
            using var host = Start(h =>
            {
                // The file goes into the server's ModConfig/WalkingSticks folder before start, so
                // DisablePrimingSlot is in place when the mod loads its config.
                var dir = Path.Combine(h.Server.GetOrCreateDataPath("ModConfig"), "WalkingSticks");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "walkingstick-flintlock.json"), "{ \"DisablePrimingSlot\": true }");
            });
            // No blasting powder is supplied here, yet the gun must still end up loaded because
            // priming is turned off.
            var player = GunHolder(host, "walkingstick:paper-cartridge", "game:flaxfibers");

            var dialog = PressReload(host);
            Assert.DoesNotContain("blasting powder", dialog.SingleComposer.Elements.OfType<GuiElementStaticText>().Single().Text);
            dialog.SingleComposer.FindButton("Reload").Click();

            Assert.Equal(1, Hotbar(player, 0).Itemstack.Attributes.GetInt("isLoaded"));
        }

        [Fact]
        public void ReloadWithoutCartridgeTakesNothing()
        {
            using var host = Start();
            var player = GunHolder(host, "game:blastingpowder", "game:flaxfibers");

            PressReload(host).SingleComposer.FindButton("Reload").Click();

            Assert.Equal(0, Hotbar(player, 0).Itemstack.Attributes.GetInt("isLoaded"));
            // The blasting powder in slot 1 keeps both items, so nothing is consumed when the
            // cartridge is missing.
            Assert.Equal(2, Hotbar(player, 1).StackSize);
        }
    
        [Fact]
        public void AimedShotHitsTheEntityInFrontAndSpendsTheLoad()
        {
            using var host = Start();
            var player = GunHolder(host);
            // Both the server stack and the client stack are marked loaded. The shot is driven
            // from the client slot, while the spent load is read on the server.
            Hotbar(player, 0).Itemstack.Attributes.SetInt("isLoaded", 1);
            var clientSlot = Hotbar(ClientPlayer(host), 0);
            clientSlot.Itemstack.Attributes.SetInt("isLoaded", 1);
            var target = host.Server.CreateEntity("EntityAgent", new AssetLocation("game:wolf"));
            // The target gets a 1 by 2 selection box and is spawned at a fixed position relative
            // to the shooter, giving the aimed shot something to hit.
            target.SetSelectionBox(1, 2);
            target.ServerPos.SetPos(512000, 120, 511995);
            host.Server.World.SpawnEntity(target);
            var shooter = (EntityAgent)ClientPlayer(host).Entity;

            var handling = EnumHandHandling.NotHandled;
            // The shot is driven in three calls. First the use starts. Then a step at 0.2 s must
            // keep the use going. Finally a step at 0.3 s with the left mouse held must end the
            // use, and that is where the shot fires.
            clientSlot.Itemstack.Collectible.OnHeldInteractStart(clientSlot, shooter, null, null, true, ref handling);
            Assert.True(clientSlot.Itemstack.Collectible.OnHeldInteractStep(0.2f, clientSlot, shooter, null, null));
            shooter.Controls.LeftMouseDown = true;
            Assert.False(clientSlot.Itemstack.Collectible.OnHeldInteractStep(0.3f, clientSlot, shooter, null, null));

            // The hit is checked through the target's onHurt attribute, which must read 8. The
            // server load must also be reset to 0, and the fire sound must have played on the
            // server.
            Assert.Equal(8f, target.WatchedAttributes.GetFloat("onHurt"));
            Assert.Equal(0, Hotbar(player, 0).Itemstack.Attributes.GetInt("isLoaded"));
            Assert.Contains("walkingstick:sounds/gun-fire", host.Server.WorldImpl.Sounds);
        }

        [Fact]
        public void FlameStickBurnsFuelAndSetsFlammableBlocksInTheConeOnFire()
        {
            using var host = Start();
            var player = host.Join("Burner");
            var stick = Add(host.Server, "walkingstick:walkingstick-fennotra", "ItemFennotraWalkingStick");
            // The fire block gets one particle entry so that the particles spawned with it can be
            // counted through ParticleSpawnCount.
            var fire = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:fire"), ParticleProperties = new[] { new AdvancedParticleProperties() } });
            var log = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:log"), CombustibleProps = new CombustibleProperties { BurnDuration = 10 } });
            var stone = host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock") });
            var ba = host.Server.World.BlockAccessor;
            // At eye height (1.7 above the feet at y 120) ahead, beside it, and behind.
            ba.SetBlock(log.BlockId, new BlockPos(512000, 121, 511996));
            ba.SetBlock(stone.BlockId, new BlockPos(512002, 121, 511996));
            ba.SetBlock(log.BlockId, new BlockPos(512000, 121, 512004));
            var slot = Hotbar(player, 0);
            // A hundred seconds of fuel are stored on the stack, and one step must burn 0.05 of
            // it, leaving 99.95.
            slot.Itemstack = new ItemStack(stick);
            ((ItemFennotraWalkingStick)stick).SetFuelSeconds(slot.Itemstack, 100);

            Assert.True(stick.OnHeldInteractStep(1f, slot, player.Entity, null, null));

            // Fire must appear at y 122, directly above the log ahead at y 121. The space above
            // the stone beside it and above the log behind must stay air.
            Assert.Equal(fire.BlockId, ba.GetBlock(new BlockPos(512000, 122, 511996)).BlockId);
            Assert.Equal(0, ba.GetBlock(new BlockPos(512002, 122, 511996)).BlockId);
            Assert.Equal(0, ba.GetBlock(new BlockPos(512000, 122, 512004)).BlockId);
            // The single step must spawn ten particles.
            Assert.Equal(10, host.Server.WorldImpl.ParticleSpawnCount);
            Assert.Equal(99.95, ((ItemFennotraWalkingStick)stick).GetFuelSeconds(slot.Itemstack), 3);
        }

        [Fact]
        public void TwoFlameSticksInUseEachChargeTheirOwnUsersTime()
        {
            using var host = Start();
            // Both players hold stacks of the same item instance, so the test shows that time
            // charged to one user is not charged to the other.
            var stick = (ItemFennotraWalkingStick)Add(host.Server, "walkingstick:walkingstick-fennotra", "ItemFennotraWalkingStick");
            var first = host.Join("Burner");
            var second = host.Join("Torcher");
            foreach (var p in new[] { first, second })
            {
                Hotbar(p, 0).Itemstack = new ItemStack(stick);
                stick.SetFuelSeconds(Hotbar(p, 0).Itemstack, 100);
            }

            stick.OnHeldInteractStep(1f, Hotbar(first, 0), first.Entity, null, null);
            // Game time moves forward by 10 seconds, written in hours, between the first user's
            // first step and their later step at 11 s.
            host.Server.WorldImpl.CalendarImpl.TotalHoursValue += 10 / 3600.0;
            stick.OnHeldInteractStep(1f, Hotbar(second, 0), second.Entity, null, null);
            stick.OnHeldInteractStep(11f, Hotbar(first, 0), first.Entity, null, null);

            // Each first step costs the 0.05 minimum; the first user's second step its 10 game seconds.
            Assert.Equal(99.95, stick.GetFuelSeconds(Hotbar(second, 0).Itemstack), 3);
            Assert.Equal(89.95, stick.GetFuelSeconds(Hotbar(first, 0).Itemstack), 3);
        }

        [Fact]
        public void FlameStickLoopSoundFollowsTheStartSoundAfterFourteenSecondsOfUse()
        {
            using var host = Start();
            host.Join("Burner");
            // The host runs 20 s of ticks before the stick is added and used.
            host.Tick(20000);
            var (_, stick) = AddBoth(host, "walkingstick:walkingstick-fennotra", "ItemFennotraWalkingStick");
            var user = ClientPlayer(host);
            var slot = Hotbar(user, 0);
            slot.Itemstack = new ItemStack(stick);
            ((ItemFennotraWalkingStick)stick).SetFuelSeconds(slot.Itemstack, 100);
            var sounds = host.Client.WorldImpl.LoadedSounds;

            var handling = EnumHandHandling.NotHandled;
            stick.OnHeldInteractStart(slot, user.Entity, null, null, true, ref handling);
            // At 1 s of use the loop sound must not be loaded yet.
            Assert.True(stick.OnHeldInteractStep(1f, slot, user.Entity, null, null));
            Assert.DoesNotContain(sounds, s => s.Params.Location.Path == "sounds/fire-loop");
            // At 14.5 s exactly one playing loop sound must exist, along with one point light for
            // the flame.
            Assert.True(stick.OnHeldInteractStep(14.5f, slot, user.Entity, null, null));
            Assert.Single(sounds, s => s.Params.Location.Path == "sounds/fire-loop" && s.IsPlaying);
            Assert.Single(host.Client.RenderImpl.PointLights);

            // Changing the hotbar slot cancels the use, which ends it like a stop.
            Assert.True(stick.OnHeldInteractCancel(15f, slot, user.Entity, null, null, EnumItemUseCancelReason.ChangeSlot));
            Assert.Empty(host.Client.RenderImpl.PointLights);
            Assert.DoesNotContain(sounds, s => s.Params.Location.Path == "sounds/fire-loop" && s.IsPlaying);
        }

        [Fact]
        public void FlameStickStartSoundReachesAWatcherAfterItsClientLeftAnotherWorld()
        {
            // The client was in another world earlier in this process.
            using (var earlier = Start())
                Add(earlier.Client, "walkingstick:walkingstick-fennotra", "ItemFennotraWalkingStick");
            using var host = Start();
            host.Join("Watcher");
            var user = host.Join("Burner");
            // The server copy of the stick is used by the second joined player. The start sound is
            // then looked for among the client's loaded sounds, which must hold exactly one
            // playing fire sound.
            var (stick, _) = AddBoth(host, "walkingstick:walkingstick-fennotra", "ItemFennotraWalkingStick");
            var slot = Hotbar(user, 0);
            slot.Itemstack = new ItemStack(stick);
            ((ItemFennotraWalkingStick)stick).SetFuelSeconds(slot.Itemstack, 100);

            var handling = EnumHandHandling.NotHandled;
            stick.OnHeldInteractStart(slot, user.Entity, null, null, true, ref handling);

            Assert.Single(host.Client.WorldImpl.LoadedSounds, s => s.Params.Location.Path == "sounds/fire" && s.IsPlaying);
        }

        [Fact]
        public void GasStickLightReachesNearbyPlayersOnly()
        {
            using var host = Start();
            host.Join("Watcher");
            var user = host.Join("Lamplighter");
            var (gas, _) = AddBoth(host, "walkingstick:walkingstick-gas", "ItemWalkingStickGas");
            var slot = Hotbar(user, 0);
            slot.Itemstack = new ItemStack(gas);
            var lights = host.Client.RenderImpl.PointLights;
            // The listener count is taken before the first use so the test can later check that
            // the follow listener was removed together with the light.
            int listeners = host.Client.EventImpl.ListenerCount;

            var handling = EnumHandHandling.NotHandled;
            gas.OnHeldInteractStart(slot, user.Entity, null, null, true, ref handling);
            Assert.Single(lights);
            gas.OnHeldInteractStop(1f, slot, user.Entity, null, null);
            Assert.Empty(lights);
            // The light's follow listener goes with it.
            host.Tick(100);
            Assert.Equal(listeners, host.Client.EventImpl.ListenerCount);

            // A stop reaches the watcher after the user has walked out of range.
            gas.OnHeldInteractStart(slot, user.Entity, null, null, true, ref handling);
            // The user is teleported well away before the stop, and the watcher's light must still
            // go out.
            user.Entity.TeleportTo(new Vec3d(512100, 120, 512000));
            gas.OnHeldInteractStop(1f, slot, user.Entity, null, null);
            Assert.Empty(lights);

            gas.OnHeldInteractStart(slot, user.Entity, null, null, true, ref handling);
            // A new start made out of range must add no light on the client.
            Assert.Empty(lights);
        }

        [Fact]
        public void SheatheKeyPutsTheGunAwayWithItsWearFromEitherHand()
        {
            using var host = Start();
            var player = host.Join("Gunner");
            var (gun, clientGun) = AddBoth(host, "walkingstick:hidden-gun", "ItemWalkingStickGun");
            var (sheath, clientSheath) = AddBoth(host, "walkingstick:walkingstick-gun-sheath", "ItemWalkingStickGun");
            Add(host.Server, "walkingstick:walkingstick-gun-sheathed", "ItemWalkingStickGun");
            // Max durability is 50, and the stored durability is 0. This checks that the worn
            // value is written into hiddenGunDurability. The -1 default given to GetInt makes a
            // missing attribute fail the assertion.
            gun.Durability = 50;
            var worn = new ItemStack(gun);
            worn.Attributes.SetInt("durability", 0);
            Hotbar(player, 0).Itemstack = worn;
            Hotbar(ClientPlayer(host), 0).Itemstack = new ItemStack(clientGun);
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(sheath);

            host.Client.InputImpl.Press("walkingstick-drawsheathe");
            Assert.Equal("walkingstick-gun-sheathed", Hotbar(player, 0).Itemstack.Collectible.Code.Path);
            Assert.Equal(0, Hotbar(player, 0).Itemstack.Attributes.GetInt("hiddenGunDurability", -1));

            // The sheath in the hand and the gun in the off hand.
            Hotbar(player, 0).Itemstack = new ItemStack(sheath);
            // The roles are swapped here, with the sheath in the hand and the gun in the off hand.
            // The key must still produce the sheathed gun and leave the off hand empty.
            Hotbar(ClientPlayer(host), 0).Itemstack = new ItemStack(clientSheath);
            player.Entity.LeftHandItemSlot.Itemstack = new ItemStack(gun);
            host.Client.InputImpl.Press("walkingstick-drawsheathe");
            Assert.Equal("walkingstick-gun-sheathed", Hotbar(player, 0).Itemstack.Collectible.Code.Path);
            Assert.True(player.Entity.LeftHandItemSlot.Empty);
        }

        [Fact]
        public void PathfinderZoomFollowsTheWheelAndRestoresTheView()
        {
            using var host = Start();
            host.Join("Scout");
            // FovTarget is a static and is set before use. Starting the use must then write 30
            // into the client's fieldOfView setting.
            ItemPathfinderWalkingStick.FovTarget = 30;
            var (_, stick) = AddBoth(host, "walkingstick:walkingstick-pathfinder", "ItemPathfinderWalkingStick");
            var slot = Hotbar(ClientPlayer(host), 0);
            slot.Itemstack = new ItemStack(stick);
            var scout = (EntityAgent)ClientPlayer(host).Entity;

            var handling = EnumHandHandling.NotHandled;
            stick.OnHeldInteractStart(slot, scout, null, null, true, ref handling);
            Assert.Equal(30, host.Client.SettingsImpl.Int["fieldOfView"]);
            var capture = host.Client.GuiImpl.OpenedGuis.OfType<WalkingStickScrollCapture>().Single();
            // One wheel notch must be consumed by the scroll capture dialog. After a step and one
            // frame, the projection FOV must read 25, five below the target of 30.
            var wheel = new MouseWheelEventArgs { delta = 1 };
            capture.OnMouseWheel(wheel);
            Assert.True(wheel.IsHandled);
            stick.OnHeldInteractStep(0.5f, slot, scout, null, null);
            host.Tick(host.FrameMs);
            Assert.Equal(25, host.Client.Game.ProjectionFov);

            // Stopping must bring the projection back to 70, clear the static Active flag and
            // close the scroll capture dialog.
            stick.OnHeldInteractStop(1f, slot, scout, null, null);
            host.Tick(host.FrameMs);
            Assert.Equal(70, host.Client.Game.ProjectionFov);
            Assert.False(ItemPathfinderWalkingStick.Active);
            Assert.Empty(host.Client.GuiImpl.OpenedGuis.OfType<WalkingStickScrollCapture>());
        }
    }
}
