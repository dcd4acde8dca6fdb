/*
 * Integration tests that load the coinage mod into an in-process host with a server and a client,
 * then drive its blocks, items, commands and network messages and check the results. Start builds
 * every host: it writes an optional coinage.json config first, so the mod reads it on load. It
 * then registers the mod's classes and test content on both sides, points the static instance at
 * the client's mod system and joins one player. Reflection helpers (T, Call, Get) reach mod types
 * and members by name. Each test gets its own host through Start and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Coinage.Blocks;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.GameContent.Mechanics;
using Xunit;

namespace Tests.P048
{
    /// <summary>The part's start stops at its integrity check (modinfo.json names no accepted author), so each test begins behind
    /// it: the classes the start would register next are registered here, as is its static instance.</summary>
    public class P048CoinageTests
    {
        /// <summary>
        /// Folder name of the mod under the repository root, which is handed to the host as the
        /// mod's source path.
        /// </summary>
        const string Part = "048_Coinage";
        /// <summary>
        /// Any type from the mod assembly resolves it, so every later lookup by name searches the
        /// same assembly.
        /// </summary>
        static Assembly Asm => typeof(CoinbagProperties).Assembly;
        /// <summary>
        /// The second argument makes GetType throw on a misspelt name, so a test fails where the
        /// lookup happens and not later on a null.
        /// </summary>
        static Type T(string name) => Asm.GetType("Coinage." + name, true);
        /// <summary>
        /// The mod system is found by its full type name, and the server and client each hold a
        /// separate instance.
        /// </summary>
        static ModSystem Sys(ICoreAPI api) => api.ModLoader.GetModSystem("Coinage.CoinageModSystem");
        /// <summary>
        /// Looks the method up by name alone on the runtime type, so the argument array must line
        /// up with that method's parameters.
        /// </summary>
        static object Call(object o, string method, params object[] args) => AccessTools.Method(o.GetType(), method).Invoke(o, args);
        /// <summary>
        /// Tries a property first and falls back to a field of the same name when the property read
        /// yields null.
        /// </summary>
        static object Get(object o, string member) => Traverse.Create(o).Property(member).GetValue() ?? Traverse.Create(o).Field(member).GetValue();
        /// <summary>
        /// Shared block position for every placed block; tests that need neighbours derive them
        /// with EastCopy or UpCopy.
        /// </summary>
        static readonly BlockPos At = new BlockPos(20, 5, 20);

        /// <summary>
        /// Builds and starts a host, registers the mod's classes on both sides and joins a player;
        /// config is raw JSON for coinage.json.
        /// </summary>
        static GameHost Start(string config = null)
        {
            var host = new GameHost();
            // The config file has to exist before AddMod and Start, because the mod reads it while
            // it loads.
            if (config != null)
            {
                Directory.CreateDirectory(GamePaths.ModConfig);
                File.WriteAllText(Path.Combine(GamePaths.ModConfig, "coinage.json"), config);
            }
            host.AddMod(Asm, Path.Combine(TestHost.RepoRoot, Part));
            host.Start();
            // Each error the start raised must be the integrity check's
            // UnauthorizedAccessException; any other failure type fails every test here.
            Assert.All(host.AllErrors, e => Assert.IsType<UnauthorizedAccessException>(e));
            // Server and client keep separate registries and worlds, so each class and each
            // content entry is added once per side.
            foreach (CoreAPIBase api in new CoreAPIBase[] { host.Server, host.Client })
            {
                foreach (var (code, cls) in new[] { ("pile", "Blocks.BlockAnvilPile"), ("coinbag", "Blocks.BlockCoinbag"), ("coinpress", "Blocks.BlockCoinpress"), ("coinpresstop", "Blocks.BlockCoinpressTop"), ("pressautofeed", "Blocks.BlockCoinpressAutofeeder"), ("displaystand", "Blocks.BlockDisplayStand") })
                    api.RegisterBlockClass(code, T(cls));
                foreach (var (code, cls) in new[] { ("bepile", "BlockEntities.BEAnvilPile"), ("becoinbag", "BlockEntities.BECoinbag"), ("becoinpress", "BlockEntities.BECoinpress"), ("bepressautofeed", "BlockEntities.BECoinpressAutofeeder"), ("bedisplaystand", "BlockEntities.BEDisplayStand") })
                    api.RegisterBlockEntityClass(code, T(cls));
                foreach (var (code, cls) in new[] { ("anvildie", "Items.ItemAnvilDie"), ("trussell", "Items.ItemTrussell"), ("coin", "Items.ItemCoin"), ("planchet", "Items.ItemPlanchet"), ("punch", "Items.ItemPunch") })
                    api.RegisterItemClass(code, T(cls));
                // Both behaviour classes come from the base game; the autofeeder and display stand
                // blocks below name them.
                api.RegisterBlockEntityBehaviorClass("MPConsumer", typeof(BEBehaviorMPConsumer));
                api.RegisterBlockEntityBehaviorClass("ShapeMaterialFromAttributes", typeof(BEBehaviorShapeMaterialFromAttributes));
                // Content has to come after the class registration, because NewItem and NewBlock
                // instantiate the classes by their registered codes.
                AddContent(api);
            }
            // Points the static instance at the client's system so code reading it on the client
            // finds its cache; the permission test swaps in the server's.
            T("CoinageModSystem").GetField("StaticSelf").SetValue(null, Sys(host.Client));
            // Joins the player as uid-Bob, the uid the Bob helper looks up.
            host.Join("Bob");
            return host;
        }

        /// <summary>
        /// Creates an item of a registered class, sets its code and runs setup before the world
        /// assigns it an id; a null class gives a plain Item.
        /// </summary>
        static Item NewItem(CoreAPIBase api, string cls, string code, Action<Item> setup = null)
        {
            // The registry is tried first and the mod type by name only when the code is
            // unregistered; the true flag allows non-public constructors.
            var item = (Item)Activator.CreateInstance(cls == null ? typeof(Item) : api.Registered.GetItemClass(cls) ?? T(cls), true);
            item.Code = new AssetLocation(code);
            setup?.Invoke(item);
            // Setup runs before AddItem, so any attributes or durability are already in place when
            // the world takes the item.
            return api.WorldImpl.AddItem(item);
        }

        /// <summary>
        /// Creates a block of a registered class with an optional entity class and JSON attributes,
        /// then adds it to the world.
        /// </summary>
        static Block NewBlock(CoreAPIBase api, string cls, string code, string entityClass, string attributes = null, Action<Block> setup = null)
        {
            var block = (Block)Activator.CreateInstance(api.Registered.GetBlockClass(cls), true);
            block.Code = new AssetLocation(code);
            block.EntityClass = entityClass;
            // Attributes are parsed from lenient JSON such as single-quoted strings and unquoted
            // keys, the same style the tests use for config.
            if (attributes != null) block.Attributes = new JsonObject(JToken.Parse(attributes));
            setup?.Invoke(block);
            return api.WorldImpl.AddBlock(block);
        }

        /// <summary>
        /// Registers the items and blocks the tests use, with the attributes their classes read.
        /// </summary>
        static void AddContent(CoreAPIBase api)
        {
            // Shared stacking attributes for coins and planchets; the ground storage test reads
            // them to draw a pile of layers.
            const string stack = "{ coinStack: { stackingModel: 'item/stack', layers: 10, rowsAndCols: 1 } }";
            NewItem(api, "coin", "coinage:coin-copper-circle-md", i => { i.Shape = new CompositeShape { Base = new AssetLocation("coinage:item/coin") }; i.Attributes = new JsonObject(JToken.Parse(stack)); });
            NewItem(api, "planchet", "coinage:planchet-copper-circle-md", i => i.Attributes = new JsonObject(JToken.Parse(stack)));
            NewItem(api, "planchet", "coinage:planchet-copper-square-sm", i => i.Attributes = new JsonObject(JToken.Parse(stack)));
            // Durability 300 and a smoothing cost of 100 are the numbers the smoothing test
            // checks: 250 minus 100 leaves 150.
            NewItem(api, "trussell", "coinage:trussell", i => { i.Durability = 300; i.Attributes = new JsonObject(JToken.Parse("{ smoothingDamageAmount: 100 }")); });
            NewItem(api, "anvildie", "coinage:anvildie");
            NewItem(api, "punch", "coinage:punch");
            NewItem(api, null, "game:ingot-copper");
            // Iron hammer at tool tier 3; one test raises the required tier to 4 to make this
            // hammer too weak.
            var hammer = api.WorldImpl.AddItem(new ItemHammer { Code = new AssetLocation("game:hammer-iron"), ToolTier = 3, Durability = 500 });
            NewBlock(api, "pile", "coinage:pile", "bepile");
            // Two slots and retrieve-only: the coin bag test checks the slot count and that coins
            // can leave but not enter.
            NewBlock(api, "coinbag", "coinage:coinbag", "becoinbag", "{ coinbag: { quantitySlots: 2, retrieveOnly: true } }");
            NewBlock(api, "coinpress", "coinage:coinpress", "becoinpress");
            NewBlock(api, "coinpresstop", "coinage:coinpresstop", null);
            // The east variant is read through VariantStrict, and the MPConsumer behaviour lets a
            // test join the feeder to a mechanical network.
            NewBlock(api, "pressautofeed", "coinage:pressautofeed-east", "bepressautofeed", null, b =>
            {
                b.VariantStrict["side"] = "east";
                b.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "MPConsumer" } };
            });
            // Round stands get two usable slots and a selection box offset of 1, so box index
            // minus 1 picks the slot.
            NewBlock(api, "displaystand", "coinage:displaystand", "bedisplaystand", "{ usableSlots: { round: 2 }, selectionBoxOffsets: { round: 1 } }",
                b => b.BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "ShapeMaterialFromAttributes" } });
        }

        /// <summary>
        /// Builds a stack of an item by code; a coin type id is stored as a long attribute only
        /// when given.
        /// </summary>
        static ItemStack Stack(ICoreAPI api, string code, int size = 1, long? coinType = null)
        {
            var stack = new ItemStack(api.World.GetItem(new AssetLocation(code)), size);
            if (coinType != null) stack.Attributes.SetLong("coinType", coinType.Value);
            return stack;
        }

        /// <summary>
        /// The host joins players under the uid prefix, so this finds the player Start joined.
        /// </summary>
        static IPlayer Bob(ICoreAPI api) => api.World.PlayerByUid("uid-Bob");

        /// <summary>
        /// Builds a coin type entity with a name, creator and a 16-row voxel map; given rows fill
        /// from row 0 and the rest stay zero.
        /// </summary>
        static object NewCoinType(string name, params ushort[] rows)
        {
            var ct = Activator.CreateInstance(T("Database.Entities.CoinType"), true);
            Traverse.Create(ct).Property("Name").SetValue(name);
            Traverse.Create(ct).Property("CreatedBy").SetValue("Bob");
            // One ushort per row. Bit 15 is column 0, so 0x8000 marks only the first cell and
            // 0xF000 columns 0 to 3.
            var map = new ushort[16];
            rows.CopyTo(map, 0);
            Traverse.Create(ct).Property("VoxelMap").SetValue(map);
            return ct;
        }

        /// <summary>A coin type made on the server (stored and sent to the clients); returns its id.</summary>
        static long CreateCoin(GameHost host, string name, params ushort[] rows)
            => (long)Get(Call(Sys(host.Server), "CreateCoinType", NewCoinType(name, rows)), "Id");

        /// <summary>
        /// Sets the block by id at pos, passing byStack as the placing stack, and returns its block
        /// entity cast to T or null.
        /// </summary>
        static T Place<T>(GameHost host, ICoreAPI api, string blockCode, BlockPos pos, ItemStack byStack = null) where T : class
        {
            var world = ((CoreAPIBase)api).WorldImpl;
            // Passing the stack lets block entities read placement attributes, as the display
            // stand does with its type.
            world.BlockAccessorImpl.SetBlock(world.GetBlock(new AssetLocation(blockCode)).BlockId, pos, byStack);
            return world.BlockAccessor.GetBlockEntity(pos) as T;
        }

        /// <summary>The part ships no assets: a shape coinage:shapes/item/NAME.json for the client.</summary>
        static void AddClientShape(GameHost host, string name, string json)
        {
            // The shape lives under the host's data path, so each host gets its own asset folder.
            var assets = Path.Combine(host.DataPath, "p048assets");
            Directory.CreateDirectory(Path.Combine(assets, "coinage", "shapes", "item"));
            File.WriteAllText(Path.Combine(assets, "coinage", "shapes", "item", name + ".json"), json);
            // Only the client's assets get the folder, since only the client tessellates shapes.
            host.Client.AssetsImpl.AddFolder(assets);
        }

        /// <summary>
        /// The integrity check stops the mod's block registration, yet its command and Harmony
        /// patch are still set up.
        /// </summary>
        [Fact]
        public void StartStopsAtTheIntegrityCheckWhileItsOtherSystemsStart()
        {
            using var host = Start();
            var mod = host.Mods.Single(m => m.Info.ModID == "coinage");
            // Two errors, which fits one failed check for each of the server and the client.
            Assert.Equal(2, mod.Errors.Count);
            Assert.All(mod.Errors, e => Assert.Equal("Invalid modinfo.json", e.Message));
            Assert.DoesNotContain(mod.Report, r => r.Contains("registered block pile"));
            Assert.Contains("Server: command /coin", mod.Report);
            // The patch on ground storage mesh creation is what lets planchet piles be drawn from
            // their stacking model.
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(BlockEntityGroundStorage) && m.Name == "getOrCreateMesh");
        }

        /// <summary>
        /// Opens the designer from a blank trussell, draws a three-cell line, then checks the
        /// stored design on the server and the client cache.
        /// </summary>
        [Fact]
        public void DesignerSendsTheDrawnCoinToTheServerWhichStoresItAndBindsTheBlankTrussell()
        {
            using var host = Start();
            // Both sides need the trussell in the active slot: the client opens the designer and
            // the server binds the coin type to its own stack.
            var serverSlot = host.Server.World.PlayerByUid("uid-Bob").InventoryManager.ActiveHotbarSlot;
            serverSlot.Itemstack = Stack(host.Server, "coinage:trussell");
            var clientPlayer = host.Client.WorldImpl.Player;
            var clientSlot = clientPlayer.InventoryManager.ActiveHotbarSlot;
            clientSlot.Itemstack = Stack(host.Client, "coinage:trussell");

            var handling = EnumHandHandling.NotHandled;
            // Interacting with a held trussell that has no coin type opens the designer and
            // reports PreventDefault.
            clientSlot.Itemstack.Collectible.OnHeldInteractStart(clientSlot, clientPlayer.Entity, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            var designer = host.Client.Gui.OpenedGuis.Single(g => g.GetType().Name == "GuiCoinDesigner");
            designer.SingleComposer.GetTextInput("coinName").SetValue("Crown");
            var grid = designer.SingleComposer.GetCustomDraw("grid");
            // Press on the cell in column 1 of row 0 and drag along to column 3 (the cell under the mouse is found as the grid is drawn).
            foreach (var x in new[] { 1, 2, 3, 3 })
            {
                // Cells sit 22 scaled units apart with a 2-unit margin, so this aims at the cell
                // in column x of row 0.
                var mouse = new MouseEvent((int)(grid.Bounds.renderX + GuiElement.scaled(2 + x * 22)), (int)(grid.Bounds.renderY + GuiElement.scaled(2)), EnumMouseButton.Left);
                designer.OnMouseMove(mouse);
                // The press comes after the first move, so the drag starts on column 1 and fills
                // cells as the mouse moves to 3.
                if (x == 1) designer.OnMouseDown(mouse);
            }
            designer.OnMouseUp(new MouseEvent(0, 0));
            Assert.True(designer.SingleComposer.GetButton("createButton").Click());

            // The first coin type on a fresh database gets id 1, and the server stack now carries
            // it.
            Assert.Equal(1L, serverSlot.Itemstack.Attributes.TryGetLong("coinType"));
            var stored = Call(Get(Sys(host.Server), "CoinTypeDB"), "GetCoinType", 1L);
            Assert.Equal("Crown", Get(stored, "Name"));
            Assert.Equal("Bob", Get(stored, "CreatedBy"));
            // Bits 14 to 12 set means columns 1 to 3 of row 0, the cells the drag covered.
            Assert.Equal((ushort)0b0111_0000_0000_0000, ((ushort[])Get(stored, "VoxelMap"))[0]);
            // The server's answer reached the client's cache too.
            Assert.Equal("Crown", Get(Call(Sys(host.Client), "GetCoinType", 1L), "Name"));
        }

        /// <summary>
        /// With controlserver required, the player lacks the privilege, so no designer opens; a
        /// second joined player passes the same check.
        /// </summary>
        [Fact]
        public void APlayerWithoutThePrivilegeGetsNoDesigner()
        {
            using var host = Start("{ CreateCoinPrivilege: 'controlserver' }");
            var clientPlayer = host.Client.WorldImpl.Player;
            var slot = clientPlayer.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = Stack(host.Client, "coinage:trussell");
            var handling = EnumHandHandling.NotHandled;
            slot.Itemstack.Collectible.OnHeldInteractStart(slot, clientPlayer.Entity, null, null, true, ref handling);
            Assert.DoesNotContain(host.Client.Gui.OpenedGuis, g => g.GetType().Name == "GuiCoinDesigner");
            Assert.False((bool)Call(Sys(host.Server), "CanPlayerCreateCoin", Bob(host.Server)));
            Assert.True((bool)Call(Sys(host.Server), "CanPlayerCreateCoin", host.Join("Admin")));
        }

        /// <summary>
        /// Unknown ids are collected and sent in one request after a delay; found ids come back as
        /// their design and a missing id as a placeholder.
        /// </summary>
        [Fact]
        public void ClientAsksTheServerForUnknownCoinTypesInOneBatchAndHearsOfEachOne()
        {
            using var host = Start();
            // Written straight to the server database, so no message reaches the client and its
            // cache stays empty.
            var id = CreateCoinTypeInDb(host, "Mark");
            var client = Sys(host.Client);
            // The first lookup returns null and queues the id; 99 is never created and is queued
            // too.
            Assert.Null(Call(client, "GetCoinType", id));
            Assert.Null(Call(client, "GetCoinType", 99L));
            // After 400 ms no request has gone out yet, so the client waits before sending its
            // queued ids.
            host.Tick(400);
            Assert.DoesNotContain(host.Hub.Log, l => l.Contains("NetworkRequestCoinTypes"));
            // By 600 ms a single request holding both ids has gone out and been answered.
            host.Tick(200);

            Assert.Equal("Mark", Get(Call(client, "GetCoinType", id), "Name"));
            // A requested id the server lacks comes back as a type named Coin Not Found, not as
            // null.
            Assert.Equal("Coin Not Found", Get(Call(client, "GetCoinType", 99L), "Name"));
            Assert.Single(host.Hub.Log, l => l.Contains("NetworkRequestCoinTypes"));
        }

        /// <summary>Stored on the server's database alone, so the client has not heard of it.</summary>
        static long CreateCoinTypeInDb(GameHost host, string name)
            => (long)Get(Call(Get(Sys(host.Server), "CoinTypeDB"), "CreateCoinType", NewCoinType(name, 0x8000)), "Id");

        /// <summary>
        /// Places a die and four planchets on the anvil pile, then one hammer step mints a coin of
        /// the trussell's type.
        /// </summary>
        [Fact]
        public void HammerStrikeOnTheAnvilPileMintsACoinOfTheHeldTrussellsType()
        {
            // A zero cooldown lets one interaction step strike at once.
            using var host = Start("{ HammerCooldownMilliseconds: 0 }");
            var api = host.Server;
            var bob = Bob(api);
            var pile = Place<BlockEntity>(host, api, "coinage:pile", At);
            var pileBlock = api.World.BlockAccessor.GetBlock(At);
            var sel = new BlockSelection { Position = At.Copy() };
            var hand = bob.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = Stack(api, "coinage:anvildie");
            // Each interaction with a held item puts that item on the pile: first the die, then
            // the planchets.
            Assert.True(pileBlock.OnBlockInteractStart(api.World, bob, sel));
            hand.Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 4);
            Assert.True(pileBlock.OnBlockInteractStart(api.World, bob, sel));
            hand.Itemstack = Stack(api, "game:hammer-iron");
            // The trussell is in the left hand with coin type 7, which the minted coin takes.
            bob.Entity.LeftHandItemSlot.Itemstack = Stack(api, "coinage:trussell", 1, 7);

            pileBlock.OnBlockInteractStep(0.1f, api.World, bob, sel);

            // The coin is dropped as one item entity in the world and not put into an inventory.
            var coin = api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Single().Itemstack;
            Assert.Equal("coinage:coin-copper-circle-md", coin.Collectible.Code.ToString());
            Assert.Equal(7L, coin.Attributes.TryGetLong("coinType"));
            // One planchet is used per strike, 4 down to 3, and the trussell loses one durability
            // point, 300 down to 299.
            Assert.Equal(3, ((ItemSlot)Get(pile, "PlanchetSlot")).StackSize);
            Assert.Equal(299, bob.Entity.LeftHandItemSlot.Itemstack.Attributes.GetInt("durability"));
        }

        /// <summary>
        /// Serializes a loaded pile, restores it into a new block entity, then strikes to check the
        /// die's wear and that no placement sound plays.
        /// </summary>
        [Fact]
        public void AnvilPileReloadedWithItsAnvilPlaysNoPlacementSoundWhenTheDieWears()
        {
            using var host = Start("{ HammerCooldownMilliseconds: 0 }");
            var api = host.Server;
            var bob = Bob(api);
            // Gives the die item type a durability of 100 so its stack wears by one per strike,
            // down to 99.
            api.World.GetItem(new AssetLocation("coinage:anvildie")).Durability = 100;
            var pile = Place<BlockEntity>(host, api, "coinage:pile", At);
            ((ItemSlot)Get(pile, "AnvilSlot")).Itemstack = Stack(api, "coinage:anvildie");
            ((ItemSlot)Get(pile, "PlanchetSlot")).Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 4);
            var tree = new TreeAttribute();
            // Round trip through tree attributes, as a chunk load would do, then spawn and
            // initialize the restored entity in place of the first.
            pile.ToTreeAttributes(tree);
            var loaded = api.ClassRegistry.CreateBlockEntity("bepile");
            loaded.Pos = At.Copy();
            loaded.FromTreeAttributes(tree, api.World);
            api.WorldImpl.BlockAccessorImpl.SpawnBlockEntity(loaded);
            loaded.Initialize(api);
            bob.InventoryManager.ActiveHotbarSlot.Itemstack = Stack(api, "game:hammer-iron");
            bob.Entity.LeftHandItemSlot.Itemstack = Stack(api, "coinage:trussell", 1, 7);

            api.World.BlockAccessor.GetBlock(At).OnBlockInteractStep(0.1f, api.World, bob, new BlockSelection { Position = At.Copy() });

            Assert.Equal(99, ((ItemSlot)Get(loaded, "AnvilSlot")).Itemstack.Attributes.GetInt("durability"));
            // Wear on the reloaded die must not play the planks placement sound.
            Assert.DoesNotContain(api.WorldImpl.Sounds, s => s.Contains("planks"));
        }

        /// <summary>
        /// A hammer below the required tier, or a trussell with no coin type, makes the step return
        /// false and drop nothing.
        /// </summary>
        [Fact]
        public void AWeakHammerOrAnUnboundTrussellStrikesNothing()
        {
            using var host = Start("{ HammerCooldownMilliseconds: 0, RequiredHammerToolTier: 4 }");
            var api = host.Server;
            var bob = Bob(api);
            var pile = Place<BlockEntity>(host, api, "coinage:pile", At);
            ((ItemSlot)Get(pile, "AnvilSlot")).Itemstack = Stack(api, "coinage:anvildie");
            ((ItemSlot)Get(pile, "PlanchetSlot")).Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 4);
            var sel = new BlockSelection { Position = At.Copy() };
            bob.InventoryManager.ActiveHotbarSlot.Itemstack = Stack(api, "game:hammer-iron");
            bob.Entity.LeftHandItemSlot.Itemstack = Stack(api, "coinage:trussell", 1, 7);
            // Tier 3 hammer against a required tier of 4, so the strike is refused.
            Assert.False((bool)Call(pile, "OnBlockInteractStep", 0.1f, api.World, bob, sel));

            // Lowers the requirement to the hammer's tier by writing the mod's config object, so
            // only the unbound trussell can block the next step.
            Traverse.Create(Sys(api)).Field("_config").Property("RequiredHammerToolTier").SetValue(3);
            bob.Entity.LeftHandItemSlot.Itemstack = Stack(api, "coinage:trussell");
            Assert.False((bool)Call(pile, "OnBlockInteractStep", 0.1f, api.World, bob, sel));
            Assert.Empty(api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>());
        }

        /// <summary>
        /// Coins with different coinType values stay apart when merged; once the type matches, they
        /// merge and take the design's name.
        /// </summary>
        [Fact]
        public void CoinsOfDifferentDesignsDoNotMergeAndAreNamedByTheirDesign()
        {
            using var host = Start();
            var id = CreateCoin(host, "Crown", 0x8000);
            var api = host.Server;
            var inv = new InventoryGeneric(2, "p048", api);
            inv[0].Itemstack = Stack(api, "coinage:coin-copper-circle-md", 3, id);
            // The id after the created one has no design, so the two stacks differ only in
            // coinType.
            inv[1].Itemstack = Stack(api, "coinage:coin-copper-circle-md", 2, id + 1);
            var coin = inv[0].Itemstack.Collectible;
            // Moves up to 2 items from slot 1 into slot 0 as a direct merge.
            var op = new ItemStackMergeOperation(api.World, EnumMouseButton.Left, 0, EnumMergePriority.DirectMerge, 2) { SourceSlot = inv[1], SinkSlot = inv[0] };
            coin.TryMergeStacks(op);
            // Still 3: the types differ, so nothing moved.
            Assert.Equal(3, inv[0].StackSize);
            inv[1].Itemstack.Attributes.SetLong("coinType", id);
            coin.TryMergeStacks(op);
            // With equal types the two coins join the three.
            Assert.Equal(5, inv[0].StackSize);
            Assert.Equal("Crown", coin.GetHeldItemName(inv[0].Itemstack));
        }

        /// <summary>
        /// Adjacent set cells become as few boxes as possible, sized by the coin's scale, and each
        /// box keeps its own slice of the texture.
        /// </summary>
        [Fact]
        public void CoinDesignIsMeshedAsFewBoxesScaledToTheCoinSize()
        {
            using var host = Start();
            // An L: row 0 columns 0..3, rows 1..2 column 0.
            var id = CreateCoin(host, "L", 0xF000, 0x8000, 0x8000);
            var stack = Stack(host.Server, "coinage:coin-copper-circle-md", 1, id);
            var voxels = (ShapeElement[])T("Items.ItemCoin").GetMethod("GetDesignVoxels").Invoke(null, new object[] { stack, null });
            // The L merges into two boxes: the row of four, and the two cells under column 0.
            Assert.Equal(2, voxels.Length);
            Assert.Equal(new double[] { 0, 0, 0 }, voxels[0].From);
            // Each voxel is 0.375 units on a medium coin, so four columns span 1.5; the md height
            // is 1.
            Assert.Equal(new double[] { 4 * 0.375, 1, 1 * 0.375 }, voxels[0].To);
            Assert.Equal(new double[] { 0, 0, 1 * 0.375 }, voxels[1].From);
            Assert.Equal(new double[] { 1 * 0.375, 1, 3 * 0.375 }, voxels[1].To);
            // Passing sm gives a design height of 0.9 instead of 1.
            Assert.Equal(0.9f, (float)((ShapeElement[])T("Items.ItemCoin").GetMethod("GetDesignVoxels").Invoke(null, new object[] { stack, "sm" }))[0].To[1], 3);

            // Each box keeps its own top-face UVs, start and end both scaled by 3/4: columns 8..11 of row 8, columns 4..5 of row 10.
            stack.Attributes.SetLong("coinType", CreateCoin(host, "Bars", 0, 0, 0, 0, 0, 0, 0, 0, 0x00F0, 0, 0x0C00));
            voxels = (ShapeElement[])T("Items.ItemCoin").GetMethod("GetDesignVoxels").Invoke(null, new object[] { stack, null });
            // Face 4's UVs are scaled by 0.75: columns 8 to 12 give u 6 to 9, and row 8 to 9 gives
            // v 6 to 6.75.
            Assert.Equal(new[] { 6f, 6f, 9f, 6.75f }, voxels[0].FacesResolved[4].Uv);
            // Columns 4 to 6 give u 3 to 4.5, and row 10 to 11 gives v 7.5 to 8.25.
            Assert.Equal(new[] { 3f, 7.5f, 4.5f, 8.25f }, voxels[1].FacesResolved[4].Uv);
        }

        /// <summary>
        /// The blank recipe accepts only a stamped trussell whose durability exceeds the smoothing
        /// cost of 100; crafting removes the type and takes the cost.
        /// </summary>
        [Fact]
        public void StampedTrussellIsSmoothedBlankOnlyWithDurabilityToSpare()
        {
            using var host = Start();
            var api = host.Server;
            var trussell = api.World.GetItem(new AssetLocation("coinage:trussell"));
            // Only the recipe name is set, so the trussell tells the blank recipe apart by its
            // name.
            var recipe = new GridRecipe { Name = new AssetLocation("coinage:trussell-blank") };
            var stamped = Stack(api, "coinage:trussell", 1, 4);
            Assert.True(trussell.MatchesForCrafting(stamped, recipe, null));
            Assert.False(trussell.MatchesForCrafting(Stack(api, "coinage:trussell"), recipe, null));
            stamped.Attributes.SetInt("durability", 100);
            // Durability 100 equals the cost of 100, which is not enough.
            Assert.False(trussell.MatchesForCrafting(stamped, recipe, null));

            stamped.Attributes.SetInt("durability", 250);
            var input = new InventoryGeneric(1, "in", api)[0];
            input.Itemstack = stamped;
            var output = new InventoryGeneric(1, "out", api)[0];
            output.Itemstack = Stack(api, "coinage:trussell");
            trussell.OnCreatedByCrafting(new[] { input }, output, recipe);
            // 250 minus the smoothing cost of 100 leaves 150, and the coin type is removed.
            Assert.Equal(150, output.Itemstack.Attributes.GetInt("durability"));
            Assert.Null(output.Itemstack.Attributes.TryGetLong("coinType"));
        }

        /// <summary>
        /// The punch's tool mode picks which planchet recipe's output is used, whichever recipe the
        /// grid matched.
        /// </summary>
        [Fact]
        public void PlanchetIsCraftedInTheShapeOfThePunchMode()
        {
            using var host = Start();
            var api = host.Server;
            GridRecipe Recipe(string output, int mode)
            {
                // Each recipe sets the punch's toolMode attribute, which is matched against the
                // punch's current mode.
                var punch = new GridRecipeIngredient { Code = new AssetLocation("coinage:punch"), RecipeAttributes = new JsonObject(JToken.Parse($"{{ toolMode: {mode} }}")) };
                var ingot = new GridRecipeIngredient { Code = new AssetLocation("game:ingot-copper") };
                return new GridRecipe { Name = new AssetLocation("coinage:planchet"), ResolvedIngredients = new[] { ingot, punch }, Output = new CraftingRecipeIngredient { ResolvedItemStack = Stack(api, output, 8) } };
            }
            api.WorldImpl.GridRecipes.Add(Recipe("coinage:planchet-copper-circle-md", 1));
            api.WorldImpl.GridRecipes.Add(Recipe("coinage:planchet-copper-square-sm", 3));
            var inputs = new InventoryGeneric(2, "grid", api);
            inputs[0].Itemstack = Stack(api, "game:ingot-copper");
            inputs[1].Itemstack = Stack(api, "coinage:punch");
            var punchItem = inputs[1].Itemstack.Collectible;
            // Mode 3 matches the square recipe, so crafting through the circle recipe still yields
            // square planchets.
            punchItem.SetToolMode(inputs[1], Bob(api), null, 3);
            var output = new InventoryGeneric(1, "out", api)[0];
            output.Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 8);

            ((Item)output.Itemstack.Collectible).OnCreatedByCrafting(inputs.ToArray(), output, api.World.GridRecipes[0]);
            Assert.Equal("coinage:planchet-copper-square-sm", output.Itemstack.Collectible.Code.ToString());
            // The stack size of 8 is kept when the output item is swapped.
            Assert.Equal(8, output.StackSize);

            punchItem.SetToolMode(inputs[1], Bob(api), null, 6);
            // Mode 6 matches no recipe, so crafting throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ((Item)output.Itemstack.Collectible).OnCreatedByCrafting(inputs.ToArray(), output, api.World.GridRecipes[0]));
        }

        /// <summary>
        /// A feeder on a running network loads its planchet into the press, which mints a coin and
        /// later unscrews by itself.
        /// </summary>
        [Fact]
        public void AutofeederOnAConnectedNetworkFeedsThePressWhichMintsAndUnscrews()
        {
            using var host = Start();
            var api = host.Server;
            var id = CreateCoin(host, "Crown", 0x8000);
            var press = Place<BlockEntity>(host, api, "coinage:coinpress", At);
            ((ItemSlot)Get(press, "TrussellSlot")).Itemstack = Stack(api, "coinage:trussell", 1, id);
            // The east-side feeder placed east of the press finds that press as its neighbour.
            var feeder = Place<BlockEntity>(host, api, "coinage:pressautofeed-east", At.EastCopy());
            Assert.Same(press, Get(feeder, "Coinpress"));
            ((BlockEntityContainer)feeder).Inventory[0].Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 1);

            // Joining a network with speed 1 puts the press under network control.
            feeder.GetBehavior<BEBehaviorMPConsumer>().JoinNetwork(new MechanicalNetwork { Speed = 1 });
            Assert.True((bool)Get(press, "IsControlledByNetwork"));
            // About one second of ticks gives one coin of the trussell's type, an empty feeder and
            // a screwed press.
            host.Tick(1100);

            var coin = api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Single().Itemstack;
            Assert.Equal(id, coin.Attributes.TryGetLong("coinType"));
            Assert.True(((BlockEntityContainer)feeder).Inventory[0].Empty);
            Assert.True((bool)Get(press, "IsScrewed"));
            // Over the following five seconds the press unscrews without striking again, so one
            // coin entity remains.
            host.Tick(5000);
            Assert.False((bool)Get(press, "IsScrewed"));
            Assert.Single(api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>());
        }

        /// <summary>
        /// Leaving the network between setting up a strike and making it cancels the strike.
        /// </summary>
        [Fact]
        public void AutofeederCutOffFromItsNetworkBeforeTheStrikeStrikesNothing()
        {
            using var host = Start();
            var api = host.Server;
            var press = Place<BlockEntity>(host, api, "coinage:coinpress", At);
            ((ItemSlot)Get(press, "TrussellSlot")).Itemstack = Stack(api, "coinage:trussell", 1, CreateCoin(host, "Crown", 0x8000));
            ((ItemSlot)Get(press, "PlanchetSlot")).Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 1);
            var consumer = Place<BlockEntity>(host, api, "coinage:pressautofeed-east", At.EastCopy()).GetBehavior<BEBehaviorMPConsumer>();
            consumer.JoinNetwork(new MechanicalNetwork { Speed = 1 });
            // The tick at one second sets the strike for 1.5 s later; the network is gone before then.
            host.Tick(1100);
            // Joining a null network disconnects the consumer.
            consumer.JoinNetwork(null);
            host.Tick(2000);
            Assert.False((bool)Get(press, "IsScrewed"));
            Assert.Empty(api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>());
        }

        /// <summary>
        /// By hand, presses on the top give two coins from three presses and leave the press
        /// screwed; while driven, hand presses are refused.
        /// </summary>
        [Fact]
        public void PressByHandStrikesOnceUntilUnscrewedAndWaitsForTheNetworkWhenDriven()
        {
            using var host = Start();
            var api = host.Server;
            var bob = Bob(api);
            string failure = null;
            var pressBlock = api.World.GetBlock(new AssetLocation("coinage:coinpress"));
            // Placing the press also places the top block above it.
            Assert.True(pressBlock.TryPlaceBlock(api.World, bob, null, new BlockSelection { Position = At.Copy() }, ref failure));
            Assert.IsType(T("Blocks.BlockCoinpressTop"), api.World.BlockAccessor.GetBlock(At.UpCopy()));
            var hand = bob.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = Stack(api, "coinage:planchet-copper-circle-md", 3);
            // Selection box 2 takes planchets and box 1 the trussell.
            Assert.True(pressBlock.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 2 }));
            hand.Itemstack = Stack(api, "coinage:trussell", 1, 5);
            Assert.True(pressBlock.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 }));
            var top = api.World.BlockAccessor.GetBlock(At.UpCopy());

            top.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.UpCopy() });
            top.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.UpCopy() });
            top.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.UpCopy() });
            // Two coins from three presses, with the press left screwed.
            Assert.Equal(2, api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Count());

            var press = api.World.BlockAccessor.GetBlockEntity(At);
            Assert.True((bool)Get(press, "IsScrewed"));
            var feeder = Place<BlockEntity>(host, api, "coinage:pressautofeed-east", At.EastCopy());
            feeder.GetBehavior<BEBehaviorMPConsumer>().JoinNetwork(new MechanicalNetwork { Speed = 1 });
            // Once a network drives the press, a hand press returns false and changes nothing.
            Assert.False(top.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.UpCopy() }));
            Assert.True((bool)Get(press, "IsScrewed"));
            Assert.Equal(2, api.WorldImpl.LoadedEntities.Values.OfType<EntityItem>().Count());
        }

        /// <summary>
        /// Coins go into the stand's usable slots and come back out by selection box, and boxes
        /// past the usable count do nothing.
        /// </summary>
        [Fact]
        public void DisplayStandTakesCoinsIntoItsUsableSlotsAndGivesThemBack()
        {
            using var host = Start();
            var api = host.Server;
            var bob = Bob(api);
            var placing = new ItemStack(api.World.GetBlock(new AssetLocation("coinage:displaystand")));
            // The stack's type attribute picks the round entries in the block's attributes: two
            // usable slots and an offset of 1.
            placing.Attributes.SetString("type", "round");
            var stand = Place<BlockEntityContainer>(host, api, "coinage:displaystand", At, placing);
            Assert.Equal(2, Get(stand, "UsableSlots"));
            var block = api.World.BlockAccessor.GetBlock(At);
            var hand = bob.InventoryManager.ActiveHotbarSlot;
            hand.Itemstack = Stack(api, "coinage:coin-copper-circle-md", 2, 3);
            // Two placements on box 1 fill slot 0 and then slot 1 with one coin each, emptying the
            // hand.
            Assert.True(block.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 }));
            Assert.True(block.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 1 }));
            Assert.Equal(1, stand.Inventory[0].StackSize);
            Assert.Equal(1, stand.Inventory[1].StackSize);
            Assert.True(hand.Empty);
            // Box 0 is below the offset of 1, so it maps to no slot.
            Assert.False(block.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 0 }));

            // Box 2 minus the offset is slot 1, whose coin goes back to the hand with its coin
            // type 3.
            Assert.True(block.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 2 }));
            Assert.True(stand.Inventory[1].Empty);
            Assert.Equal(3L, hand.Itemstack.Attributes.TryGetLong("coinType"));

            // The round type has two usable slots, so slot 2's box takes no coin.
            Assert.False(block.OnBlockInteractStart(api.World, bob, new BlockSelection { Position = At.Copy(), SelectionBoxIndex = 3 }));
            Assert.True(stand.Inventory[2].Empty);
        }

        /// <summary>
        /// Ground storage on the client draws five planchets as five boxes from the stacking model,
        /// through the patched mesh code.
        /// </summary>
        [Fact]
        public void GroundStorageDrawsAPileOfPlanchetsFromTheStackingModel()
        {
            using var host = Start();
            // A one-box stacking model; the planchet's coinStack attribute points at item/stack.
            AddClientShape(host, "stack", "{ elements: [ { name: 'coin', from: [0, 0, 0], to: [4, 1, 4], rotationOrigin: [2, 0, 2] } ] }");
            // Registered only on the client, so the ground storage mesh code runs there alone.
            host.Client.RegisterBlockEntityClass("p048groundstorage", typeof(BlockEntityGroundStorage));
            host.Client.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "p048groundstorage" });
            var ba = host.Client.WorldImpl.BlockAccessorImpl;
            ba.SetBlock(host.Client.World.GetBlock(new AssetLocation("game:groundstorage")).BlockId, At);
            var gs = (BlockEntityGroundStorage)ba.GetBlockEntity(At);
            gs.Inventory[0].Itemstack = Stack(host.Client, "coinage:planchet-copper-circle-md", 5);
            gs.updateMeshes();

            Assert.NotNull(gs.MeshRefs[0]);
            var mesh = (MeshData)AccessTools.Method(typeof(BlockEntityDisplay), "getMesh", new[] { typeof(ItemStack) }).Invoke(gs, new object[] { gs.Inventory[0].Itemstack });
            // Five layers of one box each, at 24 vertices per box.
            Assert.Equal(5 * 24, mesh.VerticesCount);
            var shape = (Shape)AccessTools.Field(typeof(BlockEntityDisplay), "nowTesselatingShape").GetValue(gs);
            Assert.Equal(5, shape.Elements.Length);
            // The highest layer's box starts at a height of 1.0.
            Assert.Equal(1.0, shape.Elements.Max(e => e.From[1]), 3);
        }

        /// <summary>
        /// On the server, initializing a container stores an int coinType found in its slots as a
        /// long.
        /// </summary>
        [Fact]
        public void ContainerOnTheServerRewritesAnOldIntCoinTypeAsALong()
        {
            using var host = Start();
            var api = host.Server;
            var stack = Stack(api, "coinage:coin-copper-circle-md", 2);
            stack.Attributes.SetInt("coinType", 12);
            var bag = Place<BlockEntityContainer>(host, api, "coinage:coinbag", At);
            bag.Inventory[0].Itemstack = stack;
            // The conversion runs in Initialize, so the stack must already be in the slot.
            bag.Initialize(api);
            Assert.Equal(12L, stack.Attributes.TryGetLong("coinType"));
        }

        /// <summary>
        /// With the setting on, coinage outputs need the privilege while other outputs are
        /// unaffected.
        /// </summary>
        [Fact]
        public void CoinageRecipesNeedTheCreateCoinPermissionWhenConfigured()
        {
            using var host = Start("{ RequireCreateCoinPermissionToCraftCoinageItems: true, CreateCoinPrivilege: 'controlserver' }");
            // The recipe check runs on the server, so the static instance is switched to the
            // server's system and its config.
            T("CoinageModSystem").GetField("StaticSelf").SetValue(null, Sys(host.Server));
            var coinRecipe = new GridRecipe { Output = new CraftingRecipeIngredient { Code = new AssetLocation("coinage:punch") } };
            var otherRecipe = new GridRecipe { Output = new CraftingRecipeIngredient { Code = new AssetLocation("game:ingot-copper") } };
            var events = host.Server.EventImpl;
            // The output's code domain decides: coinage:punch needs the privilege,
            // game:ingot-copper does not.
            Assert.False(events.TriggerMatchesGridRecipe(Bob(host.Server), coinRecipe, new ItemSlot[0], 3));
            Assert.True(events.TriggerMatchesGridRecipe(Bob(host.Server), otherRecipe, new ItemSlot[0], 3));
            Assert.True(events.TriggerMatchesGridRecipe(host.Join("Admin"), coinRecipe, new ItemSlot[0], 3));
        }

        /// <summary>
        /// Nine coin types and eight per page give pages of eight and one; giving and deleting use
        /// the ids shown.
        /// </summary>
        [Fact]
        public void AdminListsGivesAndDeletesCoinTypes()
        {
            using var host = Start();
            for (int i = 1; i <= 9; i++) CreateCoin(host, "Coin" + i, 0x8000);
            // The part ships no translations, so the answer holds the language keys: one entry on the last page, eight on the first.
            var page2 = host.RunLine("/coin list 2");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(page2, "cmd-list-entry"));
            Assert.Contains("cmd-list-prev", page2);
            Assert.Equal(8, System.Text.RegularExpressions.Regex.Matches(host.RunLine("/coin list"), "cmd-list-entry").Count);
            // Page 3 is past the last page and answers with an error.
            Assert.StartsWith("Error", host.RunLine("/coin list 3"));

            // Gives 5 coins of type 3 as copper-circle-md; gold-circle-md is not registered, so
            // that give fails.
            Assert.DoesNotContain("Error", host.RunLine("/coin give copper-circle-md 3 5"));
            var given = host.Server.World.PlayerByUid("uid-Admin").InventoryManager.GetHotbarInventory().First(s => !s.Empty).Itemstack;
            Assert.Equal(5, given.StackSize);
            Assert.Equal(3L, given.Attributes.TryGetLong("coinType"));
            Assert.StartsWith("Error", host.RunLine("/coin give gold-circle-md 3"));

            Assert.DoesNotContain("Error", host.RunLine("/coin delete 3"));
            // Deleting an id that no longer exists fails, and 8 types remain.
            Assert.StartsWith("Error", host.RunLine("/coin delete 3"));
            Assert.Equal(8, Call(Get(Sys(host.Server), "CoinTypeDB"), "CountCoinTypes"));
        }

        /// <summary>
        /// The client command writes the held coin's shape, with its design boxes, to a file on the
        /// desktop once and fails the second time.
        /// </summary>
        [Fact]
        public void ClientExportsTheHeldCoinsShapeOnceToTheDesktop()
        {
            using var host = Start();
            AddClientShape(host, "coin", "{ elements: [ { name: 'Design', from: [0, 0, 0], to: [16, 1, 16] } ] }");
            var id = CreateCoin(host, "Crown", 0xC000);
            host.Client.WorldImpl.Player.InventoryManager.ActiveHotbarSlot.Itemstack = Stack(host.Client, "coinage:coin-copper-circle-md", 1, id);
            var home = Environment.GetEnvironmentVariable("HOME");
            try
            {
                // On Unix the desktop folder is resolved from HOME, so pointing it at the data
                // path keeps the file inside the test folder.
                Environment.SetEnvironmentVariable("HOME", host.DataPath);
                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify);
                Assert.StartsWith(host.DataPath, desktop);
                Directory.CreateDirectory(desktop);
                Assert.DoesNotContain("Error", host.RunLine(".coin export"));
                var json = JObject.Parse(File.ReadAllText(Path.Combine(desktop, $"coinshape-{id}.json")));
                // The design box merged from the two set cells is a child of the shape's first
                // element and has an up face.
                Assert.Equal("0-0", (string)json["elements"][0]["children"][0]["name"]);
                Assert.NotNull(json["elements"][0]["children"][0]["faces"]["up"]);
                // The file already exists, so a second export answers with an error.
                Assert.StartsWith("Error", host.RunLine(".coin export"));
            }
            finally { Environment.SetEnvironmentVariable("HOME", home); }
        }

        /// <summary>
        /// Values from the server's config reach the client's config when the player joins.
        /// </summary>
        [Fact]
        public void ServerConfigReachesTheClientWhenThePlayerJoins()
        {
            using var host = Start("{ RequiredHammerToolTier: 0, HammerCooldownMilliseconds: 250, CreateCoinTrait: 'artisan' }");
            var config = Get(Sys(host.Client), "Config");
            Assert.Equal(0, Get(config, "RequiredHammerToolTier"));
            Assert.Equal(250, Get(config, "HammerCooldownMilliseconds"));
            Assert.Equal("artisan", Get(config, "CreateCoinTrait"));
        }

        /// <summary>
        /// A retrieve-only bag with two slots refuses coins put in, lets coins out and opens its
        /// inventory on interaction.
        /// </summary>
        [Fact]
        public void RetrieveOnlyCoinBagLetsCoinsOutButNoneIn()
        {
            using var host = Start();
            var api = host.Server;
            var bag = Place<BlockEntityContainer>(host, api, "coinage:coinbag", At);
            Assert.Equal(2, bag.Inventory.Count);
            var source = new InventoryGeneric(1, "src", api)[0];
            source.Itemstack = Stack(api, "coinage:coin-copper-circle-md", 3, 1);
            // Nothing moves into the bag: 0 items of 3.
            Assert.Equal(0, source.TryPutInto(api.World, bag.Inventory[0], 3));
            bag.Inventory[0].Itemstack = Stack(api, "coinage:coin-copper-circle-md", 3, 1);
            var target = new InventoryGeneric(1, "dst", api)[0];
            // All three coins come out of the bag.
            Assert.Equal(3, bag.Inventory[0].TryPutInto(api.World, target, 3));
            Assert.True(api.World.BlockAccessor.GetBlock(At).OnBlockInteractStart(api.World, Bob(api), new BlockSelection { Position = At.Copy() }));
            // After the interaction the bag's inventory is open for the player.
            Assert.NotNull(Bob(api).InventoryManager.OpenedInventory(bag.Inventory.InventoryID));
        }
    }
}
