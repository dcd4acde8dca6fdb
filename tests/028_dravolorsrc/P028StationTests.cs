/*
 * Places DravoLor's magic stations in a live test host and checks how they link, store and spend
 * essence and produce items. Station builds a block of the class the mod registered and sets it at
 * a position together with its block entity. Click performs one right click with a held tool as
 * interact start followed by interact stop. HoldResonator joins a player with magic unlocked who
 * holds a resonator. Links are made either by resonator clicks or by writing the position fields
 * directly on both ends. The tests then tick the host and read block entity fields, inventories,
 * watched attributes and spawned item entities.
 */
using System;
using dravolor.src;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using System.Linq;
using dravolor.src.common.block.station.extra;
using dravolor.src.common.blockentity.station.extra;
using dravolor.src.common.item;
using dravolor.src.common.item.spell;
using dravolor.src.common.item.tool;
using dravolor.src.common.block;
using dravolor.src.system;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P028
{
    public class P028StationTests
    {
        /// <summary>
        /// The resonator and mana vault tests set this flag to true, while the novice player never
        /// gets it.
        /// </summary>
        const string MagicUnlocked = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// The obelisk and the furnace sit four blocks apart on X, at the same height.
        /// </summary>
        static readonly BlockPos ObeliskPos = new BlockPos(10, 4, 10);
        static readonly BlockPos FurnacePos = new BlockPos(14, 4, 10);

        /// <summary>A station block of the part's class, with its block entity, placed at pos.</summary>
        internal static Block Station(CoreAPIBase api, WorldImpl world, string blockClass, string code, string entityClass, BlockPos pos, string attributes = null)
        {
            // The class comes from the API's class registry by name, so the test places the type
            // the mod actually registered.
            var block = (Block)Activator.CreateInstance(api.ClassRegistry.GetBlockClass(blockClass));
            block.Code = new AssetLocation("dravolor", code);
            // Because EntityClass is set, placing the block gives the position the block entity
            // that tests later fetch with GetBlockEntity.
            block.EntityClass = entityClass;
            // Only the foundry core tests pass attributes, which carry a shape.
            if (attributes != null) block.Attributes = JsonObject.FromJson(attributes);
            world.AddBlock(block);
            world.BlockAccessor.SetBlock(block.BlockId, pos);
            return block;
        }

        /// <summary>One right click with the held tool on the block at pos: interact start, then stop.</summary>
        internal static void Click(Item tool, ItemSlot slot, IPlayer player, BlockPos pos)
        {
            // The selection gets its own copy of the position, so the tool cannot change the
            // caller's BlockPos.
            var sel = new BlockSelection { Position = pos.Copy() };
            var handling = EnumHandHandling.NotHandled;
            // Handling starts as NotHandled and firstEvent is true, just as at the start of a new
            // click.
            tool.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            // Stopping after 0.1 seconds ends the click; the resonator acts on this start and stop
            // pair.
            tool.OnHeldInteractStop(0.1f, slot, player.Entity, sel, null);
        }

        /// <summary>A player with magic unlocked, holding a resonator; the rune block the resonator reads is registered.</summary>
        /// <summary>The thaumic foundry portal's idle and synthesis blocks, of the part's registered class.</summary>
        static void AddFoundryPortalBlocks(GameHost host, WorldImpl world)
        {
            // Both portal states are registered but not placed; the foundry test expects a portal
            // block entity to appear above the core afterwards.
            foreach (var state in new[] { "idle", "synthesis" })
            {
                var portalBlock = (Block)Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass(BlockStationThaumicFoundryPortalRM.NAME));
                portalBlock.Code = new AssetLocation("dravolor", "thaumicfoundryportal-" + state);
                world.AddBlock(portalBlock);
            }
        }

        internal static (Item resonator, ItemSlot slot, ServerPlayer player) HoldResonator(GameHost host, WorldImpl world, string name)
        {
            // The rune block must be registered before the resonator is used.
            world.AddBlock(new Block { Code = new AssetLocation("dravolor", "magicruneblock-normal") });
            var resonator = world.AddItem(new ItemToolResonatorRM { Code = new AssetLocation("dravolor", "toolresonator-normal") });
            var player = host.Join(name);
            // Without this flag the resonator does not change links, as the novice case shows.
            player.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(resonator);
            return (resonator, slot, player);
        }

        [Fact]
        public void ResonatorLinksAnObeliskToAFurnaceWhichDrawsItsEssence()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, ObeliskPos);
            Station(host.Server, world, BlockStationArclightFurnaceRM.NAME, "magicstationarclightfurnace-north", BlockEntityStationArclightFurnaceRM.NAME, FurnacePos);
            var (resonator, slot, player) = HoldResonator(host, world, "Mage");

            // The first click stores the obelisk as the selected block on the stack, and the
            // second click links the furnace to it.
            Click(resonator, slot, player, ObeliskPos);
            Click(resonator, slot, player, FurnacePos);
            // The client shows the link with its particles.
            host.Tick(200);
            // After 200 ms of ticks, the client must have spawned particles for the link.
            Assert.True(host.Client.WorldImpl.ParticleSpawnCount > 0);
            Assert.Empty(host.AllErrors);

            var provider = (BEMSEssenceProviderRM)world.BlockAccessor.GetBlockEntity(ObeliskPos);
            var consumer = (BEMSEssenceConsumerRM)world.BlockAccessor.GetBlockEntity(FurnacePos);
            // The link is recorded on both ends: the furnace holds the provider position, and the
            // obelisk lists the furnace as its single consumer.
            Assert.Equal(ObeliskPos.AsVec3i, consumer.ConnectedEssenceProviderPos);
            Assert.Equal(FurnacePos.AsVec3i, Assert.Single(provider.ConnectedEssenceConsumerPositions));
            Assert.Equal("neutral", consumer.GetConnectedProviderEssenceType());

            // A player without magic cannot cut the link with a resonator.
            var novice = host.Join("Novice");
            var noviceSlot = novice.InventoryManager.ActiveHotbarSlot;
            noviceSlot.Itemstack = new ItemStack(resonator);
            // Tool mode 1 is the unlink mode, which the save test also uses to cut a link.
            resonator.SetToolMode(noviceSlot, novice, null, 1);
            Click(resonator, noviceSlot, novice, FurnacePos);
            // The novice's unlink click leaves the link in place.
            Assert.Equal(ObeliskPos.AsVec3i, consumer.ConnectedEssenceProviderPos);

            // Worked example: the obelisk holds 50. Taking 30 succeeds and leaves 20. A second
            // request for 30 fails because only 20 remain, so the stored amount stays at 20.
            provider.StoredEssenceCurrent = 50;
            Assert.Equal(50, consumer.GetConnectedProviderAvailableEssence());
            Assert.True(consumer.TryConsumeEssenceFromConnectedProvider(30));
            Assert.False(consumer.TryConsumeEssenceFromConnectedProvider(30));
            Assert.Equal(20, provider.StoredEssenceCurrent);
        }

        [Fact]
        public void ResonatorRefusesTwoProvidersAndAConsumerOutOfRange()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var otherObeliskPos = new BlockPos(12, 4, 10);
            // The far furnace stands one block beyond the configured resonator range on X from the
            // obelisk.
            var farFurnacePos = ObeliskPos.AddCopy(DravoLor.config.ITEM_LEYLINERESONATOR_CONNECTIONRANGE + 1, 0, 0);
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, ObeliskPos);
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, otherObeliskPos);
            Station(host.Server, world, BlockStationArclightFurnaceRM.NAME, "magicstationarclightfurnace-north", BlockEntityStationArclightFurnaceRM.NAME, farFurnacePos);
            var (resonator, slot, player) = HoldResonator(host, world, "Mage");

            Click(resonator, slot, player, ObeliskPos);
            // Selecting a second provider after the first is refused with a message, and the
            // stored selection is cleared.
            Click(resonator, slot, player, otherObeliskPos);
            Assert.Contains(player.Messages, m => m.Contains("cannotconnectessenceproviders"));
            Assert.Null(slot.Itemstack.Attributes.GetBlockPos("selectedblock"));
            // The obelisk is selected again before trying the out-of-range furnace.
            Click(resonator, slot, player, ObeliskPos);
            Click(resonator, slot, player, farFurnacePos);

            var provider = (BEMSEssenceProviderRM)world.BlockAccessor.GetBlockEntity(ObeliskPos);
            var consumer = (BEMSEssenceConsumerRM)world.BlockAccessor.GetBlockEntity(farFurnacePos);
            // Neither end records anything from the out-of-range attempt.
            Assert.Empty(provider.ConnectedEssenceConsumerPositions);
            Assert.Null(consumer.ConnectedEssenceProviderPos);
        }

        [Fact]
        public void LinksAndStoredEssenceSurviveSavingAndTheUnlinkModeCutsBothSides()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, ObeliskPos);
            Station(host.Server, world, BlockStationArclightFurnaceRM.NAME, "magicstationarclightfurnace-north", BlockEntityStationArclightFurnaceRM.NAME, FurnacePos);
            var (resonator, slot, player) = HoldResonator(host, world, "Mage");
            Click(resonator, slot, player, ObeliskPos);
            Click(resonator, slot, player, FurnacePos);
            var provider = (BEMSEssenceProviderRM)world.BlockAccessor.GetBlockEntity(ObeliskPos);
            var consumer = (BEMSEssenceConsumerRM)world.BlockAccessor.GetBlockEntity(FurnacePos);
            provider.StoredEssenceCurrent = 70;

            // Each block entity is written to a tree and read into a fresh instance, which checks
            // that the link and the stored essence survive saving.
            var providerTree = new TreeAttribute();
            provider.ToTreeAttributes(providerTree);
            var consumerTree = new TreeAttribute();
            consumer.ToTreeAttributes(consumerTree);
            var loadedProvider = new BlockEntityStationObeliskRM();
            loadedProvider.FromTreeAttributes(providerTree, world);
            var loadedConsumer = new BlockEntityStationArclightFurnaceRM();
            loadedConsumer.FromTreeAttributes(consumerTree, world);
            Assert.Equal(70, loadedProvider.StoredEssenceCurrent);
            Assert.Equal(FurnacePos.AsVec3i, Assert.Single(loadedProvider.ConnectedEssenceConsumerPositions));
            Assert.Equal(ObeliskPos.AsVec3i, loadedConsumer.ConnectedEssenceProviderPos);

            // Unlinking from the consumer end also clears the obelisk's consumer list.
            resonator.SetToolMode(slot, player, null, 1);
            Click(resonator, slot, player, FurnacePos);
            Assert.Null(consumer.ConnectedEssenceProviderPos);
            Assert.Empty(provider.ConnectedEssenceConsumerPositions);
            // With no provider linked, even a request for 1 essence fails.
            Assert.False(consumer.TryConsumeEssenceFromConnectedProvider(1));
        }

        [Fact]
        public void GatewayPairsWithItsPedestalAndItsPortalTeleportsForEssence()
        {
            var corePos = new BlockPos(20, 6, 20);
            var pedestalPos = new BlockPos(22, 4, 20);
            // The portal block goes two blocks below the core.
            var portalPos = corePos.DownCopy(2);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, ObeliskPos);
            Station(host.Server, world, BlockStationGatewayCoreRM.NAME, "magicstationgateway-core-north", BlockEntityStationGatewayCoreRM.NAME, corePos);
            Station(host.Server, world, BlockStationGatewayPedestalRM.NAME, "magicstationgateway-pedestal-north", BlockEntityStationGatewayPedestalRM.NAME, pedestalPos);
            var portal = (BlockStationGatewayPortalRM)Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass(BlockStationGatewayPortalRM.NAME));
            portal.Code = new AssetLocation("dravolor", "magicstationgateway-portal-north");
            world.AddBlock(portal);
            world.BlockAccessor.SetBlock(portal.BlockId, portalPos);
            var (resonator, slot, player) = HoldResonator(host, world, "Traveller");

            // Core then pedestal pairs the gateway; obelisk then core links the core to its
            // essence provider.
            Click(resonator, slot, player, corePos);
            Click(resonator, slot, player, pedestalPos);
            Click(resonator, slot, player, ObeliskPos);
            Click(resonator, slot, player, corePos);
            var core = (BlockEntityStationGatewayCoreRM)world.BlockAccessor.GetBlockEntity(corePos);
            var pedestal = (BlockEntityStationGatewayPedestalRM)world.BlockAccessor.GetBlockEntity(pedestalPos);
            var provider = (BEMSEssenceProviderRM)world.BlockAccessor.GetBlockEntity(ObeliskPos);
            Assert.Equal(pedestalPos.AsVec3i, core.ConnectedGatewayPedestalPos);
            Assert.Equal(corePos.AsVec3i, pedestal.ConnectedGatewayCorePos);
            Assert.Equal(ObeliskPos.AsVec3i, core.ConnectedEssenceProviderPos);

            // The large essence store makes sure a lack of essence cannot stop the teleport.
            provider.StoredEssenceCurrent = 10000;
            // The destination is set through the server's packet handler, the same path a client
            // request would take.
            NetworkMessageRM.ServerPacketBlockGatewaySetDestination(player, new PCBlockGatewaySetDestination
            {
                inputIntGatewayCorePosX = corePos.X, inputIntGatewayCorePosY = corePos.Y, inputIntGatewayCorePosZ = corePos.Z,
                inputIntDestinationPosX = 200, inputIntDestinationPosY = 12, inputIntDestinationPosZ = 300, inputStringDestinationName = "Far"
            });
            // The player entering the portal is what triggers the trip.
            portal.OnEntityInside(world, player.Entity, portalPos);

            // X and Z land on the block centre: 200 becomes 200.5 and 300 becomes 300.5.
            Assert.Equal(200.5, player.Entity.Pos.X);
            Assert.Equal(10, player.Entity.Pos.Y);
            Assert.Equal(300.5, player.Entity.Pos.Z);
            // The teleport draws on the linked obelisk's essence.
            Assert.True(provider.StoredEssenceCurrent < 10000);
        }
            [Fact]
        public void ArclightFurnaceInfusesGraniteIntoEnchantedStoneWithTheObelisksEssence()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, ObeliskPos);
            Station(host.Server, world, BlockStationArclightFurnaceRM.NAME, "magicstationarclightfurnace-north", BlockEntityStationArclightFurnaceRM.NAME, FurnacePos);
            var granite = world.AddItem(new Item { Code = new AssetLocation("game", "stone-granite") });
            var enchantedStone = world.AddItem(new Item { Code = new AssetLocation("dravolor", "enchantedstone") });
            // The fragment item is registered even though the test never reads it.
            world.AddItem(new Item { Code = new AssetLocation("dravolor", "primordialfragment") });
            var provider = (BEMSEssenceProviderRM)world.BlockAccessor.GetBlockEntity(ObeliskPos);
            var furnace = (BlockEntityStationArclightFurnaceRM)world.BlockAccessor.GetBlockEntity(FurnacePos);
            // The link is written directly on both ends instead of being made with the resonator.
            furnace.ConnectedEssenceProviderPos = ObeliskPos.AsVec3i;
            provider.AddConnectedConsumer(FurnacePos);
            provider.StoredEssenceCurrent = 100;
            // Two granite in the input are enough to finish one infusion and leave one behind.
            furnace.Inventory[furnace.SlotInput].Itemstack = new ItemStack(granite, 2);
            host.Join("Mage");

            // Reloaded mid-recipe as the host loads a chunk (saved tree first, then Initialize): progress stays.
            host.Tick(8000);
            var saved = new TreeAttribute();
            furnace.ToTreeAttributes(saved);
            world.BlockAccessor.RemoveBlockEntity(FurnacePos);
            // Block is set before FromTreeAttributes, and Initialize runs only after the block
            // entity has been spawned, in the same order as a chunk load.
            furnace = new BlockEntityStationArclightFurnaceRM { Block = world.BlockAccessor.GetBlock(FurnacePos) };
            furnace.FromTreeAttributes(saved, world);
            world.BlockAccessor.SpawnBlockEntity(furnace);
            furnace.Initialize(host.Server);
            host.Tick(9000);

            var output = furnace.Inventory[furnace.UsableOutputSlots[0]].Itemstack;
            Assert.NotNull(output);
            Assert.Same(enchantedStone, output.Collectible);
            // Worked example: one infusion turns 2 granite into 1 granite plus 1 enchanted stone,
            // and the obelisk's essence drops from 100 to 97.
            Assert.Equal(1, output.StackSize);
            Assert.Equal(1, furnace.Inventory[furnace.SlotInput].Itemstack.StackSize);
            Assert.Equal(97, provider.StoredEssenceCurrent);

            // Crafting a furnace on the client earns the furnace's own achievement.
            var achievements = world.AllOnlinePlayers[0].Entity.WatchedAttributes;
            // The player already holds the essence achievement, so the furnace's achievement must
            // be appended after it.
            achievements.SetStringArray("entitybehavior-player-magicalachievements_rm", new[] { "achievementessenceandleylines" });
            host.Client.WorldImpl.AddBlock(new BlockStationArclightFurnaceRM { Code = new AssetLocation("dravolor", "magicstationarclightfurnace-north") }).OnCreatedByCrafting(null, null, null);
            Assert.Equal(new[] { "achievementessenceandleylines", "achievementcraftarclightfurnace" }, achievements.GetStringArray("entitybehavior-player-magicalachievements_rm"));
        }
            [Fact]
        public void ThaumicFoundrySynthesisesTheTabletsRecipeFromThePortalsIngredients()
        {
            var corePos = new BlockPos(30, 4, 30);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            AddFoundryPortalBlocks(host, world);
            // Each new item is registered in the server world before it is used.
            Item Add(string code) => world.AddItem(new Item { Code = new AssetLocation(code) });
            var dust = Add("dravolor:rustydust");
            var fibers = Add("dravolor:shiftingfibers");
            var rot = Add("game:rot");
            var compound = Add("dravolor:rusticcompound");
            // The tablet's code variant names the compound that the foundry should make.
            var tablet = world.AddItem(new ItemToolThaumicFoundryTabletRM { Code = new AssetLocation("dravolor", "toolthaumicfoundrytablet-rusticcompound") });
            Station(host.Server, world, BlockStationThaumicFoundryCoreRM.NAME, "magicstationthaumicfoundry-core-north", BlockEntityStationThaumicFoundryCoreRM.NAME, corePos, "{ shape: { base: 'dravolor:block/thaumicfoundry' }, textures: {} }");
            var core = (BlockEntityStationThaumicFoundryCoreRM)world.BlockAccessor.GetBlockEntity(corePos);
            // The core starts with 5 charge, and the synthesis below must leave 3.
            core.CurrentStoredCharge = 5;
            host.Join("Mage");

            // After the tablet is placed and marked dirty, a portal block entity must stand one
            // block above the core.
            core.Inventory[core.SlotTablet].Itemstack = new ItemStack(tablet);
            core.Inventory[core.SlotTablet].MarkDirty();
            var portal = (BlockEntityStationThaumicFoundryPortalRM)world.BlockAccessor.GetBlockEntity(corePos.UpCopy());
            Assert.NotNull(portal);
            // The portal holds 2 dust, 2 fibers and 1 rot as the recipe's ingredients.
            portal.Inventory[0].Itemstack = new ItemStack(dust, 2);
            portal.Inventory[1].Itemstack = new ItemStack(fibers, 2);
            portal.Inventory[2].Itemstack = new ItemStack(rot, 1);

            host.Tick(4000);

            // The product appears as exactly one dropped item entity, the portal is emptied, and
            // the charge goes from 5 to 3.
            var made = world.LoadedEntities.Values.OfType<EntityItem>().Single();
            Assert.Same(compound, made.Itemstack.Collectible);
            Assert.True(portal.Inventory.Empty);
            Assert.Equal(3, core.CurrentStoredCharge);
        }
            [Fact]
        public void OculusTurnsItsRecipesInputsIntoItsOutput()
        {
            var corePos = new BlockPos(40, 8, 40);
            var pedestalPos = new BlockPos(40, 8, 46);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            // The test uses the first tier 1 recipe that needs neutral essence; its key is also
            // the spell code used for the cipher and grimoire.
            var spell = DravoLor.OculusRecipes.First(r => r.Value.RunestoneTier == 1 && r.Value.RequiredEssenceType == "onrequiresessenceneutral").Key;
            var recipe = DravoLor.OculusRecipes[spell];
            // Put registers the block and sets it at every given position; with no positions it
            // only registers the block.
            Block Put(Block block, string code, params BlockPos[] at)
            {
                block.Code = new AssetLocation("dravolor", code);
                world.AddBlock(block);
                foreach (var pos in at) world.BlockAccessor.SetBlock(block.BlockId, pos);
                return block;
            }
            // Four runestones sit at X plus or minus 2 and Z plus or minus 1 around the core.
            Put(new BlockRunestoneRM(), "runestone-basic", corePos.AddCopy(-2, 0, -1), corePos.AddCopy(-2, 0, 1), corePos.AddCopy(2, 0, -1), corePos.AddCopy(2, 0, 1));
            // The frame offsets are X and Y at Z 0: a row of three at Y -4, columns at X plus or
            // minus 2 from Y -3 to -1, and single blocks at X plus or minus 1 on the core's level.
            Put(new BlockMultiblockMagicFrameRM(), "magicframe", new[] { (-1, -4), (0, -4), (1, -4), (2, -3), (2, -2), (2, -1), (-2, -3), (-2, -2), (-2, -1), (1, 0), (-1, 0) }.Select(o => corePos.AddCopy(o.Item1, o.Item2, 0)).ToArray());
            foreach (var state in new[] { "off", "on", "onrequiresessenceneutral" })
                Put((Block)Activator.CreateInstance(host.Server.ClassRegistry.GetBlockClass(BlockStationOculusPortalRM.NAME)), "oculusportal-" + state + "-north");
            // The cipher's type variant is the spell key.
            var cipher = new ItemSpellCipherRM { Code = new AssetLocation("dravolor", "spellcipher-" + spell) };
            cipher.VariantStrict["type"] = spell;
            world.AddItem(cipher);
            var grimoire = world.AddItem(new Item { Code = new AssetLocation("dravolor", "grimoire-" + spell) });
            // Ingredients are sorted by key; an item that is already registered is reused, and
            // otherwise a new one is added.
            var ingredients = recipe.IngredientItems.OrderBy(i => i.Key).Select(i => (world.GetItem(i.Value) ?? world.AddItem(new Item { Code = i.Value }), recipe.IngredientAmounts[i.Key])).ToList();
            Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, ObeliskPos);
            Station(host.Server, world, BlockStationOculusPedestalRM.NAME, "magicstationoculus-normal-pedestal-north", BlockEntityStationOculusPedestalRM.NAME, pedestalPos);
            Station(host.Server, world, BlockStationOculusCoreRM.NAME, "magicstationoculus-normal-core-north", BlockEntityStationOculusCoreRM.NAME, corePos);
            var core = (BlockEntityStationOculusCoreRM)world.BlockAccessor.GetBlockEntity(corePos);
            var pedestal = (BlockEntityStationOculusPedestalRM)world.BlockAccessor.GetBlockEntity(pedestalPos);
            var provider = (BEMSEssenceProviderRM)world.BlockAccessor.GetBlockEntity(ObeliskPos);
            // The pedestal and provider links are written on both ends by hand.
            core.ConnectedOculusPedestalPos = pedestalPos.AsVec3i;
            pedestal.ConnectedOculusCorePos = corePos.AsVec3i;
            core.ConnectedEssenceProviderPos = ObeliskPos.AsVec3i;
            provider.AddConnectedConsumer(corePos);
            // The obelisk gets 5 more than the recipe costs, so exactly 5 should remain
            // afterwards.
            provider.StoredEssenceCurrent = recipe.RequiredEssenceAmount + 5;
            var player = host.Join("Mage");
            // After one second of ticks, the core has placed its portal block two below it.
            host.Tick(1000);

            var portalPos = corePos.AddCopy(0, -2, 0);
            Assert.IsType<BlockStationOculusPortalRM>(world.BlockAccessor.GetBlock(portalPos));
            var dropped = new System.Collections.Generic.List<EntityItem>();
            // Each drop spawns an item entity at the portal and pushes it through the portal at
            // once, keeping it so the test can check later that it was consumed.
            void Drop(Item item)
            {
                var entity = (EntityItem)world.SpawnItemEntity(new ItemStack(item), portalPos.ToVec3d());
                dropped.Add(entity);
                ((BlockStationOculusPortalRM)world.BlockAccessor.GetBlock(portalPos)).OnEntityInside(world, entity, portalPos);
            }
            Drop(cipher);
            foreach (var (item, amount) in ingredients)
                for (int i = 0; i < amount; i++) Drop(item);
            // Once the cipher and ingredients are in, the core waits in the neutral essence state.
            Assert.Equal("onrequiresessenceneutral", core.PowerStatus);
            // With random attributes on, a fractional cast time keeps its fraction in the roll.
            DravoLor.config.OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS = true;
            // The assertion's range of 1.12 to 1.87 brackets the 1.5 by about 0.38 on either side.
            DravoLor.FullSpellDictionary[spell].CastTime = 1.5f;
            // The recipe is paid when the transmutation spell is cast at the linked pedestal.
            var transmutation = DravoLor.FullSpellDictionary["transmutation1"];
            // Range is widened to 10 so that the aimed cast reaches the pedestal.
            transmutation.Range = 10;
            P028SpellTests.Aim(player.Entity, pedestalPos);
            P028SpellTests.Cast(transmutation, player.Entity);

            // Only living item entities are counted, and the single one left must be the grimoire.
            var made = world.LoadedEntities.Values.OfType<EntityItem>().Where(e => e.Alive).ToList();
            Assert.Same(grimoire, Assert.Single(made).Itemstack.Collectible);
            Assert.InRange(made[0].Itemstack.Attributes.GetFloat("itemstack-attribute-grimoire-casttime_rm"), 1.12f, 1.87f);
            Assert.All(dropped, e => Assert.False(e.Alive));
            Assert.True(core.Inventory.Empty);
            // Worked example: the obelisk held the cost plus 5, and after paying the recipe
            // exactly 5 remain.
            Assert.Equal(5, provider.StoredEssenceCurrent);
        }

        [Fact]
        public void TransmutationCastAtAThaumicFoundryChargesItOncePerCast()
        {
            var corePos = new BlockPos(30, 4, 30);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            AddFoundryPortalBlocks(host, world);
            Station(host.Server, world, BlockStationThaumicFoundryCoreRM.NAME, "magicstationthaumicfoundry-normal-core-north", BlockEntityStationThaumicFoundryCoreRM.NAME, corePos, "{ shape: { base: 'dravolor:block/thaumicfoundry' }, textures: {} }");
            var core = (BlockEntityStationThaumicFoundryCoreRM)world.BlockAccessor.GetBlockEntity(corePos);
            var caster = host.Join("Mage").Entity;
            var transmutation = DravoLor.FullSpellDictionary["transmutation1"];
            transmutation.Range = 10;

            // The caster aims at the core without doing so from above.
            P028SpellTests.Aim(caster, corePos, fromAbove: false);
            P028SpellTests.Cast(transmutation, caster);
            // Each transmutation cast adds 2 charge, so the core goes from 0 to 2 and then to 4.
            Assert.Equal(2, core.CurrentStoredCharge);
            P028SpellTests.Cast(transmutation, caster);
            Assert.Equal(4, core.CurrentStoredCharge);
        }

        [Fact]
        public void ManaVaultSneakClickOnTheClientStoresTheCastersManaInItsLacrima()
        {
            var vaultPos = new BlockPos(50, 4, 50);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var sp = host.Join("Mage");
            sp.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            // The caster starts with 5 mana, and syncing carries this value to the client copy.
            sp.Entity.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 5);
            host.SyncWatchedAttributes();
            // The vault and a tier 1 lacrima in slot 1 are placed at the same position in both
            // worlds, so the client's click has a matching server state.
            foreach (CoreAPIBase api in new CoreAPIBase[] { host.Server, host.Client })
            {
                Station(api, api.WorldImpl, BlockStationManaVaultRM.NAME, "magicstationmanavault-north", BlockEntityStationManaVaultRM.NAME, vaultPos);
                var lacrima = api.WorldImpl.AddItem(new ItemManaLacrimaRM { Code = new AssetLocation("dravolor", "toolmanalacrima-tier1") });
                ((BlockEntityStationManaVaultRM)api.World.BlockAccessor.GetBlockEntity(vaultPos)).inventory[1].Itemstack = new ItemStack(lacrima);
            }
            var player = host.Client.WorldImpl.Player;
            // Sneaking with selection box 0 chooses the store-mana action of the client-side
            // click.
            player.Entity.Controls.Sneak = true;

            host.Client.World.BlockAccessor.GetBlock(vaultPos).OnBlockInteractStart(host.Client.World, player, new BlockSelection { Position = vaultPos, SelectionBoxIndex = 0 });

            var stored = ((BlockEntityStationManaVaultRM)host.Server.World.BlockAccessor.GetBlockEntity(vaultPos)).inventory[1].Itemstack;
            // Worked example: one mana moves into the server's lacrima, which ends at 1, while the
            // caster drops from 5 to 4.
            Assert.Equal(1, stored.Attributes.GetInt("itemstack-attribute-manalacrima-storedmana_rm"));
            Assert.Equal(4, sp.Entity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm"));
        }
}
}
