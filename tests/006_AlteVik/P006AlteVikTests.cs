/*
 * Exercises the AlteVik mod through a test host. It covers startup registration, config import and
 * sync, asset finalisation, the client's transform editor and debug dialog, and many storage and
 * display block entities. Each of those is checked for which items it accepts, how many a slot or
 * compartment holds, how it gives items back and, for some, the perish rate its inventory applies.
 * Most tests place a block of the mod's registered class at Pos, then call TryPut, TryTake or
 * interaction methods directly and read the inventory. Shelf and Jug build a hanging display shelf
 * and a displayable jug, and Recorder counts held interactions to show when a held item gives way
 * to a block. The empty controller class at the end lets a test check the transfer the mod adds to
 * its tick.
 */
using System.IO;
using System.Linq;
using AlteVik.Core;
using AlteVik.Features.IngotDisplay;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P006
{
    public class P006AlteVikTests
    {
        /// <summary>
        /// Every placed block in these tests sits at this position; Copy() is used wherever a
        /// selection needs its own instance.
        /// </summary>
        static readonly BlockPos Pos = new BlockPos(10, 5, 10);

        /// <summary>
        /// beforeStart runs in setup, before the mod loads, and is used to write config files or
        /// add assets and blocks.
        /// </summary>
        static GameHost Start(System.Action<GameHost> beforeStart = null) => TestHost.Start(typeof(CoreModSystem), "006_AlteVik", beforeStart);

        [Fact]
        public void StartRegistersTheWallHookAndImportsTheLibraryIngotCapacity()
        {
            using var host = Start(h =>
            {
                Directory.CreateDirectory(Path.Combine(h.DataPath, "ModConfig"));
                // A capacity of 7 is written only into the other mod's config file,
                // selvario.server.json.
                File.WriteAllText(Path.Combine(h.DataPath, "ModConfig", "selvario.server.json"), "{ \"IngotDisplaySlotCapacity\": 7 }");
            });

            // BlockWallHook is registered under its own name, while the name AlteVikDisplayRack
            // maps to the BlockAccessoryDisplayRack type.
            Assert.Equal("BlockWallHook", host.Server.ClassRegistry.GetBlockClass("BlockWallHook")?.Name);
            Assert.NotNull(host.Client.ClassRegistry.GetBlockEntity("BlockEntityWallHook"));
            Assert.Equal("BlockAccessoryDisplayRack", host.Server.ClassRegistry.GetBlockClass("AlteVikDisplayRack")?.Name);
            // 7 can only have come from the imported file.
            Assert.Equal(7, CoreModSystem.ServerConfig.IngotDisplaySlotCapacity);
            // The config is written back with the imported value.
            Assert.Contains("\"IngotDisplaySlotCapacity\": 7", File.ReadAllText(Path.Combine(host.DataPath, "ModConfig", "altevik.server.json")));
        }

        [Fact]
        public void JoiningPlayerGetsTheServerConfig()
        {
            using var host = Start();
            // The instance loaded at start, kept to compare with the one in place after the join.
            var loaded = CoreModSystem.ServerConfig;

            host.Join("Tom");

            // The client's copy is replaced by the one the server sent.
            Assert.NotSame(loaded, CoreModSystem.ServerConfig);
            Assert.Equal(loaded.IngotDisplaySlotCapacity, CoreModSystem.ServerConfig.IngotDisplaySlotCapacity);
        }

        [Fact]
        public void AssetsFinalizeGivesAlteVikBlocksPriorityAndMergesTabsWithSameStacks()
        {
            Block shelf = null, plank = null;
            using var host = Start(h =>
            {
                // Two tab lists with identical stacks; the altevik tab appears in both.
                JsonItemStack Stack() => new JsonItemStack { Type = EnumItemClass.Block, Code = new AssetLocation("altevik:gemshelf-north") };
                shelf = h.Server.WorldImpl.AddBlock(new Block
                {
                    Code = new AssetLocation("altevik", "gemshelf-north"),
                    CreativeInventoryStacks = new[]
                    {
                        new CreativeTabAndStackList { Tabs = new[] { "altevik" }, Stacks = new[] { Stack() } },
                        new CreativeTabAndStackList { Tabs = new[] { "decorative", "altevik" }, Stacks = new[] { Stack() } },
                    }
                });
                plank = h.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game", "planks-oak") });
            });

            // Blocks in the altevik domain get PlacedPriorityInteract, while the plank in the game
            // domain does not.
            Assert.True(shelf.PlacedPriorityInteract);
            Assert.False(plank.PlacedPriorityInteract);
            // The two lists merge into one, with tabs joined without duplicates: altevik first,
            // then decorative.
            var merged = Assert.Single(shelf.CreativeInventoryStacks);
            Assert.Equal(new[] { "altevik", "decorative" }, merged.Tabs);
        }

        [Fact]
        public void TransformEditorGetsAndSetsTheHeldItemsCustomTransform()
        {
            using var host = Start();
            host.Join("Tom");
            // The held axe defines its onToolDisplayTransform with a translation of 0.25 on x.
            var tool = host.Client.WorldImpl.AddItem(new Item
            {
                Code = new AssetLocation("game:axe-copper"),
                Attributes = JsonObject.FromJson("{ onToolDisplayTransform: { translation: { x: 0.25, y: 0, z: 0 } } }")
            });
            host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(tool);

            // The editor's list of extra transforms includes the tool display one, so the events
            // below can target it by attribute name.
            Assert.Contains(GuiDialogTransformEditor.extraTransforms, t => t.AttributeName == "onToolDisplayTransform");
            var get = new TreeAttribute();
            get.SetString("target", "onToolDisplayTransform");
            // The get event fills the tree with the held item's values, here translateX 0.25, and
            // sets preventDefault in the same tree.
            host.Client.Event.PushEvent("ongettransform", get);
            Assert.Equal(0.25f, get.GetFloat("translateX"));
            Assert.True(get.GetBool("preventDefault"));

            var set = new TreeAttribute();
            // inDrawerTransform is not on the item yet, so setting it writes a new attribute with
            // a scale of 2 on all three axes.
            set.SetString("target", "inDrawerTransform");
            set.SetFloat("scaleX", 2); set.SetFloat("scaleY", 2); set.SetFloat("scaleZ", 2);
            host.Client.Event.PushEvent("onsettransform", set);
            // The new transform is read back from the item's Attributes and parsed as a
            // ModelTransform.
            Assert.Equal(2f, tool.Attributes["inDrawerTransform"].AsObject<ModelTransform>().ScaleXYZ.X);
        }

        [Fact]
        public void BnbDebugOpensTheLayoutEditor()
        {
            using var host = Start();
            host.Join("Tom");

            // RunLine returns the chat reply to the client command, and the command also opens the
            // editor dialog.
            Assert.Equal("AlteVik debug editor opened.", host.RunLine(".bnb debug"));
            Assert.Contains(host.Client.GuiImpl.OpenedGuis, g => g.GetType().Name == "GuiDialogBnbDebugEditor");
        }

        static Vintagestory.API.Client.GuiDialog OpenBnbDebug(GameHost host, string presetFileText)
        {
            // The presets file lives under the client's ModData, in AlteVik/debug-presets.json,
            // and is written before the dialog opens so the dialog reads this text.
            var file = Path.Combine(host.Client.GetOrCreateDataPath("ModData"), "AlteVik", "debug-presets.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, presetFileText);
            host.RunLine(".bnb debug");
            // Exactly one editor dialog is expected to be open.
            return host.Client.GuiImpl.OpenedGuis.Single(g => g.GetType().Name == "GuiDialogBnbDebugEditor");
        }

        static void ClickButton(Vintagestory.API.Client.GuiDialog dialog, string text)
            => Assert.True(dialog.SingleComposer.Elements.OfType<Vintagestory.API.Client.GuiElementTextButton>().Single(b => b.Text == text).Click());

        [Fact]
        public void BnbDebugPresetListScrollsWhenTheDraggedSliderIsReleased()
        {
            using var host = Start();
            host.Join("Tom");
            // Ten presets, P01 to P10, all for the producerack profile.
            var presets = Enumerable.Range(1, 10).Select(i => $"{{ \"Name\": \"P{i:00}\", \"ProfileKey\": \"producerack\" }}");
            var dialog = OpenBnbDebug(host, "{ \"Presets\": [" + string.Join(",", presets) + "] }");
            // Load Preset brings up the preset list with its scroll slider.
            ClickButton(dialog, "Load Preset");

            var slider = dialog.SingleComposer.GetSlider("preset-scroll");
            // Two value changes as during a drag, first 2 and then 3, with no mouse release in
            // between.
            slider.TriggerOnlySetValue(2);
            slider.TriggerOnlySetValue(3);
            // The drag does not rebuild the dialog under the slider; the release scrolls the list.
            Assert.Same(slider, dialog.SingleComposer.GetSlider("preset-scroll"));
            // Releasing the mouse ends the drag; with the slider at 3, the list shows presets 3 to
            // 10 of the 10.
            dialog.OnMouseUp(new Vintagestory.API.Client.MouseEvent(0, 0));
            Assert.Contains(dialog.SingleComposer.Elements.OfType<Vintagestory.API.Client.GuiElementStaticText>(), t => t.Text == "Showing 3-10 of 10");
        }

        [Fact]
        public void BnbDebugPresetSaveKeepsAPresetFileItCouldNotRead()
        {
            using var host = Start();
            host.Join("Tom");
            var carrot = host.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot") });
            host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(carrot);
            // Cut-off JSON that cannot be parsed as a presets file.
            var dialog = OpenBnbDebug(host, "{ \"Presets\": [ { \"Name\": \"Old\", ");
            // The carrot in hand becomes the preset's content, and Save then writes a new presets
            // file.
            ClickButton(dialog, "Use Held Item");
            ClickButton(dialog, "Save Preset");

            var file = Path.Combine(host.Client.GetOrCreateDataPath("ModData"), "AlteVik", "debug-presets.json");
            Assert.Contains("\"Preset\"", File.ReadAllText(file));
            // The unreadable text is kept word for word beside the new file, under the .unreadable
            // suffix, instead of being lost.
            Assert.Equal("{ \"Presets\": [ { \"Name\": \"Old\", ", File.ReadAllText(file + ".unreadable"));
        }

        [Fact]
        public void IngotDisplayAddsAndTakesBySlot()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // The block comes from the mod's registered class, so its interaction code is the
            // mod's.
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockIngotDisplay"));
            block.Code = new AssetLocation("altevik", "ingotdisplay-north");
            block.EntityClass = "BlockEntityIngotDisplay";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var ingot = world.AddItem(new Item { Code = new AssetLocation("game:ingot-copper"), MaxStackSize = 64 });
            var player = host.Join("Smith");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(ingot, 10);
            var be = (BlockEntityIngotDisplay)world.BlockAccessor.GetBlockEntity(Pos);
            // The top-right slot of a north-facing rack.
            var sel = new BlockSelection { Position = Pos.Copy(), HitPosition = new Vec3d(13 / 16.0, 12 / 16.0, 1 / 16.0) };
            // The same controls object is changed between clicks to switch between put, put-all,
            // take and take-all.
            var controls = player.Entity.Controls;

            // Shift alone with ingots in hand adds a single ingot: 10 → 9.
            controls.ShiftKey = true;
            Assert.True(block.OnBlockInteractStart(world, player, sel));
            Assert.Equal(9, hand.StackSize);
            // Shift and ctrl together put the remaining 9 into the display, emptying the hand with
            // all 10 stored.
            controls.CtrlKey = true;
            Assert.True(block.OnBlockInteractStart(world, player, sel));
            Assert.True(hand.Empty);
            Assert.Equal(10, be.Inventory.Sum(s => s.StackSize));

            // With no modifier and an empty hand, one ingot is taken back.
            controls.ShiftKey = false;
            controls.CtrlKey = false;
            Assert.True(block.OnBlockInteractStart(world, player, sel));
            Assert.Equal(1, hand.StackSize);
            // Ctrl with that one ingot in hand takes the rest: the player's inventories hold 10
            // again and the display is empty.
            controls.CtrlKey = true;
            Assert.True(block.OnBlockInteractStart(world, player, sel));
            Assert.Equal(10, player.InventoryManager.Inventories.Values.SelectMany(i => i).Where(s => s.Itemstack?.Collectible == ingot).Sum(s => s.StackSize));
            Assert.Equal(0, be.Inventory.Sum(s => s.StackSize));

            // Shift and ctrl with an empty hand lock the rack to its owner, and a second time
            // unlock it; a client's copy follows each synced state.
            var client = new BlockEntityIngotDisplay { Pos = Pos.Copy(), Block = block };
            // Copies the server entity's state into the client copy through ToTreeAttributes and
            // FromTreeAttributes, as a sync would.
            void Sync() { var tree = new TreeAttribute(); be.ToTreeAttributes(tree); client.FromTreeAttributes(tree, world); }
            // This player joins after the display was used, so the first player is the owner.
            var other = host.Join("Ann");
            // CtrlKey is still set from before, so adding shift gives the shift-and-ctrl pair with
            // an empty hand.
            hand.Itemstack = null;
            controls.ShiftKey = true;
            Assert.True(block.OnBlockInteractStart(world, player, sel));
            Sync();
            // Locked: the other player is refused on the synced copy.
            Assert.False(client.CanPlayerAccess(other));
            Assert.True(block.OnBlockInteractStart(world, player, sel));
            Sync();
            Assert.True(client.CanPlayerAccess(other));
        }

        [Fact]
        public void WallHookHoldsOneAcceptedItem()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var hook = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockWallHook"));
            hook.Code = new AssetLocation("altevik", "wallhook-north");
            hook.EntityClass = "BlockEntityWallHook";
            // Item codes are matched against these parts: lantern-up matches "lantern" and stick
            // does not.
            hook.Attributes = JsonObject.FromJson("{ wallHook: { acceptedCodeParts: [\"lantern\"] } }");
            world.AddBlock(hook);
            world.BlockAccessor.SetBlock(hook.BlockId, Pos);
            var lantern = world.AddItem(new Item { Code = new AssetLocation("game:lantern-up") });
            var stick = world.AddItem(new Item { Code = new AssetLocation("game:stick") });
            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var sel = new BlockSelection { Position = Pos.Copy() };
            var be = (BlockEntityDisplay)world.BlockAccessor.GetBlockEntity(Pos);

            hand.Itemstack = new ItemStack(stick);
            // The stick is refused, but the click still counts as handled and the hand keeps it.
            Assert.True(hook.OnBlockInteractStart(world, player, sel));
            Assert.Equal(1, hand.StackSize);
            hand.Itemstack = new ItemStack(lantern, 2);
            // Two clicks with two lanterns, yet only the first places one, because the hook holds
            // a single item.
            Assert.True(hook.OnBlockInteractStart(world, player, sel));
            Assert.True(hook.OnBlockInteractStart(world, player, sel));
            Assert.Equal(1, hand.StackSize);
            Assert.Same(lantern, be.Inventory[0].Itemstack.Collectible);

            hand.Itemstack = null;
            // An empty hand takes the lantern back, and slot 0 is empty again.
            Assert.True(hook.OnBlockInteractStart(world, player, sel));
            Assert.True(be.Inventory[0].Empty);
            Assert.Equal(1, hand.StackSize);
        }

        [Fact]
        public void MushroomBasketsTakeNormalMushroomsUpTo64AndPerishByTheConfig()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockMushroomBaskets"));
            block.Code = new AssetLocation("altevik", "mushroombaskets-north");
            block.EntityClass = "BlockEntityMushroomBaskets";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.MushroomBaskets.BlockEntityMushroomBaskets)world.BlockAccessor.GetBlockEntity(Pos);
            var normal = world.AddItem(new Item { Code = new AssetLocation("game:mushroom-fieldmushroom-normal"), MaxStackSize = 128 });
            var harvested = world.AddItem(new Item { Code = new AssetLocation("game:mushroom-fieldmushroom-harvested") });
            // A source of 100 normal mushrooms; their max stack of 128 is above the basket's 64,
            // so the basket's own limit decides.
            var source = new DummySlot(new ItemStack(normal, 100));
            var player = host.Join("Tom");

            // Harvested mushrooms are refused; only the normal variant is taken.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(harvested, 5)), 3, 5));
            // Slot 3 takes 64 of the 100, and 36 stay in the source.
            Assert.True(be.TryPut(source, 3, 100));
            Assert.Equal(64, be.Inventory[3].StackSize);
            Assert.Equal(36, source.StackSize);

            var stack = be.Inventory[3].Itemstack;
            // The rate of a container in the open (0.537) times the configured 0.5, then 0.25.
            Assert.Equal(0.2685f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, stack), 4);
            Assert.Equal(1f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Dry, stack));
            // Changing the config takes effect on the next rate query, without reloading the
            // block: 0.537 × 0.25 = 0.13425.
            CoreModSystem.ServerConfig.MushroomBasketsPerishMultiplier = 0.25f;
            Assert.Equal(0.1342f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, stack), 4);

            // TryTake of 64 from slot 3 empties it.
            Assert.True(be.TryTake(player, 3, 64));
            Assert.True(be.Inventory[3].Empty);
        }

        [Fact]
        public void PalletStoresUpTo700FullBlocksOfOneKind()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockPalet"));
            block.Code = new AssetLocation("altevik", "palet-north");
            block.EntityClass = "BlockEntityPalet";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.BlockPalet.BlockEntityPalet)world.BlockAccessor.GetBlockEntity(Pos);
            // A max stack of 1000, above the pallet's 700, so the pallet's own limit decides.
            var granite = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), MaxStackSize = 1000 });
            var andesite = world.AddBlock(new Block { Code = new AssetLocation("game:rock-andesite") });
            var chest = world.AddBlock(new Block { Code = new AssetLocation("game:chest-east"), EntityClass = "GenericTypedContainer" });
            var player = host.Join("Tom");
            var source = new DummySlot(new ItemStack(granite, 800));

            // The chest block is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(chest)), 1));
            // 800 offered, 700 taken, 100 left in the source.
            Assert.True(be.TryPut(source, 800));
            Assert.Equal(700, be.Inventory[0].StackSize);
            Assert.Equal(100, source.StackSize);
            // Full, and of one kind only.
            Assert.False(be.TryPut(source, 1));
            // Taking one frees room for exactly one more.
            Assert.True(be.TryTake(player, 1));
            // Andesite is refused while granite is stored, even though there is room.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(andesite)), 1));
            Assert.True(be.TryPut(source, 1));
            Assert.Equal(700, be.Inventory[0].StackSize);
        }

        [Fact]
        public void LargeBarrelSpoutFillsAndClearsItsTwoByTwoByTwoFootprint()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // Encodes an offset part for multiblock codes: 0 stays "0", 1 becomes "p1" and −1
            // becomes "n1", so offset (−1, 1, 0) gives multiblock-monolithic-n1-p1-0.
            string Enc(int v) => v == 0 ? "0" : v > 0 ? "p" + v : "n" + -v;
            // Registers a filler block for each of the 18 offsets with x from −1 to 1, y from 0 to
            // 1 and z from −1 to 1.
            for (int x = -1; x <= 1; x++)
                for (int y = 0; y <= 1; y++)
                    for (int z = -1; z <= 1; z++)
                        world.AddBlock(new BlockMultiblock { Code = new AssetLocation($"game:multiblock-monolithic-{Enc(x)}-{Enc(y)}-{Enc(z)}"), Offset = new Vec3i(x, y, z) });
            var barrel = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockLargeBarrelSpout"));
            barrel.Code = new AssetLocation("altevik", "largebarrelspout");
            barrel.EntityClass = "BlockEntityLargeBarrelSpout";
            world.AddBlock(barrel);
            // Counts fillers in the 3×3×3 cube around Pos, where index i gives x = i % 3 − 1, y =
            // i / 9 % 3 − 1 and z = i / 3 % 3 − 1 (i = 14 is (1, 0, 0)), plus the 3×3 layer two
            // blocks above Pos.
            int Fillers() => Enumerable.Range(0, 27).Count(i => world.BlockAccessor.GetBlock(Pos.AddCopy(i % 3 - 1, i / 9 % 3 - 1, i / 3 % 3 - 1)) is BlockMultiblock)
                + Enumerable.Range(0, 9).Count(i => world.BlockAccessor.GetBlock(Pos.AddCopy(i % 3 - 1, 2, i / 3 - 1)) is BlockMultiblock);

            // DoPlaceBlock, with no player, places the controller at Pos together with its
            // fillers.
            Assert.True(barrel.DoPlaceBlock(world, null, new BlockSelection { Position = Pos.Copy() }, new ItemStack(barrel)));

            // Seven cells beside the controller, one block up at most, each pointing back to it.
            Assert.Equal(7, Fillers());
            var above = (BlockMultiblock)world.BlockAccessor.GetBlock(Pos.UpCopy());
            // The filler above Pos resolves its control position back to Pos.
            Assert.Equal(Pos, above.GetControlBlockPos(Pos.UpCopy()));
            // A neighbouring spout keeps its own cells when this one is broken.
            var neighbour = Pos.AddCopy(-2, 0, 0);
            Assert.True(barrel.DoPlaceBlock(world, null, new BlockSelection { Position = neighbour.Copy() }, new ItemStack(barrel)));
            int NeighbourCells() => Enumerable.Range(0, 27).Select(i => neighbour.AddCopy(i % 3 - 1, i / 9 % 3 - 1, i / 3 % 3 - 1))
                .Count(p => world.BlockAccessor.GetBlock(p) is BlockMultiblock mb && mb.GetControlBlockPos(p).Equals(neighbour));
            Assert.Equal(7, NeighbourCells());
            // Breaking the first spout removes only its own fillers; all 7 of the neighbour's
            // remain.
            world.BlockAccessor.BreakBlock(Pos, host.Join("Tom"));
            Assert.Equal(7, NeighbourCells());
            world.BlockAccessor.BreakBlock(neighbour, host.Join("Ann"));
            // After both spouts are broken, no filler is left around Pos or above it.
            Assert.Equal(0, Fillers());
        }

        [Fact]
        public void GardenersBagsHoldGrainAndFertilizerByTheirCapacities()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockGardenersBags"));
            block.Code = new AssetLocation("altevik", "gardenersbags-north");
            block.EntityClass = "BlockEntityGardenersBags";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.GardenersBags.BlockEntityGardenersBags)world.BlockAccessor.GetBlockEntity(Pos);
            // The grain food category in NutritionProps marks rye as grain.
            var rye = world.AddItem(new Item { Code = new AssetLocation("game:grain-rye"), MaxStackSize = 2000, NutritionProps = new FoodNutritionProperties { FoodCategory = EnumFoodCategory.Grain } });
            // Bonemeal counts as fertilizer through its fertilizerProps attribute.
            var bonemeal = world.AddItem(new Item { Code = new AssetLocation("game:bonemeal"), MaxStackSize = 2000, Attributes = JsonObject.FromJson("{ fertilizerProps: { n: 0, p: 10, k: 0 } }") });
            var stick = world.AddItem(new Item { Code = new AssetLocation("game:stick") });
            var grain = new DummySlot(new ItemStack(rye, 1500));
            var fertilizer = new DummySlot(new ItemStack(bonemeal, 1500));

            // The stick is neither grain nor fertilizer and is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick, 5)), 0, 5));
            // Bag 0 takes 1200 of the 1500 rye; bag 1 below takes 600 of the 1500 bonemeal.
            Assert.True(be.TryPut(grain, 0, 1500));
            Assert.Equal(1200, be.Inventory[0].StackSize);
            Assert.True(be.TryPut(fertilizer, 1, 1500));
            Assert.Equal(600, be.Inventory[1].StackSize);
            // A bag holds one kind only.
            Assert.False(be.TryPut(fertilizer, 0, 1));

            // Grain keeps at 0.2 (the container's own 1 outside a room times 0.2), and at the cellar's 0.08 in a small
            // room closed by stone (the container's own 0.5 in a closed room times 0.16).
            var stack = be.Inventory[0].Itemstack;
            Assert.Equal(0.2f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, stack), 4);
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite"), BlockMaterial = EnumBlockMaterial.Stone });
            // Granite with the Stone material is placed on every face around Pos.
            foreach (var face in BlockFacing.ALLFACES) world.BlockAccessor.SetBlock(stone.BlockId, Pos.AddCopy(face));
            Assert.Equal(0.16f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, stack), 4);
        }

        [Fact]
        public void StorageDrawersTakeShelfItemsAndSyncDrawerState()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockStorageDrawers"));
            block.Code = new AssetLocation("altevik", "storagedrawers-north");
            block.EntityClass = "BlockEntityStorageDrawers";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.StorageDrawers.BlockEntityStorageDrawers)world.BlockAccessor.GetBlockEntity(Pos);
            // The shelf size attribute makes the jar displayable, which is what the drawers
            // accept.
            var jar = world.AddItem(new Item { Code = new AssetLocation("game:jar"), MaxStackSize = 16, Attributes = JsonObject.FromJson("{ displayable: { shelf: { size: { width: 4, height: 6, length: 4 } } } }") });
            var stick = world.AddItem(new Item { Code = new AssetLocation("game:stick") });
            var source = new DummySlot(new ItemStack(jar, 40));

            // ToggleDrawer returns true when it opens drawer 2, which slot 12 belongs to.
            Assert.True(be.ToggleDrawer(2));
            // A stick without display attributes is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick)), 12, 1));
            // 40 jars offered and 16 stored, the jar's max stack size.
            Assert.True(be.TryPut(source, 12, 40));
            // One stack per drawer slot by default.
            Assert.Equal(16, be.Inventory[12].StackSize);

            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            // A fresh instance of the same type, filled only from the saved tree and without an
            // Api at first.
            var loaded = (AlteVik.Features.StorageDrawers.BlockEntityStorageDrawers)System.Activator.CreateInstance(be.GetType());
            loaded.Pos = Pos.Copy();
            loaded.Block = block;
            loaded.FromTreeAttributes(tree, world);
            // A freshly loaded block takes its saved drawer state, as later syncs do.
            Assert.True(loaded.IsDrawerOpen(2));
            Assert.Equal(16, loaded.Inventory[12].StackSize);
            // With Api set, loading the same tree again keeps drawer 2 open and drawer 0 closed.
            loaded.Api = host.Server;
            loaded.FromTreeAttributes(tree, world);
            Assert.True(loaded.IsDrawerOpen(2));
            Assert.False(loaded.IsDrawerOpen(0));
        }

        [Fact]
        public void PowderJarsHoldOnePowderByJarSize()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockPowderJar"));
            block.Code = new AssetLocation("altevik", "powderjar-north");
            block.EntityClass = "BlockEntityPowderJar";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.PowderJar.BlockEntityPowderJar)world.BlockAccessor.GetBlockEntity(Pos);
            var sulfur = world.AddItem(new Item { Code = new AssetLocation("game:powder-sulfur"), MaxStackSize = 64 });
            var borax = world.AddItem(new Item { Code = new AssetLocation("game:powder-borax"), MaxStackSize = 64 });
            var stick = world.AddItem(new Item { Code = new AssetLocation("game:stick") });
            // Sums stack sizes over the slots from from to to − 1, counting a null slot as 0.
            int Stored(int from, int to) => Enumerable.Range(from, to - from).Sum(i => be.Inventory[i]?.StackSize ?? 0);

            // A stick is no powder and is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick)), 0, 1));
            // Jar 0 is small (4 stacks), jar 2 large (6 stacks).
            Assert.True(be.TryPut(new DummySlot(new ItemStack(sulfur, 1000)), 0, 1000));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(sulfur, 1000)), 2, 1000));
            // 4 × 64 = 256 in jar 0 plus 6 × 64 = 384 in jar 2 gives 640 over the whole inventory.
            Assert.Equal(256 + 384, Stored(0, be.Inventory.Count));
            // Jar 0 already holds sulfur, so borax goes only into the empty jar 1.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(borax, 5)), 0, 5));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(borax, 5)), 1, 5));
        }

        [Fact]
        public void ChefsCounterTankTakesAndGivesBackLiquid()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockChefsCounter"));
            block.Code = new AssetLocation("altevik", "chefscounter-north");
            block.EntityClass = "BlockEntityChefsCounter";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.ChefsCounter.BlockEntityChefsCounter)world.BlockAccessor.GetBlockEntity(Pos);
            // 100 items per litre, so 1000 portions are 10 litres, a full 10-litre bucket.
            var water = world.AddItem(new Item { Code = new AssetLocation("game:waterportion"), MaxStackSize = 5000, Attributes = JsonObject.FromJson("{ waterTightContainerProps: { containable: true, itemsPerLitre: 100 } }") });
            var bucket = (BlockLiquidContainerTopOpened)world.AddBlock(new BlockLiquidContainerTopOpened { Code = new AssetLocation("game:woodbucket"), Attributes = JsonObject.FromJson("{ capacityLitres: 10 }") });
            // OnLoaded is run directly on the bucket, which is added after startup.
            bucket.OnLoaded(host.Server);
            var player = host.Join("Cook");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(bucket);
            bucket.SetContents(hand.Itemstack, new[] { new ItemStack(water, 1000) });

            // The first interaction pours the whole bucket into the tank; the second, with the
            // bucket empty, fills it back with the 1000.
            Assert.True(be.OnLiquidInteract(player));
            Assert.Null(bucket.GetContent(hand.Itemstack));
            Assert.True(be.OnLiquidInteract(player));
            Assert.Equal(1000, bucket.GetContent(hand.Itemstack).StackSize);
            // The tank is empty again, so an empty-handed try does nothing more.
            bucket.SetContents(hand.Itemstack, new ItemStack[0]);
            Assert.False(be.OnLiquidInteract(player));
        }

        [Fact]
        public void ProduceBinTakesLargeProduceUpToThreeStacks()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockProduceBin"));
            block.Code = new AssetLocation("altevik", "producebin-north");
            block.EntityClass = "BlockEntityProduceBin";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.ProduceBin.BlockEntityProduceBin)world.BlockAccessor.GetBlockEntity(Pos);
            var cabbage = world.AddItem(new Item { Code = new AssetLocation("game:vegetable-cabbage"), MaxStackSize = 64 });
            var carrot = world.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot"), MaxStackSize = 64 });
            var source = new DummySlot(new ItemStack(cabbage, 64));

            // Carrots are refused by the bin.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(carrot, 10)), 10));
            // Four full stacks of cabbage offered; the fourth finds the three-stack limit reached.
            for (int i = 0; i < 4; i++)
            {
                source.Itemstack = new ItemStack(cabbage, 64);
                be.TryPut(source, 64);
            }
            // 3 × 64 = 192 stored of the 256 offered.
            Assert.Equal(3 * 64, be.Inventory.Sum(s => s.StackSize));
            // A storage vessel's vegetable rate (0.75) times the configured 0.5, wherever the bin stands.
            var stack = be.Inventory.First(s => !s.Empty).Itemstack;
            Assert.Equal(0.375f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, stack), 4);
        }

        [Fact]
        public void BasicBenchDrawerOverflowsIntoItsOwnFreeSection()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockBasicBench"));
            block.Code = new AssetLocation("altevik", "basicbench-north");
            block.EntityClass = "BlockEntityBasicBench";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.BasicBench.BlockEntityBasicBench)world.BlockAccessor.GetBlockEntity(Pos);
            var nails = world.AddItem(new Item { Code = new AssetLocation("game:metalnailsandstrips-iron"), MaxStackSize = 32 });
            var source = new DummySlot(new ItemStack(nails, 32));
            var player = host.Join("Tom");

            // Nails stack to 32, so section 0 is full after the first 32.
            Assert.True(be.TryPut(source, 0, 32));
            source.Itemstack = new ItemStack(nails, 32);
            // Section 0 is full (one stack), so the rest goes to the first free section of drawer 0.
            Assert.True(be.TryPut(source, 0, 32));
            Assert.Equal(32, be.Inventory[0].StackSize);
            // Slots 1 to 5, the other sections of drawer 0, together hold the overflowing 32,
            // while slots 6 to 11 hold none.
            Assert.Equal(32, Enumerable.Range(1, 5).Sum(i => be.Inventory[i].StackSize));
            Assert.Equal(0, Enumerable.Range(6, 6).Sum(i => be.Inventory[i].StackSize));

            // int.MaxValue asks for everything in slot 0.
            Assert.True(be.TryTake(player, 0, int.MaxValue));
            Assert.True(be.Inventory[0].Empty);
        }

        [Fact]
        public void ChunkDisplayTakesOreStacksBySlot()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockChunkDisplay"));
            block.Code = new AssetLocation("altevik", "chunkdisplay-north");
            block.EntityClass = "BlockEntityChunkDisplay";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.ChunkDisplay.BlockEntityChunkDisplay)world.BlockAccessor.GetBlockEntity(Pos);
            var ore = world.AddItem(new Item { Code = new AssetLocation("game:ore-poor-malachite-granite"), MaxStackSize = 32 });
            var flint = world.AddItem(new Item { Code = new AssetLocation("game:flint") });
            var source = new DummySlot(new ItemStack(ore, 40));

            // Flint is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(flint, 3)), 4, 3));
            // 40 ore into slot 4: 32, the ore's max stack, is taken and 8 stay in the source.
            Assert.True(be.TryPut(source, 4, 40));
            Assert.Equal(32, be.Inventory[4].StackSize);
            Assert.Equal(8, source.StackSize);
            // The remaining 8 go into slot 5.
            Assert.True(be.TryPut(source, 5, 40));
            Assert.Equal(8, be.Inventory[5].StackSize);
        }

        [Fact]
        public void CrockShelfHoldsOneCrockASlotAtHalfPerishSpeed()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockCrockShelf"));
            block.Code = new AssetLocation("altevik", "crockshelf-north");
            block.EntityClass = "BlockEntityCrockShelf";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.CrockShelf.BlockEntityCrockShelf)world.BlockAccessor.GetBlockEntity(Pos);
            var crock = world.AddBlock(new Block { Code = new AssetLocation("game:crock-burned"), MaxStackSize = 16 });
            var plank = world.AddBlock(new Block { Code = new AssetLocation("game:planks-oak") });
            var source = new DummySlot(new ItemStack(crock, 3));

            // A plank is refused; only the crock is taken.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(plank)), 0));
            // The first put moves a single crock out of three.
            Assert.True(be.TryPut(source, 0));
            // Slot 0 already holds a crock, so the next put fails and 2 stay in the source.
            Assert.False(be.TryPut(source, 0));
            Assert.Equal(1, be.Inventory[0].StackSize);
            Assert.Equal(2, source.StackSize);
            var stack = be.Inventory[0].Itemstack;
            // Perishing runs at 0.5 and drying stays at 1.
            Assert.Equal(0.5f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Perish, stack));
            Assert.Equal(1f, be.Inventory.GetTransitionSpeedMul(EnumTransitionType.Dry, stack));
        }

        [Fact]
        public void AccessoryRackTakesPinsOnAPinRackByItsSixteenPegs()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("AlteVikDisplayRack"));
            block.Code = new AssetLocation("altevik", "pindisplay-north");
            block.EntityClass = "AlteVikDisplayRack";
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            var be = (AlteVik.Features.AccessoryDisplay.BlockEntityAccessoryDisplayRack)world.BlockAccessor.GetBlockEntity(Pos);
            var pin = world.AddItem(new Item { Code = new AssetLocation("game:clothes-pin-bronze") });
            var necklace = world.AddItem(new Item { Code = new AssetLocation("game:clothes-necklace-gold") });
            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            // Selection box 3 chooses peg slot 3.
            var sel = new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = 3 };

            hand.Itemstack = new ItemStack(necklace);
            // A necklace is refused on a pin rack.
            Assert.False(be.OnInteract(player, sel));
            hand.Itemstack = new ItemStack(pin, 20);
            // Seventeen clicks with 20 pins: 16 pegs fill, the 17th click finds none free, and 4
            // pins stay in hand.
            for (int i = 0; i < 17; i++) be.OnInteract(player, sel);
            Assert.Equal(16, be.Inventory.Count(s => !s.Empty));
            Assert.Equal(4, hand.StackSize);

            hand.Itemstack = null;
            // An empty hand takes back the pin from the selected peg 3.
            Assert.True(be.OnInteract(player, sel));
            Assert.True(be.Inventory[3].Empty);
            Assert.Equal(1, hand.StackSize);
        }

        /// <summary>
        /// Builds a block of the mod's registered class with the given code, always in the altevik
        /// domain, sets it at Pos with the given entity class and returns its block entity cast to
        /// T.
        /// </summary>
        static T Place<T>(GameHost host, string blockClass, string code, string entityClass) where T : BlockEntity
        {
            var world = host.Server.WorldImpl;
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass(blockClass));
            block.Code = new AssetLocation("altevik", code);
            block.EntityClass = entityClass;
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, Pos);
            return (T)world.BlockAccessor.GetBlockEntity(Pos);
        }

        [Fact]
        public void FirewoodHolderStores686Firewood()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.FirewoodHolder.BlockEntityFirewoodHolder>(host, "BlockFirewoodHolder", "firewoodholder-north", "BlockEntityFirewoodHolder");
            var firewood = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:firewood"), MaxStackSize = 1000 });
            var stone = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stone-granite") });
            var source = new DummySlot(new ItemStack(firewood, 700));

            // Granite stone is refused by the firewood holder.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stone)), 1));
            // 686 of the 700 firewood fit, and 14 stay in the source.
            Assert.True(be.TryPut(source, 700));
            Assert.Equal(686, be.Inventory[0].StackSize);
            Assert.Equal(14, source.StackSize);
        }

        [Fact]
        public void StoneStorageStoresOneStoneKind()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.StoneStorage.BlockEntityStoneStorage>(host, "BlockStoneStorage", "stonestorage-north", "BlockEntityStoneStorage");
            var granite = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stone-granite"), MaxStackSize = 64 });
            var basalt = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stone-basalt"), MaxStackSize = 64 });
            var flint = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:flint") });

            // Flint is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(flint)), 1));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(granite, 64)), 64));
            // Basalt is refused while granite is stored.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(basalt, 64)), 64));
            Assert.Equal(64, be.Inventory[0].StackSize);
        }

        [Fact]
        public void GemShelfHoldsFiveCutGemsASlot()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.GemShelf.BlockEntityGemShelf>(host, "BlockGemShelf", "gemshelf-north", "BlockEntityGemShelf");
            var emerald = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:gem-emerald-rough"), MaxStackSize = 64 });
            var quartz = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:clearquartz") });
            var source = new DummySlot(new ItemStack(emerald, 8));

            // Clear quartz is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(quartz)), 0, 1));
            // Slot 11 takes 5 of the 8 emeralds, and 3 stay.
            Assert.True(be.TryPut(source, 11, 8));
            Assert.Equal(5, be.Inventory[11].StackSize);
            Assert.Equal(3, source.StackSize);
        }

        [Fact]
        public void LittleThingsCompartmentsHoldThreeStacksOfOneMarkedItem()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.LittleThings.BlockEntityLittleThings>(host, "BlockLittleThings", "littlethings-north", "BlockEntityLittleThings");
            // The inLittleThings attribute marks the items the compartments accept.
            var button = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:button"), MaxStackSize = 16, Attributes = JsonObject.FromJson("{ inLittleThings: true }") });
            var bead = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bead"), MaxStackSize = 16, Attributes = JsonObject.FromJson("{ inLittleThings: true }") });
            var stick = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") });
            var source = new DummySlot(new ItemStack(button, 60));

            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick)), 0, 1));
            // Compartment 1 takes three stacks of 16 buttons, 48 in all, and 12 stay in the
            // source.
            Assert.True(be.TryPut(source, 1, 60));
            Assert.Equal(60 - 48, source.StackSize);
            // Compartment 1 holds buttons, so a bead goes only into compartment 2.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(bead, 1)), 1, 1));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(bead, 1)), 2, 1));
        }

        /// <summary>A hanging shelf with one display surface 16 voxels wide, 12 high and 1 deep: four slots along x.</summary>
        static Block Shelf(GameHost host, string displayProperties = "{ placementSurfaces: [ { size: { width: 16, height: 12, length: 1 }, voxelPosition: { x: 0, y: 8, z: 0 } } ] }", CoreAPIBase side = null)
        {
            // Defaults to the server side; the preview test builds the shelf on the client.
            side ??= host.Server;
            var block = (Block)System.Activator.CreateInstance(side.ClassRegistry.GetBlockClass("BlockHangingShelf"));
            block.Code = new AssetLocation("altevik", "hangingshelf-north");
            block.EntityClass = "BlockEntityHangingShelf";
            // HangingShelfDisplay is the block entity behaviour that holds the display inventory
            // read through BEBehaviorDisplay.
            block.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "HangingShelfDisplay" } };
            // The shape location read when surfaces are taken from the shape asset.
            block.Shape = new CompositeShape { Base = new AssetLocation("altevik:block/hangingshelf") };
            var display = new BlockBehaviorDisplay(block);
            // With "{}", as in the nested-surface test, the surfaces come from the shape asset
            // instead of these properties.
            display.Initialize(JsonObject.FromJson(displayProperties));
            // The same one-behaviour array serves as both the collectible and the block
            // behaviours.
            block.CollectibleBehaviors = block.BlockBehaviors = new BlockBehavior[] { display };
            // Added to the chosen side's world, which assigns the block id.
            return side.WorldImpl.AddBlock(block);
        }

        /// <summary>
        /// A displayable jug 6 voxels wide, 6 high and 4 long, stacking to 8.
        /// </summary>
        static Item Jug(GameHost host, CoreAPIBase side = null) => (side ?? host.Server).WorldImpl.AddItem(new Item { Code = new AssetLocation("game:jug-burned"), MaxStackSize = 8, Attributes = JsonObject.FromJson("{ displayable: { shelf: { size: { width: 6, height: 6, length: 4 } } } }") });

        [Fact]
        public void DisplayItemsStackOnAnOverlappingNeighbourUpToTheSurfaceHeight()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var shelf = Shelf(host);
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos);
            var jug = Jug(host);
            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(jug, 3);
            // Interacts with Pos on the given selection box; the box index picks a slot along x, 4
            // voxels apart.
            bool Click(int box) => shelf.OnBlockInteractStart(world, player, new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = box });
            // Slots are looked up by string keys such as "0-0-0"; the stacked jug is expected
            // under "0-0-0-1".
            var inventory = world.BlockAccessor.GetBlockEntity(Pos).GetBehavior<BEBehaviorDisplay>().Inventory;

            // The first jug goes to slot 0 and covers x 0 up to 6.
            Assert.True(Click(0));
            // The slot beside it (4 voxels on) overlaps the 6 wide jug, so the next jug stacks on it,
            // and a third would stand higher than the surface.
            Assert.True(Click(1));
            // Two 6-high jugs already reach the surface height of 12 and a third would reach 18,
            // so it is refused and 1 jug stays in hand.
            Click(1);
            Assert.Equal(1, hand.StackSize);
            Assert.False(inventory["0-0-0-1"]?.Empty ?? true);
            // The slot at x 4 stays empty, because its jug went onto slot 0's stack.
            Assert.True(inventory["0-4-0"]?.Empty ?? true);
        }

        [Fact]
        public void DisplaySurfacesNestedInTheShapeTakeItems()
        {
            // The shape has a frame with a child element named psurface0-w16-h12-l1 from y 8,
            // matching the default surface in Shelf.
            using var host = Start(h => h.Server.AssetsImpl.Add(new AssetLocation("altevik:shapes/block/hangingshelf.json"), System.Text.Encoding.UTF8.GetBytes(
                "{ \"elements\": [ { \"name\": \"frame\", \"from\": [0, 0, 0], \"to\": [16, 16, 2], \"children\": [ { \"name\": \"psurface0-w16-h12-l1\", \"from\": [0, 8, 0], \"to\": [16, 8, 1] } ] } ] }")));
            var world = host.Server.WorldImpl;
            // Empty display properties, so the only surface is the nested shape element.
            var shelf = Shelf(host, "{}");
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos);
            var player = host.Join("Tom");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Jug(host));

            // Box 3 is at x = 3 × 4 = 12, which gives slot key "0-12-0".
            Assert.True(shelf.OnBlockInteractStart(world, player, new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = 3 }));
            Assert.False(world.BlockAccessor.GetBlockEntity(Pos).GetBehavior<BEBehaviorDisplay>().Inventory["0-12-0"]?.Empty ?? true);
        }

        [Fact]
        public void HangingShelfLoadsWithDefaultSoundsAndDropsItsDisplayedItemsWhenBroken()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // Built with default sounds, which on load are replaced by the plank sounds checked
            // next.
            var shelf = Shelf(host);
            // Loaded with the default sounds, it takes plank sounds.
            Assert.Equal(new AssetLocation("game:sounds/block/planks"), shelf.Sounds.Place);
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos);
            var jug = Jug(host);
            var player = host.Join("Tom");
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(jug);

            Assert.True(shelf.OnBlockInteractStart(world, player, new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = 2 }));
            Assert.True(player.InventoryManager.ActiveHotbarSlot.Empty);
            // Breaking the shelf drops the jug it displayed as an item entity in the world.
            world.BlockAccessor.BreakBlock(Pos, player);

            Assert.Contains(world.LoadedEntities.Values, e => (e as EntityItem)?.Itemstack?.Collectible == jug);
        }

        [Fact]
        public void DisplayBlockPlacedWithoutAStackStartsEmptyAndFromAStackGetsItsItems()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var shelf = Shelf(host);
            var jug = Jug(host);
            var player = host.Join("Tom");
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos);
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(jug);
            shelf.OnBlockInteractStart(world, player, new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = 0 });
            var tree = new TreeAttribute();
            world.BlockAccessor.GetBlockEntity(Pos).GetBehavior<BEBehaviorDisplay>().ToTreeAttributes(tree);
            var stack = new ItemStack(shelf);
            // Only displayInventory is copied from the saved tree onto the block's item stack.
            stack.Attributes["displayInventory"] = tree["displayInventory"];
            BEBehaviorDisplay Placed(BlockPos at) => world.BlockAccessor.GetBlockEntity(at).GetBehavior<BEBehaviorDisplay>();

            // Placed without a stack, so the shelf starts empty.
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos.EastCopy(2));
            // Placed with the stack, whose display inventory the new block entity takes over.
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos.EastCopy(4), stack);

            Assert.DoesNotContain(Placed(Pos.EastCopy(2)).Inventory.SlotsByslotId.Values, s => !s.Empty);
            Assert.Same(jug, Placed(Pos.EastCopy(4)).Inventory["0-0-0"]?.Itemstack?.Collectible);
        }

        class Recorder : CollectibleBehavior
        {
            /// <summary>
            /// The number of held interactions that reached this behaviour.
            /// </summary>
            public int Calls;
            public Recorder(CollectibleObject c) : base(c) { }
            /// <summary>
            /// Only counts, leaving both handling values as they were given.
            /// </summary>
            public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling, ref EnumHandling handling) => Calls++;
        }

        [Fact]
        public void HeldItemGivesWayToAlteVikBlocksOnlyWithAModifier()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // A plain block in the altevik domain, with granite of the game domain above it.
            var shelf = world.AddBlock(new Block { Code = new AssetLocation("altevik", "gemshelf-north") });
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game", "rock-granite") });
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos);
            world.BlockAccessor.SetBlock(stone.BlockId, Pos.UpCopy());
            var item = new Item { Code = new AssetLocation("game:stick") };
            var recorder = new Recorder(item);
            item.CollectibleBehaviors = new CollectibleBehavior[] { recorder };
            var player = host.Join("Tom");
            var slot = new DummySlot(new ItemStack(world.AddItem(item)));
            // Starts at PreventDefault, so a reset to NotHandled shows up.
            EnumHandHandling handling = EnumHandHandling.PreventDefault;

            player.Entity.Controls.ShiftKey = true;
            // Shift on an altevik block: the held item's behaviour is skipped and handling set to
            // NotHandled, leaving the click to the block.
            item.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = Pos.Copy() }, null, true, ref handling);
            Assert.Equal(0, recorder.Calls);
            Assert.Equal(EnumHandHandling.NotHandled, handling);

            // On the granite above, the behaviour runs even with shift held.
            item.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = Pos.UpCopy() }, null, true, ref handling);
            Assert.Equal(1, recorder.Calls);

            player.Entity.Controls.ShiftKey = false;
            // Without shift, the behaviour runs on the altevik block too.
            item.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = Pos.Copy() }, null, true, ref handling);
            Assert.Equal(2, recorder.Calls);
        }
        [Fact]
        public void TailorBenchSlotsTakeTwineFibreAndClothByTheirRules()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.TailorBench.BlockEntityTailorBench>(host, "BlockTailorBench", "tailorbench-north", "BlockEntityTailorBench");
            var twine = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:flaxtwine"), MaxStackSize = 64 });
            var cloth = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:cloth-plain"), MaxStackSize = 64 });
            var source = new DummySlot(new ItemStack(twine, 64));

            // Cloth is refused in the twine slot 0, and twine in the cloth slot 2.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(cloth, 4)), 0, 4));
            Assert.False(be.TryPut(new DummySlot(new ItemStack(twine, 4)), 2, 4));
            // The twine slot holds the configured 320, more than one stack.
            for (int i = 0; i < 6; i++) { source.Itemstack = new ItemStack(twine, 64); be.TryPut(source, 0, 64); }
            // Six puts of 64 would be 384; the slot stops at 320, five stacks.
            Assert.Equal(320, be.Inventory[0].StackSize);
            Assert.True(be.TryPut(new DummySlot(new ItemStack(cloth, 4)), 2, 4));
            Assert.Equal(4, be.Inventory[2].StackSize);
        }

        [Fact]
        public void GardenerBenchSeedRackTakesSeedsUpToThreeStacksAndDrawersTakeTheRest()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.GardenerBench.BlockEntityGardenerBench>(host, "BlockGardenerBench", "gardenerbench-north", "BlockEntityGardenerBench");
            var seeds = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:seeds-carrot"), MaxStackSize = 64 });
            var stick = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick"), MaxStackSize = 64 });
            var source = new DummySlot(new ItemStack(seeds, 64));

            // A stick is refused by the seed rack slot 0.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick, 4)), 0, 4));
            for (int i = 0; i < 4; i++) { source.Itemstack = new ItemStack(seeds, 64); be.TryPut(source, 0, 64); }
            // Four puts of 64 seeds, 192 stored: three stacks.
            Assert.Equal(192, be.Inventory[0].StackSize);
            // Slot 24 is a drawer slot and takes the stick.
            Assert.True(be.TryPut(new DummySlot(new ItemStack(stick, 4)), 24, 4));
        }

        [Fact]
        public void WorkbenchSlotsTakeFirewoodToTheConfigAndOneToolEach()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.Workbench.BlockEntityWorkbench>(host, "BlockWorkbench", "workbench-north", "BlockEntityWorkbench");
            var firewood = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:firewood"), MaxStackSize = 32 });
            // The rackable attribute is set on the saw for the tool slots.
            var saw = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:saw-copper"), MaxStackSize = 4, Attributes = JsonObject.FromJson("{ rackable: true }") });
            var source = new DummySlot(new ItemStack(firewood, 32));

            // A saw is refused in firewood slot 0, and firewood in tool slot 5.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(saw)), 0, 1));
            Assert.False(be.TryPut(new DummySlot(new ItemStack(firewood, 1)), 5, 1));
            for (int i = 0; i < 3; i++) { source.Itemstack = new ItemStack(firewood, 32); be.TryPut(source, 0, 32); }
            // Three puts of 32 firewood: the slot stops at 64.
            Assert.Equal(64, be.Inventory[0].StackSize);
            var saws = new DummySlot(new ItemStack(saw, 2));
            // Of two saws, only one goes into slot 5.
            Assert.True(be.TryPut(saws, 5, 2));
            Assert.Equal(1, be.Inventory[5].StackSize);
            Assert.Equal(1, saws.StackSize);
        }
            [Fact]
        public void ChefsCounterBurnerTakesOneHeldPotIntoAnEmptyInput()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.ChefsCounter.BlockEntityChefsCounter>(host, "BlockChefsCounter", "chefscounter-north", "BlockEntityChefsCounter");
            var pot = host.Server.WorldImpl.AddBlock(new BlockCookingContainer { Code = new AssetLocation("game:claypot-burned") });
            var player = host.Join("Cook");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            // A stack of two pots is refused, and the burner input stays empty.
            hand.Itemstack = new ItemStack(pot, 2);
            be.OnBurnerInteract(player, new BlockSelection { Position = Pos.Copy() });
            Assert.True(be.Inventory[1].Empty);
            hand.Itemstack = new ItemStack(pot);
            // A single pot goes in and the hand empties.
            Assert.True(be.OnBurnerInteract(player, new BlockSelection { Position = Pos.Copy() }));
            Assert.True(hand.Empty);
            Assert.Same(pot, be.Inventory[1].Itemstack.Collectible);
        }

        [Fact]
        public void ChefsCounterHoldsAHeldPieAndGivesItBack()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.ChefsCounter.BlockEntityChefsCounter>(host, "BlockChefsCounter", "chefscounter-north", "BlockEntityChefsCounter");
            // A pie with variant state perfect, a finished pie the counter holds as it is.
            var pie = host.Server.WorldImpl.AddBlock(new BlockPie { Code = new AssetLocation("game:pie-perfect"), Variant = { ["state"] = "perfect" } });
            var player = host.Join("Cook");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(pie);
            // The first interaction places the held pie; the second gives it back to the empty
            // hand.
            Assert.True(be.OnPieInteract(player));
            Assert.True(hand.Empty);
            Assert.True(be.OnPieInteract(player));
            Assert.Same(pie, hand.Itemstack?.Collectible);
        }
            [Fact]
        public void DeliDisplayTakesMeatAndCheeseSlicesByShelfCapacity()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.DeliDisplay.BlockEntityDeliDisplay>(host, "BlockDeliDisplay", "delidisplay-north", "BlockEntityDeliDisplay");
            var meat = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:redmeat-raw"), MaxStackSize = 64 });
            var wedge = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:cheese-cheddar-4slice"), MaxStackSize = 64 });
            var slice = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:cheese-cheddar-1slice"), MaxStackSize = 64 });
            var source = new DummySlot(new ItemStack(meat, 30));

            // A four-slice cheese wedge is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(wedge, 1)), 0, 1));
            // The top shelf holds 12 meat a slot; the rest goes on to the next slot.
            Assert.True(be.TryPut(source, 0, 30));
            // 30 meat: 12 + 12 + 6 across slots 0, 1 and 2.
            Assert.Equal(12, be.Inventory[0].StackSize);
            Assert.Equal(12, be.Inventory[1].StackSize);
            Assert.Equal(6, be.Inventory[2].StackSize);
            // The bottom shelf holds 8 cheese slices a slot.
            var cheese = new DummySlot(new ItemStack(slice, 10));
            // Asking for 8 of 10 single slices: slot 5 holds 8.
            Assert.True(be.TryPut(cheese, 5, 8));
            Assert.Equal(8, be.Inventory[5].StackSize);
        }

        [Fact]
        public void PeltGlueHoldsOneHideAndGivesItBack()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.PeltWallGlue.BlockEntityPeltWallGlue>(host, "BlockPeltWallGlue", "peltwallglue-north", "BlockEntityPeltWallGlue");
            var hide = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:hide-raw-large"), MaxStackSize = 16 });
            var stick = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") });
            var player = host.Join("Tom");
            var source = new DummySlot(new ItemStack(hide, 2));

            // A stick is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick))));
            Assert.True(be.TryPut(source));
            // The glue holds one hide, so the second put fails and 1 stays in the source.
            Assert.False(be.TryPut(source));
            Assert.Equal(1, source.StackSize);
            Assert.True(be.TryTake(player));
            Assert.True(be.Inventory[0].Empty);
            // Nothing is left to take.
            Assert.False(be.TryTake(player));
        }
            [Fact]
        public void ProduceRackBasketsTakeSmallProduceUpToThreeStacksOfOneKind()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.VeggieBasketRack.BlockEntityVeggieBasketRack>(host, "BlockVeggieBasketRack", "veggiebasketrack-north", "BlockEntityVeggieBasketRack");
            var carrot = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot"), MaxStackSize = 64 });
            var onion = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:vegetable-onion"), MaxStackSize = 64 });
            var cabbage = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:vegetable-cabbage"), MaxStackSize = 64 });
            var source = new DummySlot(new ItemStack(carrot, 64));

            // Cabbage is refused by the small produce baskets.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(cabbage, 4)), 0, 4));
            for (int i = 0; i < 4; i++) { source.Itemstack = new ItemStack(carrot, 64); be.TryPut(source, 0, 64); }
            // 192 stored of the 256 offered: the three-stack limit.
            Assert.Equal(3 * 64, be.Inventory.Sum(s => s.StackSize));
            // Basket 0 holds carrots, so the onion goes only into basket 1.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(onion, 4)), 0, 4));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(onion, 4)), 1, 4));
        }

        [Fact]
        public void ProduceStallTakesOneProduceKindACompartmentOnItsTwoCompartments()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.ProduceStalls.BlockEntityProduceStall>(host, "BlockProduceStall", "producestall-north", "BlockEntityProduceStall");
            var carrot = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot"), MaxStackSize = 64 });
            var cabbage = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:vegetable-cabbage"), MaxStackSize = 64 });
            var stick = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") });

            // A stick is refused.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(stick)), 0, 1));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(carrot, 40)), 0, 40));
            // Compartment 0 holds carrots, so cabbage is refused there and taken in compartment 1.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(cabbage, 4)), 0, 4));
            Assert.True(be.TryPut(new DummySlot(new ItemStack(cabbage, 4)), 1, 4));
            // A two-compartment stall has no third compartment.
            Assert.False(be.TryPut(new DummySlot(new ItemStack(carrot, 4)), 2, 4));
            Assert.Equal(44, be.Inventory.Sum(s => s.StackSize));
            // A compartment holds the configured 8 stacks, past the item's own stack size.
            for (int i = 0; i < 10; i++) be.TryPut(new DummySlot(new ItemStack(carrot, 64)), 0, 64);
            // Compartment 0 stops at 8 × 64 = 512 carrots; with the 4 cabbages the total is 516.
            Assert.Equal(8 * 64 + 4, be.Inventory.Sum(s => s.StackSize));
        }

        [Fact]
        public void ClaymakersBenchTakesClayAndFlintPastAStackAndGivesThemBack()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var be = Place<AlteVik.Features.ClaymakersBench.BlockEntityClaymakersBench>(host, "BlockClaymakersBench", "claymakersbench-north", "BlockEntityClaymakersBench");
            // The clicks go through this block's interaction method rather than the block
            // entity's.
            var bench = world.BlockAccessor.GetBlock(Pos);
            var clay = world.AddItem(new Item { Code = new AssetLocation("game:clay-blue"), MaxStackSize = 64 });
            var flint = world.AddItem(new Item { Code = new AssetLocation("game:flint"), MaxStackSize = 64 });
            var player = host.Join("Potter");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            // Shift and ctrl are held for the puts below.
            player.Entity.Controls.ShiftKey = player.Entity.Controls.CtrlKey = true;
            void Click(int box) => Assert.True(bench.OnBlockInteractStart(world, player, new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = box }));

            hand.Itemstack = new ItemStack(flint, 64);
            // Flint on box 0 is not taken.
            Click(0);
            Assert.True(be.Inventory[0].Empty);
            // The flint slot holds 128, two stacks.
            for (int i = 0; i < 3; i++) { hand.Itemstack = new ItemStack(flint, 64); Click(3); }
            // Three stacks of 64 offered, 128 kept, and 64 left in hand.
            Assert.Equal(128, be.Inventory[3].StackSize);
            Assert.Equal(64, hand.StackSize);
            hand.Itemstack = new ItemStack(clay, 64);
            // Clay on the flint box 3 is not taken; on box 1 all 64 go in.
            Click(3);
            Click(1);
            Assert.Equal(64, be.Inventory[1].StackSize);

            hand.Itemstack = null;
            player.Entity.Controls.ShiftKey = false;
            // With only ctrl held and an empty hand, the clay in slot 1 comes back to the hand.
            Click(1);
            Assert.True(be.Inventory[1].Empty);
            Assert.Same(clay, hand.Itemstack?.Collectible);
        }
            /// <summary>
            /// Registers a liquid of the given code at 100 items per litre and a 10-litre wooden
            /// bucket, loaded on the server.
            /// </summary>
            static (BlockLiquidContainerTopOpened bucket, Item liquid) Bucket(GameHost host, string liquidCode)
        {
            var world = host.Server.WorldImpl;
            var liquid = world.AddItem(new Item { Code = new AssetLocation(liquidCode), MaxStackSize = 5000, Attributes = JsonObject.FromJson("{ waterTightContainerProps: { containable: true, itemsPerLitre: 100 } }") });
            var bucket = (BlockLiquidContainerTopOpened)world.AddBlock(new BlockLiquidContainerTopOpened { Code = new AssetLocation("game:woodbucket"), Attributes = JsonObject.FromJson("{ capacityLitres: 10 }") });
            bucket.OnLoaded(host.Server);
            return (bucket, liquid);
        }

        [Fact]
        public void LargeBarrelSpoutTakesAndGivesBackLiquid()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var barrel = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockLargeBarrelSpout"));
            barrel.Code = new AssetLocation("altevik", "largebarrelspout");
            barrel.EntityClass = "BlockEntityLargeBarrelSpout";
            world.AddBlock(barrel);
            world.BlockAccessor.SetBlock(barrel.BlockId, Pos);
            var (bucket, water) = Bucket(host, "game:waterportion");
            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(bucket);
            bucket.SetContents(hand.Itemstack, new[] { new ItemStack(water, 1000) });
            var sel = new BlockSelection { Position = Pos.Copy() };

            // The first click empties the bucket into the barrel; the second fills it back with
            // the 1000 portions.
            Assert.True(barrel.OnBlockInteractStart(world, player, sel));
            Assert.Null(bucket.GetContent(hand.Itemstack));
            Assert.True(barrel.OnBlockInteractStart(world, player, sel));
            Assert.Equal(1000, bucket.GetContent(hand.Itemstack).StackSize);
        }

        [Fact]
        public void BeekeepingHoneyJarTakesOnlyHoneyAndGivesItBack()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.BeekeepingShelves.BlockEntityBeekeepingShelves>(host, "BlockBeekeepingShelves", "beekeepingshelves-north", "BlockEntityBeekeepingShelves");
            var (bucket, honey) = Bucket(host, "game:honeyportion");
            var water = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:waterportion"), MaxStackSize = 5000, Attributes = JsonObject.FromJson("{ waterTightContainerProps: { containable: true, itemsPerLitre: 100 } }") });
            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(bucket);
            // The index of the first honey jar slot, taken from the block class.
            int jar = AlteVik.Features.BeekeepingShelves.BlockBeekeepingShelves.FirstHoneyJarSlotIndex;

            bucket.SetContents(hand.Itemstack, new[] { new ItemStack(water, 500) });
            // Water is not taken, and the bucket keeps its 500.
            be.OnHoneyJarInteract(player, jar);
            Assert.Equal(500, bucket.GetContent(hand.Itemstack).StackSize);
            // Slot 0 is no honey jar.
            Assert.False(be.OnHoneyJarInteract(player, 0));
            bucket.SetContents(hand.Itemstack, new[] { new ItemStack(honey, 500) });
            // Honey empties into the jar, then comes back with the next click.
            Assert.True(be.OnHoneyJarInteract(player, jar));
            Assert.Null(bucket.GetContent(hand.Itemstack));
            Assert.True(be.OnHoneyJarInteract(player, jar));
            Assert.Equal(500, bucket.GetContent(hand.Itemstack).StackSize);
        }
            [Fact]
        public void WallDisplayCaseHoldsOneDisplayableItemASlot()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.WallDisplayCase.BlockEntityWallDisplayCase>(host, "BlockWallDisplayCase", "walldisplaycase-north", "BlockEntityWallDisplayCase");
            var gem = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:gem-emerald-rough"), MaxStackSize = 16, Attributes = JsonObject.FromJson("{ displaycaseable: true }") });
            var stick = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stick") });
            var player = host.Join("Tom");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            // Box 1, with this hit point, chooses display slot 1.
            var sel = new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = 1, HitPosition = new Vec3d(0.7, 0.7, 0.05) };

            hand.Itemstack = new ItemStack(stick);
            // A stick without the displaycaseable attribute is not placed.
            be.OnInteract(player, sel);
            Assert.True(be.Inventory[1].Empty);
            hand.Itemstack = new ItemStack(gem, 3);
            Assert.True(be.OnInteract(player, sel));
            // A second click with gems still in hand finds slot 1 taken, so the slot keeps 1 and
            // the hand 2.
            be.OnInteract(player, sel);
            Assert.Equal(1, be.Inventory[1].StackSize);
            Assert.Equal(2, hand.StackSize);

            hand.Itemstack = null;
            // An empty hand takes the gem back.
            Assert.True(be.OnInteract(player, sel));
            Assert.True(be.Inventory[1].Empty);
        }
            [Fact]
        public void CollectiblesCabinetOpensByItsDoorsAndSwitchesItsCandles()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.Collectibles.BlockEntityCollectiblesDisplay>(host, "BlockCollectiblesDisplay", "collectiblesdisplay-north", "BlockEntityCollectiblesDisplay");

            // With its doors closed, the display can't be reached.
            Assert.False(be.IsDisplayAccessible());
            // Door 2 does not toggle, while door 1 does.
            Assert.False(be.ToggleDoor(2));
            Assert.True(be.ToggleDoor(1));
            Assert.True(be.IsDoorOpen(1));
            Assert.True(be.IsDisplayAccessible());
            // Just opened: the door may not close before its animation has played.
            Assert.False(be.CanCloseDoorNow(1));

            Assert.True(be.ToggleLightSwitch());
            // With the candles switched on, the light's third HSV component, its brightness, is
            // nonzero.
            Assert.NotEqual(0, be.GetLightHsv()[2]);
        }
            [Fact]
        public void WallPlanterKeepsItsFacingAngleOverASavedOne()
        {
            using var host = Start();
            // A south-facing planter starts with a mesh angle of pi.
            var be = Place<AlteVik.Features.WallHook.BlockEntityWallPlanter>(host, "BlockWallPlanter", "wallplanter-south", "BlockEntityWallPlanter");
            Assert.Equal(GameMath.PI, be.MeshAngle, 4);

            var tree = new TreeAttribute();
            be.ToTreeAttributes(tree);
            // A saved angle of 1 is ignored on load, and the facing decides.
            tree.SetFloat("meshAngle", 1f);
            be.FromTreeAttributes(tree, host.Server.World);
            Assert.Equal(GameMath.PI, be.MeshAngle, 4);
        }

        [Fact]
        public void PlainPlantContainerOnAWallPlanterTurnsByTheFacingThroughThePatches()
        {
            using var host = Start();
            var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockWallPlanter"));
            block.Code = new AssetLocation("altevik", "wallplanter-east");
            host.Server.WorldImpl.AddBlock(block);
            // A plain plant container on an east-facing wall planter, created directly rather than
            // placed.
            var be = new BlockEntityPlantContainer { Block = block, Pos = Pos.Copy() };

            be.Initialize(host.Server);
            // East gives 1.5 pi, and a saved 1 is overridden again.
            Assert.Equal(GameMath.PI * 1.5f, be.MeshAngle, 4);
            var tree = new TreeAttribute();
            tree.SetFloat("meshAngle", 1f);
            be.FromTreeAttributes(tree, host.Server.World);
            Assert.Equal(GameMath.PI * 1.5f, be.MeshAngle, 4);
        }
            [Fact]
        public void HeldProduceGrainAndMushroomsGiveWayToTheirStorageBlocks()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var player = host.Join("Tom");
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game", "rock-granite") });
            world.BlockAccessor.SetBlock(stone.BlockId, Pos.UpCopy());
            // One case per storage block with an item it takes, with no modifier key held.
            var cases = new (string blockClass, string code, Item held)[]
            {
                ("BlockMushroomBaskets", "mushroombaskets-north", new Item { Code = new AssetLocation("game:mushroom-fieldmushroom-normal") }),
                ("BlockGardenersBags", "gardenersbags-north", new Item { Code = new AssetLocation("game:grain-rye"), NutritionProps = new FoodNutritionProperties { FoodCategory = EnumFoodCategory.Grain } }),
                ("BlockVeggieBasketRack", "veggiebasketrack-north", new Item { Code = new AssetLocation("game:vegetable-carrot") }),
                ("BlockProduceStall", "producestall-north", new Item { Code = new AssetLocation("game:vegetable-onion") }),
            };
            foreach (var (blockClass, code, item) in cases)
            {
                // Each case replaces the block at Pos with the next storage block.
                var block = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass(blockClass));
                block.Code = new AssetLocation("altevik", code);
                world.AddBlock(block);
                world.BlockAccessor.SetBlock(block.BlockId, Pos);
                // A new Recorder per item, so every case's count starts at 0.
                var recorder = new Recorder(item);
                item.CollectibleBehaviors = new CollectibleBehavior[] { recorder };
                var slot = new DummySlot(new ItemStack(world.AddItem(item)));
                EnumHandHandling handling = EnumHandHandling.PreventDefault;

                // On its storage block, the item's behaviour is skipped and handling reset to
                // NotHandled; on the granite above it runs once.
                item.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = Pos.Copy() }, null, true, ref handling);
                Assert.Equal(0, recorder.Calls);
                Assert.Equal(EnumHandHandling.NotHandled, handling);
                item.OnHeldInteractStart(slot, player.Entity, new BlockSelection { Position = Pos.UpCopy() }, null, true, ref handling);
                Assert.Equal(1, recorder.Calls);
            }
        }
            [Fact]
        public void FireStarterAimedAtACounterPartLightsTheCounterItself()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            Place<AlteVik.Features.ChefsCounter.BlockEntityChefsCounter>(host, "BlockChefsCounter", "chefscounter-north", "BlockEntityChefsCounter");
            // A filler above Pos with offset (0, 1, 0), so its controller is the counter at Pos.
            var filler = world.AddBlock(new BlockMultiblock { Code = new AssetLocation("game:multiblock-monolithic-0-p1-0"), Offset = new Vec3i(0, 1, 0) });
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game", "rock-granite") });
            world.BlockAccessor.SetBlock(filler.BlockId, Pos.UpCopy());
            var firestarter = (ItemFirestarter)world.AddItem(new ItemFirestarter { Code = new AssetLocation("game:firestarter") });
            var player = host.Join("Cook");
            var slot = new DummySlot(new ItemStack(firestarter));
            // Aimed at the filler, 0.2 into its block.
            var sel = new BlockSelection { Position = Pos.UpCopy(), HitPosition = new Vec3d(0.5, 0.2, 0.5) };
            EnumHandHandling handling = EnumHandHandling.NotHandled;

            // The selection is moved onto the counter: position Pos and hit Y 0.2 + 1 = 1.2 in the
            // counter's space.
            firestarter.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            Assert.Equal(Pos, sel.Position);
            Assert.Equal(1.2, sel.HitPosition.Y, 4);

            // A part whose controller cannot be lit keeps the selection as it was.
            world.BlockAccessor.SetBlock(stone.BlockId, Pos);
            sel = new BlockSelection { Position = Pos.UpCopy(), HitPosition = new Vec3d(0.5, 0.2, 0.5) };
            // With granite at Pos, the step leaves the selection on the filler cell.
            firestarter.OnHeldInteractStep(1f, slot, player.Entity, sel, null);
            Assert.Equal(Pos.UpCopy(), sel.Position);
        }
            [Fact]
        public void ChefsCounterPotTakesUpToSixteenServingsOfOneRecipeAndServesIntoABowl()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // The cooked pot block, and the fired pot that points to it through mealBlockCode.
            world.AddBlock(new BlockCookedContainer { Code = new AssetLocation("game:claypot-brown-cooked") });
            world.AddBlock(new Block { Code = new AssetLocation("game:claypot-brown-fired"), Attributes = JsonObject.FromJson("{ mealBlockCode: \"game:claypot-brown-cooked\" }") });
            var be = Place<AlteVik.Features.ChefsCounter.BlockEntityChefsCounter>(host, "BlockChefsCounter", "chefscounter-north", "BlockEntityChefsCounter");
            var bowl = world.AddBlock(new BlockMeal { Code = new AssetLocation("game:bowl-meal"), Attributes = JsonObject.FromJson("{ mealContainer: true }") });
            var carrot = world.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot"), MaxStackSize = 64 });
            var player = host.Join("Cook");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = new ItemStack(bowl);
            // A bowl of vegetable stew with 20 servings.
            bowl.SetContents("vegetablestew", hand.Itemstack, new[] { new ItemStack(carrot, 2) }, 20);
            player.Entity.Controls.ShiftKey = true;
            player.Entity.Controls.CtrlKey = true;

            Assert.True(be.OnMountedPotInteract(player, 0));
            // The pot takes 16 servings, leaving 20 − 16 = 4 in the bowl.
            Assert.Equal(4f, bowl.GetQuantityServings(world, hand.Itemstack), 3);
            // The pot is full now, and a meal of another recipe never goes into it.
            Assert.False(be.OnMountedPotInteract(player, 0));
            // Meaty stew is refused by the pot that holds vegetable stew, and pot index 5 does not
            // exist.
            bowl.SetContents("meatystew", hand.Itemstack, new[] { new ItemStack(carrot, 2) }, 4);
            Assert.False(be.OnMountedPotInteract(player, 0));
            Assert.False(be.OnMountedPotInteract(player, 5));

            // Without shift, the pot serves one serving into an empty bowl.
            hand.Itemstack = new ItemStack(bowl);
            player.Entity.Controls.ShiftKey = player.Entity.Controls.CtrlKey = false;
            // Without shift and ctrl, an empty bowl gets one serving of the stored recipe.
            Assert.True(be.OnMountedPotInteract(player, 0));
            Assert.Equal(1f, bowl.GetQuantityServings(world, hand.Itemstack), 3);
            Assert.Equal("vegetablestew", bowl.GetRecipeCode(world, hand.Itemstack));
        }
            [Fact]
        public void ChefsCounterBuildsARawPieCrustFirstThenFourFillingsThenTopCrust()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            // The raw pie block the counter builds.
            var pie = world.AddBlock(new BlockPie { Code = new AssetLocation("game:pie-raw"), Variant = { ["state"] = "raw" } });
            var be = Place<AlteVik.Features.ChefsCounter.BlockEntityChefsCounter>(host, "BlockChefsCounter", "chefscounter-north", "BlockEntityChefsCounter");
            // partType Crust marks the dough as crust, and Filling marks the berries as filling.
            var dough = world.AddItem(new Item { Code = new AssetLocation("game:dough-spelt"), MaxStackSize = 64, Attributes = JsonObject.FromJson("{ inPieProperties: { partType: \"Crust\" } }") });
            var berries = world.AddItem(new Item { Code = new AssetLocation("game:fruit-blueberry"), MaxStackSize = 64, Attributes = JsonObject.FromJson("{ inPieProperties: { partType: \"Filling\" } }") });
            var player = host.Join("Cook");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(dough, 6);
            Assert.True(be.OnPieInteract(player));
            // The crust takes 2 dough: 6 → 4.
            Assert.Equal(4, hand.StackSize);
            // A second crust needs a filling first.
            be.OnPieInteract(player);
            Assert.Equal(4, hand.StackSize);
            var doughLeft = hand.Itemstack;
            hand.Itemstack = new ItemStack(berries, 10);
            // Five clicks with 10 berries: four fillings use 2 each, 8 in all, and the fifth is
            // refused, leaving 2.
            for (int i = 0; i < 5; i++) be.OnPieInteract(player);
            Assert.Equal(2, hand.StackSize);
            hand.Itemstack = doughLeft;
            // The top crust takes 2 more dough: 4 → 2.
            be.OnPieInteract(player);
            Assert.Equal(2, hand.StackSize);

            hand.Itemstack = null;
            // An empty hand takes the raw pie, marked bakeable and with a full top crust.
            be.OnPieInteract(player);
            Assert.Same(pie, hand.Itemstack?.Collectible);
            Assert.True(hand.Itemstack.Attributes.GetBool("bakeable"));
            Assert.Equal("full", hand.Itemstack.Attributes.GetString("topCrustType"));
        }
            [Fact]
        public void BeekeepingShelvesKeepBeeswaxAndHoneycombInTheirOwnSlots()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.BeekeepingShelves.BlockEntityBeekeepingShelves>(host, "BlockBeekeepingShelves", "beekeepingshelves-north", "BlockEntityBeekeepingShelves");
            var wax = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:beeswax"), MaxStackSize = 64 });
            var comb = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:honeycomb"), MaxStackSize = 64 });
            int combSlot = AlteVik.Features.BeekeepingShelves.BlockBeekeepingShelves.FirstHoneycombSlotIndex;
            var source = new DummySlot(new ItemStack(wax, 64));

            // Honeycomb is refused in beeswax slot 0, and beeswax in the honeycomb slot.
            Assert.False(be.TryPutBeeswax(new DummySlot(new ItemStack(comb, 4)), 0, 4));
            Assert.False(be.TryPutBeeswax(new DummySlot(new ItemStack(wax, 4)), combSlot, 4));
            // A beeswax slot holds 128, two stacks.
            for (int i = 0; i < 3; i++) { source.Itemstack = new ItemStack(wax, 64); be.TryPutBeeswax(source, 0, 64); }
            // Three stacks of 64 offered, 128 kept.
            Assert.Equal(128, be.Inventory[0].StackSize);
            Assert.True(be.TryPutHoneycomb(new DummySlot(new ItemStack(comb, 4)), combSlot, 4));
            // TryPutHoneycomb refuses beeswax.
            Assert.False(be.TryPutHoneycomb(new DummySlot(new ItemStack(wax, 4)), combSlot, 4));
        }

        /// <summary>Clicks the block at Pos with the player's held stack, on that selection box.</summary>
        static bool Use(GameHost host, IPlayer player, int box = 0)
        {
            var world = host.Server.WorldImpl;
            return world.BlockAccessor.GetBlock(Pos).OnBlockInteractStart(world, player, new BlockSelection { Position = Pos.Copy(), SelectionBoxIndex = box });
        }

        [Fact]
        public void MetalToolRackHangsEachToolInItsOwnSlotInOneMetal()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.MetalToolDisplay.BlockEntityMetalToolDisplay>(host, "BlockMetalToolDisplay", "metaltooldisplay-north", "BlockEntityMetalToolDisplay");
            // Registers an item with only a code; the rack sorts tools by that code.
            Item Tool(string code) => host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation(code) });
            var player = host.Join("Smith");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(Tool("game:pickaxe-iron"));
            // The pickaxe goes to slot 2 and the felling axe to slot 0, each into its own slot.
            Assert.True(Use(host, player));
            hand.Itemstack = new ItemStack(Tool("game:axe-felling-iron"));
            Assert.True(Use(host, player));
            Assert.Equal("axe-felling-iron", be.Inventory[0].Itemstack?.Collectible.Code.Path);
            Assert.Equal("pickaxe-iron", be.Inventory[2].Itemstack?.Collectible.Code.Path);
            // A rack of iron tools takes no steel one.
            hand.Itemstack = new ItemStack(Tool("game:sword-steel"));
            Use(host, player);
            Assert.False(hand.Empty);
        }

        [Fact]
        public void RuleAssetsReplaceTheMetalToolRackSlotRulesAndWidenTheWorkbenchFirewood()
        {
            using var host = Start(h =>
            {
                // An asset that replaces the axe slot's allowed codes with scythes.
                h.Server.AssetsImpl.Add(new AssetLocation("altevik:config/displays/metaltooldisplay-rules.json"),
                    System.Text.Encoding.UTF8.GetBytes("{ \"slots\": { \"axe\": { \"allowedCodes\": [ \"*:scythe-*\" ] } } }"));
                // A restriction asset that allows planks as firewood.
                h.Server.AssetsImpl.Add(new AssetLocation("altevik:config/restrictions/firewood.json"),
                    System.Text.Encoding.UTF8.GetBytes("{ \"entries\": [ { \"code\": \"game:plank-*\", \"allow\": true } ] }"));
            });
            var be = Place<AlteVik.Features.MetalToolDisplay.BlockEntityMetalToolDisplay>(host, "BlockMetalToolDisplay", "metaltooldisplay-north", "BlockEntityMetalToolDisplay");
            var player = host.Join("Smith");
            var hand = player.InventoryManager.ActiveHotbarSlot;

            hand.Itemstack = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:axe-felling-iron") }));
            // The felling axe no longer fits the axe slot.
            Use(host, player);
            Assert.False(hand.Empty);
            hand.Itemstack = new ItemStack(host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:scythe-iron") }));
            // The scythe now goes into slot 0.
            Assert.True(Use(host, player));
            Assert.Equal("scythe-iron", be.Inventory[0].Itemstack?.Collectible.Code.Path);

            var bench = Place<AlteVik.Features.Workbench.BlockEntityWorkbench>(host, "BlockWorkbench", "workbench-north", "BlockEntityWorkbench");
            var plank = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:plank-oak"), MaxStackSize = 32 });
            // The widened firewood list lets planks into workbench slot 0.
            Assert.True(bench.TryPut(new DummySlot(new ItemStack(plank, 4)), 0, 4));
        }

        [Fact]
        public void BakeryLadderShelvesTakeBakedBreadUpToTheirCapacity()
        {
            using var host = Start();
            var be = Place<AlteVik.Features.BakeryDisplayLadder.BlockEntityBakeryDisplayLadder>(host, "BlockBakeryDisplayLadder", "bakerydisplayladder-north", "BlockEntityBakeryDisplayLadder");
            var bread = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bread-spelt-perfect"), MaxStackSize = 32 });
            // Part-baked bread is refused.
            var dough = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:bread-spelt-partbaked"), MaxStackSize = 32 });
            var player = host.Join("Baker");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            // Shift and ctrl are held for the puts.
            player.Entity.Controls.ShiftKey = player.Entity.Controls.CtrlKey = true;

            hand.Itemstack = new ItemStack(dough, 5);
            Use(host, player, 0);
            Assert.True(be.Inventory[0].Empty);
            hand.Itemstack = new ItemStack(bread, 10);
            // Of 10 bread, slot 0 takes 8 and the remaining 2 go onto box 3.
            Use(host, player, 0);
            Use(host, player, 3);
            // The two lower shelves hold 8, the upper ones 4.
            Assert.Equal(8, be.Inventory[0].StackSize);
            Assert.Equal(2, be.Inventory[3].StackSize);
        }

        [Fact]
        public void AnvilMountHoldsOneAnvilAndGivesItBack()
        {
            using var host = Start();
            var world = host.Server.WorldImpl;
            var mount = (Block)System.Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass("BlockAnvilMount"));
            mount.Code = new AssetLocation("altevik", "anvilmount-north");
            mount.EntityClass = "BlockEntityAnvilMount";
            // Accepts items whose codes match "anvil".
            mount.Attributes = JsonObject.FromJson("{ wallHook: { acceptedCodeParts: [\"anvil\"] } }");
            world.AddBlock(mount);
            world.BlockAccessor.SetBlock(mount.BlockId, Pos);
            var anvil = world.AddBlock(new Block { Code = new AssetLocation("game:anvil-iron") });
            var player = host.Join("Smith");
            var hand = player.InventoryManager.ActiveHotbarSlot;
            var be = (BlockEntityDisplay)world.BlockAccessor.GetBlockEntity(Pos);

            hand.Itemstack = new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:ingot-iron") }));
            // An iron ingot is refused.
            Use(host, player);
            Assert.True(be.Inventory[0].Empty);
            hand.Itemstack = new ItemStack(anvil, 2);
            Use(host, player);
            Use(host, player);
            // Two anvils and two clicks: one is mounted, and the second stays in hand.
            Assert.Equal(1, hand.StackSize);
            Assert.Same(anvil, be.Inventory[0].Itemstack?.Collectible);

            hand.Itemstack = null;
            // An empty hand takes the anvil back.
            Assert.True(Use(host, player));
            Assert.Same(anvil, hand.Itemstack?.Collectible);
        }

        [Fact]
        public void StorageControllerMovesIntoStoneStorageInASecondWorld()
        {
            // A first host is started and disposed, so the asserts run in a second world, where
            // the transfer must work as well.
            Start().Dispose();
            using var host = Start();
            var be = Place<AlteVik.Features.StoneStorage.BlockEntityStoneStorage>(host, "BlockStoneStorage", "stonestorage-north", "BlockEntityStoneStorage");
            var granite = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("game:stone-granite"), MaxStackSize = 64 });
            // The controller stands one block east of the storage, which is its only listed
            // container.
            var controller = new storagecontroller.BlockEntityStorageController { Pos = Pos.EastCopy() };
            controller.Initialize(host.Server);
            controller.ContainerList.Add(Pos.Copy());
            controller.Inventory[0].Itemstack = new ItemStack(granite, 20);

            // One server tick with 20 granite in the controller.
            controller.OnServerTick(1);

            // 16 moved, the MaxTransferPerTick, and 4 left in the controller.
            Assert.Equal(16, be.Inventory[0].StackSize);
            Assert.Equal(4, controller.Inventory[0].StackSize);
        }

        [Fact]
        public void DisplayPreviewGuardAnswersTrueWithoutAHeldItemOrSlotAndFalseForAFreeSlot()
        {
            using var host = Start();
            host.Join("Tom");
            var world = host.Client.WorldImpl;
            // Built from the client's registry into the client's world.
            var shelf = Shelf(host, side: host.Client);
            world.BlockAccessor.SetBlock(shelf.BlockId, Pos);
            var be = world.BlockAccessor.GetBlockEntity(Pos).GetBehavior<BEBehaviorDisplay>();
            // The client's own player, whose hand and aim the preview reads.
            var player = (ClientPlayer)world.Player;
            // What the client asks of the display while the player looks, from the north, at a point of the shelf.
            bool Preview(double y, double z)
            {
                // Aims from a point two blocks north of Pos, at x 0.125 and y 0.47, towards the
                // given point on the shelf.
                TestHost.Aim(host, Pos.ToVec3d().Add(0.125, y, z), Pos.ToVec3d().Add(0.125, 0.47, -2));
                // The display behaviour's preview guard, evaluated for this block entity.
                return shelf.GetBehavior<BlockBehaviorDisplay>().placingItemsPreview(be);
            }

            // With an empty hand the guard answers true.
            Assert.True(Preview(0.47, 0.03));
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(Jug(host, host.Client));
            // With a jug in hand, aimed at a free slot, it answers false.
            Assert.False(Preview(0.47, 0.03));
            // Below the slot the aim passes through the shelf and reaches no box.
            Assert.True(Preview(0.3, 0.5));
        }
    }
}

namespace storagecontroller
{
    /// <summary>The outside storage controller that 006 finds by its type name and patches.</summary>
    public class BlockEntityStorageController : Vintagestory.API.Common.BlockEntityContainer
    {
        /// <summary>
        /// One slot, holding the items the controller moves.
        /// </summary>
        readonly InventoryGeneric inventory = new InventoryGeneric(1, "controller", "0", null);
        public override InventoryBase Inventory => inventory;
        /// <summary>
        /// Positions of the containers the controller serves.
        /// </summary>
        public System.Collections.Generic.List<BlockPos> ContainerList { get; } = new();
        /// <summary>
        /// At most 16 items per tick, so 20 granite leave 4 behind.
        /// </summary>
        public int MaxTransferPerTick => 16;
        /// <summary>
        /// NoInlining keeps the JIT from inlining the empty method into its callers, so a runtime
        /// patch applied to it is reached.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnServerTick(float dt) { }
    }
}
