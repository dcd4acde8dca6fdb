/*
 * Exercises the mod's own item classes directly on a fresh server world, with each test starting
 * its own host and registering only the items or stations it uses. The tests cover a bag whose
 * storage flags depend on whether it holds anything, an obelisk that moves essence into a lacrima
 * and back over ticks, gear that soulbinds after a long sneak-hold, a transmog stone that swaps
 * the offhand staff's model, and a research journal that advances one school's understanding when
 * read. Interactions are driven by calling the held-interact start and stop methods with chosen
 * hold times instead of simulating input.
 */
using dravolor.src;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using System.Linq;
using dravolor.src.common.collectiblebehavior;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.common.item.wearable;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Xunit;

namespace Tests.P028
{
    public class P028ItemTests
    {
        /// <summary>
        /// Watched-attribute key set to true on the player before using soulbind or transmog items,
        /// so they act for a mage.
        /// </summary>
        const string MagicUnlocked = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Stack attribute key holding a lacrima's stored essence, which the obelisk reads and
        /// writes when transferring.
        /// </summary>
        const string StoredEssence = "itemstack-attribute-essencelacrima-stored_rm";

        /// <summary>
        /// The bag is registered with only the Backpack flag, yet reports General as well while
        /// empty, so it can sit in ordinary slots until something is put inside.
        /// </summary>
        [Fact]
        public void BagFitsOrdinarySlotsOnlyWhileEmpty()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var bag = world.AddItem(new ItemBagOfHoldingRM { Code = new AssetLocation("dravolor", "bagofholding-normal"), StorageFlags = EnumItemStorageFlags.Backpack });
            var stone = world.AddItem(new Item { Code = new AssetLocation("game", "stone-granite") });
            var stack = new ItemStack(bag);

            Assert.Equal(EnumItemStorageFlags.Backpack | EnumItemStorageFlags.General, bag.GetStorageFlags(stack));

            // Contents live in the backpack/slots tree on the stack; filling a single slot with 3
            // granite is enough for the bag to report Backpack alone.
            var slots = stack.Attributes.GetOrAddTreeAttribute("backpack").GetOrAddTreeAttribute("slots");
            slots["slot-0"] = new ItemstackAttribute(new ItemStack(stone, 3));
            Assert.Equal(EnumItemStorageFlags.Backpack, bag.GetStorageFlags(stack));
        }

        [Fact]
        public void ObeliskFillsAnEssenceLacrimaAndDrainsItBack()
        {
            var obeliskPos = new BlockPos(10, 4, 10);
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            // The shared station helper places the obelisk block with its block entity at
            // obeliskPos, so the cast below finds it.
            P028StationTests.Station(host.Server, world, BlockStationObeliskRM.NAME, "magicstationobelisk-north", BlockEntityStationObeliskRM.NAME, obeliskPos);
            var lacrima = world.AddItem(new ItemEssenceLacrimaRM { Code = new AssetLocation("dravolor", "toolessencelacrima-neutral") });
            var obelisk = (BlockEntityStationObeliskRM)world.BlockAccessor.GetBlockEntity(obeliskPos);
            // Starting amounts are 250 in the obelisk and 0 in the lacrima, so every unit moved
            // shows up in one of the two totals.
            obelisk.StoredEssenceCurrent = 250;
            var stack = new ItemStack(lacrima);
            stack.Attributes.SetInt(StoredEssence, 0);
            // Slot 1 of the obelisk inventory is where the lacrima is read from during transfers.
            obelisk.Inventory[1].Itemstack = stack;
            host.Join("Mage");

            // Storage mode moves essence from obelisk to lacrima; 5000 ms of ticks is long enough
            // to move all 250.
            obelisk.IsInLacrimaStorageMode = true;
            host.Tick(5000);
            Assert.Equal(0, obelisk.StoredEssenceCurrent);
            Assert.Equal(250, stack.Attributes.GetInt(StoredEssence));

            // Drain mode reverses the flow, and 1500 ms moves exactly one LacrimaTransferAmount,
            // so the obelisk holds that amount and the lacrima 250 minus it.
            obelisk.IsInLacrimaStorageMode = false;
            host.Tick(1500);
            Assert.Equal(obelisk.LacrimaTransferAmount, obelisk.StoredEssenceCurrent);
            Assert.Equal(250 - obelisk.LacrimaTransferAmount, stack.Attributes.GetInt(StoredEssence));
        }

        [Fact]
        public void HoldingSneakFiveSecondsSoulbindsTheGearToThePlayer()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var robe = new Item { Code = new AssetLocation("dravolor", "armorbody-tier1-plain") };
            // The soulbind behaviour is attached by hand, so the robe's held interactions come
            // from it alone.
            robe.CollectibleBehaviors = new CollectibleBehavior[] { new CollectibleBehaviorWearableSoulbindRM(robe) };
            world.AddItem(robe);
            var player = host.Join("Mage");
            player.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            // Sneak must be held for the interaction to be taken up at all.
            player.Entity.Controls.Sneak = true;
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(robe);
            var handling = EnumHandHandling.NotHandled;

            // Starting the hold claims the interaction with PreventDefault, which is what lets the
            // stop call below apply.
            robe.OnHeldInteractStart(slot, player.Entity, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            // Releasing after 4 s is below the five-second threshold, so no soulbound attribute is
            // written.
            robe.OnHeldInteractStop(4f, slot, player.Entity, null, null);
            Assert.False(slot.Itemstack.Attributes.HasAttribute("item-attribute-soulbound_rm"));

            // A 5.5 s hold binds the robe, setting the flag and recording this player's UID.
            robe.OnHeldInteractStart(slot, player.Entity, null, null, true, ref handling);
            robe.OnHeldInteractStop(5.5f, slot, player.Entity, null, null);
            Assert.True(slot.Itemstack.Attributes.GetBool("item-attribute-soulbound_rm"));
            Assert.Equal(player.PlayerUID, slot.Itemstack.Attributes.GetString("item-attribute-soulbound-playerid_rm"));

            // Gear bound to another player stays theirs after a full hold.
            slot.Itemstack.Attributes.SetString("item-attribute-soulbound-playerid_rm", "another-player");
            robe.OnHeldInteractStart(slot, player.Entity, null, null, true, ref handling);
            robe.OnHeldInteractStop(5.5f, slot, player.Entity, null, null);
            Assert.Equal("another-player", slot.Itemstack.Attributes.GetString("item-attribute-soulbound-playerid_rm"));
        }

        /// <summary>
        /// The stone swaps the staff's model from crude to ornate while copying durability and
        /// soulbinding onto the new stack, and is used up in the process.
        /// </summary>
        [Fact]
        public void TransmogStoneReshapesTheOffhandStaffKeepingItsBinding()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            // Staffs are registered with model and colorprimary variants so the stone can locate
            // the registered item for the target model.
            ItemToolStaffRM Staff(string model)
            {
                var staff = new ItemToolStaffRM { Code = new AssetLocation("dravolor", "toolspellcasting-" + model + "-plain"), Durability = 100 };
                staff.VariantStrict["model"] = model;
                staff.VariantStrict["colorprimary"] = "plain";
                return world.AddItem(staff);
            }
            var crude = Staff("crude");
            var ornate = Staff("ornate");
            var stone = world.AddItem(new ItemToolTransmogStoneRM { Code = new AssetLocation("dravolor", "tooltransmogstone-staff-shape") });
            var player = host.Join("Mage");
            player.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            var stoneSlot = player.Entity.RightHandItemSlot;
            stoneSlot.Itemstack = new ItemStack(stone);
            // The target model is read from this attribute on the stone's stack.
            stoneSlot.Itemstack.Attributes.SetString("itementity-watchedattribute-transmogstone-changetype_rm", "ornate");
            var staffStack = new ItemStack(crude);
            // Durability 40 and a binding to this player are set so the asserts can show they
            // survive the swap.
            staffStack.Attributes.SetInt("durability", 40);
            staffStack.Attributes.SetBool("item-attribute-soulbound_rm", true);
            staffStack.Attributes.SetString("item-attribute-soulbound-playerid_rm", player.PlayerUID);
            player.Entity.LeftHandItemSlot.Itemstack = staffStack;

            // Only the stop call is made, with a hold past five seconds; the stone acts on the
            // left-hand slot while held in the right.
            stone.OnHeldInteractStop(5.5f, stoneSlot, player.Entity, null, null);

            var result = player.Entity.LeftHandItemSlot.Itemstack;
            // Assert.Same proves the new stack uses the registered ornate instance, not a copy.
            Assert.Same(ornate, result.Collectible);
            Assert.Equal(40, result.Attributes.GetInt("durability"));
            Assert.Equal(player.PlayerUID, result.Attributes.GetString("item-attribute-soulbound-playerid_rm"));
            Assert.True(stoneSlot.Empty);
        }
            /// <summary>
            /// A 2-journal stack is used so that consuming one leaves a visible stack size of 1.
            /// </summary>
            [Fact]
        public void ReadingAnEvocationJournalAdvancesItsSchoolsUnderstandingsAndUsesItUp()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var journal = world.AddItem(new ItemResearchJournalEvocationRM { Code = new AssetLocation("dravolor", "researchjournal-evocation") });
            var player = host.Join("Scholar");
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(journal, 2);
            var understandings = player.Entity.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();
            // The first understanding listed by the journal is the one checked for progress.
            var taught = journal.Understandings.First();
            var handling = EnumHandHandling.NotHandled;

            journal.OnHeldInteractStart(slot, player.Entity, null, null, true, ref handling);
            // A 1 s read ends too early and adds no progress.
            journal.OnHeldInteractStop(1f, slot, player.Entity, null, null);
            Assert.Equal(0f, understandings.GetUnderstandingProgress(player.Entity, taught));

            // A stop at ReadSeconds counts as a full read even without a second start: progress
            // goes from 0 to 10 and the stack drops from 2 to 1.
            journal.OnHeldInteractStop(ItemResearchJournalRM.ReadSeconds, slot, player.Entity, null, null);
            Assert.Equal(10f, understandings.GetUnderstandingProgress(player.Entity, taught));
            Assert.Equal(1, slot.Itemstack.StackSize);
        }
    }
}
