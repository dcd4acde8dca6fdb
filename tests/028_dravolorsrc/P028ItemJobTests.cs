/*
 * Starts a host with the mod loaded and checks how its items and blocks behave. It covers
 * behaviours attached by code at asset finalization, tooltips that stay hidden until the player
 * has magic unlocked, handbook pages, achievements earned on pickup, and timed sneaking uses that
 * spend or transform items. The tests change two player watched attributes directly, magic
 * unlocked and the achievements list, to set up each case. When a result is read on the client,
 * host.SyncWatchedAttributes has to run first so the client sees the server's change. Hold drives
 * a whole held interaction in one call, and several tests use it with durations just under and
 * just over a threshold.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dravolor.src;
using dravolor.src.client.dialog;
using dravolor.src.common.blockbehavior;
using dravolor.src.common.collectiblebehavior;
using dravolor.src.common.item;
using dravolor.src.common.item.resource;
using dravolor.src.common.item.spell;
using dravolor.src.common.item.tool;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Xunit;

namespace Tests.P028
{
    /// <summary>028's items and the behaviours its start gives them.</summary>
    public class P028ItemJobTests
    {
        /// <summary>
        /// Both keys are player watched attributes. The first is a bool, and the second is a string
        /// array of earned achievement codes.
        /// </summary>
        const string MagicUnlocked = "entitybehavior-player-ismagicunlocked_rm";
        const string Achievements = "entitybehavior-player-magicalachievements_rm";

        /// <summary>
        /// Renders the collectible's held-item tooltip for a fresh one-item stack against the
        /// client world, so it reflects the client's view of the joined player.
        /// </summary>
        static string Info(GameHost host, CollectibleObject c)
        {
            var sb = new StringBuilder();
            c.GetHeldItemInfo(new DummySlot(new ItemStack(c)), sb, host.Client.World, false);
            return sb.ToString();
        }

        /// <summary>A sneaking use held for the given seconds: start, one step, stop.</summary>
        static void Hold(CollectibleObject c, ItemSlot slot, EntityAgent by, float seconds, BlockSelection sel = null)
        {
            by.Controls.Sneak = true;
            // The start call may change this flag, but Hold ignores it and always goes on to step
            // and stop with the same duration.
            var handling = EnumHandHandling.NotHandled;
            c.OnHeldInteractStart(slot, by, sel, null, true, ref handling);
            c.OnHeldInteractStep(seconds, slot, by, sel, null);
            c.OnHeldInteractStop(seconds, slot, by, sel, null);
        }

        [Fact]
        public void AssetsFinalizeGivesItemsAndBlocksTheirBehavioursByCode()
        {
            Item scroll = null, tablet = null, stick = null;
            Block barrel = null, enchanted = null, leaves = null;
            // The collectibles are registered in the startup callback so they exist before asset
            // finalization, which is when behaviours are attached by code.
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc", h =>
            {
                var w = h.Server.WorldImpl;
                scroll = w.AddItem(new Item { Code = new AssetLocation("dravolor:runicscroll-tier1") });
                tablet = w.AddItem(new Item { Code = new AssetLocation("dravolor:astralith-tooltablet") });
                stick = w.AddItem(new Item { Code = new AssetLocation("game:stick") });
                barrel = w.AddBlock(new Block { Code = new AssetLocation("game:barrel") });
                enchanted = w.AddBlock(new Block { Code = new AssetLocation("dravolor:enchantedstone-plain") });
                leaves = w.AddBlock(new Block { Code = new AssetLocation("game:leaves-placed-oak") });
            });
            // A runic scroll gets both the handbook info and the catalyst behaviour, the tool
            // tablet does not get the catalyst behaviour, and a vanilla stick gets only mana
            // infusion.
            Assert.True(scroll.HasBehavior<CollectibleBehaviorHandbookExtraInfoRM>());
            Assert.True(scroll.HasBehavior<CollectibleBehaviorCatalystRM>());
            Assert.False(tablet.HasBehavior<CollectibleBehaviorCatalystRM>());
            Assert.True(stick.HasBehavior<CollectibleBehaviorManaInfusionRM>());
            Assert.False(stick.HasBehavior<CollectibleBehaviorHandbookExtraInfoRM>());
            Assert.True(barrel.HasBehavior<CollectibleBehaviorRecoverManaRM>());
            Assert.Contains(enchanted.BlockBehaviors, b => b is BlockBehaviorMeditationInsightRM);

            // A transmutable block says so only to a player who knows magic.
            var pos = new BlockPos(512003, 120, 512000);
            // The leaves are placed in the world because GetPlacedBlockInfo reads the block at a
            // position.
            host.Server.WorldImpl.BlockAccessor.SetBlock(leaves.BlockId, pos);
            var player = host.Join("Mage");
            Assert.DoesNotContain("transmutable", leaves.GetPlacedBlockInfo(host.Server.World, pos, player));
            // Here the attribute is read on the server side, so no sync is needed before the
            // second check.
            player.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            Assert.Contains("dravolor:blockinfo-transmutable", leaves.GetPlacedBlockInfo(host.Server.World, pos, player));
        }

        [Fact]
        public void ItemTextsStayHiddenUntilMagicIsUnlocked()
        {
            Item scroll = null;
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc",
                h => scroll = h.Client.WorldImpl.AddItem(new ItemRunicScrollRM { Code = new AssetLocation("dravolor:runicscroll-tier1") }));
            var world = host.Client.WorldImpl;
            var binding = world.AddItem(new ItemToolScrollOfBindingRM { Code = new AssetLocation("dravolor:scrollofbinding-normal") });
            var memory = world.AddItem(new ItemCrystallizedMemoriesRM { Code = new AssetLocation("dravolor:crystallizedmemories") });
            var tea = world.AddItem(new ItemRiftbloomTeaRM { Code = new AssetLocation("dravolor:riftbloomtea-normal") });
            var sp = host.Join("Mage");

            foreach (var item in new Item[] { binding, scroll })
                Assert.Contains("dravolor:msg-world-thisisbeyondyourcomprehension", Info(host, item));
            // Before unlock, the memory's tooltip carries no text mentioning itself, and the
            // scroll shows no catalyst line.
            Assert.DoesNotContain("crystallizedmemories", Info(host, memory));
            Assert.DoesNotContain("catalyst", Info(host, scroll));
            // The tea's tooltip is shown whether or not magic is unlocked.
            Assert.Contains("dravolor:tooltip-item-riftbloomtea-1", Info(host, tea));

            sp.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            // Info reads the client world, so the server-side flag must be synced before the
            // unlocked texts can appear.
            host.SyncWatchedAttributes();
            Assert.Contains("dravolor:tooltip-item-scrollofbinding-1", Info(host, binding));
            Assert.Contains("dravolor:tooltip-item-crystallizedmemories-1", Info(host, memory));
            Assert.Contains("dravolor:tooltip-item-runicscroll-tier1-1", Info(host, scroll));
            Assert.Contains("dravolor:collectibleinfo-catalyst", Info(host, scroll));
        }

        [Fact]
        public void HandbookPageNamesTheTabletThatMakesTheItem()
        {
            Item made = null, unmade = null;
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc", h =>
            {
                made = h.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("dravolor:runicscroll-tier1") });
                unmade = h.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("dravolor:runicscroll-tier2") });
                // Registering this tablet is what gives tier1 a maker; tier2 has no matching
                // tablet.
                h.Client.WorldImpl.AddItem(new Item { Code = new AssetLocation("dravolor:tooltabletflint-runicscrolltier1") });
            });
            List<RichTextComponentBase> Page(Item item)
            {
                var components = new List<RichTextComponentBase>();
                // Single requires exactly one handbook behaviour on the item. The filter passed in
                // accepts every code.
                item.CollectibleBehaviors.OfType<CollectibleBehaviorHandbookExtraInfoRM>().Single()
                    .OnHandbookPageComposed(components, new DummySlot(new ItemStack(item)), host.Client, new ItemStack[0], code => true);
                return components;
            }
            Assert.NotEmpty(Page(made));
            // Without a tablet that makes it, the behaviour adds no components at all.
            Assert.Empty(Page(unmade));
        }

        [Fact]
        public void PickingUpRunicScrollsEarnsTheirTierAchievementsInOrder()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            Item Scroll(int tier) => world.AddItem(new ItemRunicScrollRM { Code = new AssetLocation("dravolor:runicscroll-tier" + tier) });
            var (tier1, tier2) = (Scroll(1), Scroll(2));
            var player = host.Join("Mage");
            // The list is seeded with the unlock-magic achievement only. The player is also set
            // sneaking before any scroll is dropped at their feet.
            player.Entity.WatchedAttributes.SetStringArray(Achievements, new[] { "achievementunlockmagic" });
            player.Entity.Controls.Sneak = true;

            // The second tier's achievement waits for the first's.
            world.SpawnItemEntity(new ItemStack(tier2), player.Entity.ServerPos.XYZ);
            host.Tick(1500);
            // Picking up tier2 alone leaves the list unchanged, because its achievement needs
            // tier1's first.
            Assert.Equal(new[] { "achievementunlockmagic" }, player.Entity.WatchedAttributes.GetStringArray(Achievements));

            world.SpawnItemEntity(new ItemStack(tier1), player.Entity.ServerPos.XYZ);
            world.SpawnItemEntity(new ItemStack(tier2), player.Entity.ServerPos.XYZ);
            host.Tick(1500);
            // With both scrolls dropped together, the achievements are appended in tier order
            // after the existing entry.
            Assert.Equal(new[] { "achievementunlockmagic", "achievementrunicscroll1", "achievementrunicscroll2" }, player.Entity.WatchedAttributes.GetStringArray(Achievements));
        }

        [Fact]
        public void CrystallizedMemoryHeldFiveSecondsGivesExperienceAndIsUsedUp()
        {
            // The key names a float for the experience gathered towards the next max-mana level.
            // Starting at 1 makes any gain show up as a value above 1.
            const string Exp = "entitybehavior-resource-currentexptonextmaxmanalevel_rm";
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var memory = host.Server.WorldImpl.AddItem(new ItemCrystallizedMemoriesRM { Code = new AssetLocation("dravolor:crystallizedmemories") });
            var player = host.Join("Mage").Entity;
            player.WatchedAttributes.SetBool(MagicUnlocked, true);
            player.WatchedAttributes.SetFloat(Exp, 1f);
            player.RightHandItemSlot.Itemstack = new ItemStack(memory, 2);

            // A 3-second hold stays under the five-second threshold, so nothing changes. At 5.5
            // seconds experience rises and the stack of 2 drops to 1.
            Hold(memory, player.RightHandItemSlot, player, 3f);
            Assert.Equal(1f, player.WatchedAttributes.GetFloat(Exp));
            Hold(memory, player.RightHandItemSlot, player, 5.5f);
            Assert.True(player.WatchedAttributes.GetFloat(Exp) > 1f);
            Assert.Equal(1, player.RightHandItemSlot.StackSize);
        }

        [Fact]
        public void EssenceCoreBecomesTheAttunementCoreOfTheSchoolChosenInItsWindow()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var sp = host.Join("Mage");
            var me = host.Client.WorldImpl.Player.Entity;
            // Client and server get separate instances sharing one code, because the window opens
            // on the client and the conversion happens on the server.
            var clientCore = host.Client.WorldImpl.AddItem(new ItemEssenceCoreRM { Code = new AssetLocation("dravolor:essencecore-light") });
            var serverCore = host.Server.WorldImpl.AddItem(new ItemEssenceCoreRM { Code = clientCore.Code });
            var attunement = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("dravolor:attunementcore-basic-conjuration") });
            sp.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            // The client entity has to see magic unlocked, or the core's window would not open.
            host.SyncWatchedAttributes();
            me.RightHandItemSlot = new DummySlot(new ItemStack(clientCore));
            sp.Entity.RightHandItemSlot = new DummySlot(new ItemStack(serverCore));

            var handling = EnumHandHandling.NotHandled;
            clientCore.OnHeldInteractStart(me.RightHandItemSlot, me, null, null, true, ref handling);
            // The window's composer is found by its key, and its "duration" dropdown is the school
            // picker.
            var composer = host.Client.GuiImpl.OpenedGuis.OfType<GuiDialogEssenceCoreRM>().Single().Composers["guidialog-namechange-main_rm"];
            ((GuiElementDropDown)composer.GetElement("duration")).Select(1);
            Assert.True(composer.Elements.OfType<GuiElementTextButton>().Single().Click());
            // Ticking after the click lets the client's choice reach the server before the
            // server-side hold.
            host.Tick(50);

            // Only the server-side hold performs the conversion, and it replaces the slot's stack
            // with the attunement core.
            Hold(serverCore, sp.Entity.RightHandItemSlot, sp.Entity, 5.5f);
            Assert.Same(attunement, sp.Entity.RightHandItemSlot.Itemstack.Collectible);
        }

        [Fact]
        public void AdminToolUnlocksMagicOnlyInAnAdminsHand()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var tool = host.Server.WorldImpl.AddItem(new ItemToolAdminRM { Code = new AssetLocation("dravolor:admintool-unlockmagic") });
            // The same tool is held for one second by a regular player and then by the host's
            // admin. Only the admin ends up with magic unlocked.
            foreach (var (name, unlocks) in new[] { ("Mage", false), (host.AdminName, true) })
            {
                var player = host.Join(name).Entity;
                Hold(tool, new DummySlot(new ItemStack(tool)), player, 1f);
                Assert.Equal(unlocks, player.WatchedAttributes.GetBool(MagicUnlocked));
            }
        }

        [Fact]
        public void AnimusSoulHeldBesideARiftIsChargedAndTheRiftCloses()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            var spawner = world.AddItem(new ItemToolAdminRM { Code = new AssetLocation("dravolor:admintool-riftspawner") });
            ItemAnimusSoulRM Soul(string type)
            {
                var soul = new ItemAnimusSoulRM { Code = new AssetLocation("dravolor:animussoul-" + type) };
                // The type variant is set explicitly so the item has its "type" variant value, not
                // just a code.
                soul.VariantStrict["type"] = type;
                return world.AddItem(soul);
            }
            var (normal, charged) = (Soul("normal"), Soul("charged"));
            var rifts = host.Server.ModLoader.GetModSystem<Vintagestory.GameContent.ModSystemRifts>();
            var admin = host.Join(host.AdminName).Entity;
            admin.WatchedAttributes.SetBool(MagicUnlocked, true);
            var slot = new DummySlot(new ItemStack(normal));

            // With no rift present, a full 5.5-second hold leaves the soul uncharged.
            Hold(normal, slot, admin, 5.5f);
            Assert.Same(normal, slot.Itemstack.Collectible);

            // The rift-spawner admin tool creates exactly one server rift, which the next hold
            // uses up.
            Hold(spawner, new DummySlot(new ItemStack(spawner)), admin, 1f);
            Assert.Single(rifts.ServerRifts);
            Hold(normal, slot, admin, 5.5f);
            // Charging swaps the slot's collectible to the charged soul and removes the rift it
            // used.
            Assert.Same(charged, slot.Itemstack.Collectible);
            Assert.Empty(rifts.ServerRifts);
        }

        [Fact]
        public void RemoveMagicToolHeldTenSecondsTakesMagicAndManaAway()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var tool = host.Server.WorldImpl.AddItem(new ItemToolRemoveMagicRM { Code = new AssetLocation("dravolor:toolremovemagic") });
            var player = host.Join("Mage").Entity;
            player.WatchedAttributes.SetBool(MagicUnlocked, true);
            player.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 50);
            var slot = new DummySlot(new ItemStack(tool));

            // Six seconds is not enough. At 10.5 seconds the tool clears the unlock flag and sets
            // current mana from 50 to 0.
            Hold(tool, slot, player, 6f);
            Assert.True(player.WatchedAttributes.GetBool(MagicUnlocked));
            Hold(tool, slot, player, 10.5f);
            Assert.False(player.WatchedAttributes.GetBool(MagicUnlocked));
            Assert.Equal(0, player.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm"));
        }

        [Fact]
        public void MagicChalkDrawsTheSigilOfItsModeOnTheClickedBlock()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            var world = host.Server.WorldImpl;
            // The chalk draws the rune block (mode 0) and the chalk sigils of the rituals (modes 1-18).
            world.AddBlock(new Block { Code = new AssetLocation("dravolor:magicruneblock-normal") });
            // The order of these 18 names matches tool modes 1 to 18, so mode n draws sigils[n -
            // 1].
            var sigils = ("ritualofdecay ritualofworldessence ritualofpurification ritualofcorruption ritualofrunicpower1 ritualofrunicpower2 ritualofrunicpower3 minorritualofcreation "
                + "minorritualofdestruction minorritualofbalance ritualofelementalinfusion ritualoftherust ritualofpyrolysis ritualoforebringer spellritualofwarding spellritualofgrace "
                + "spellritualofresonance ritualofbinding").Split(' ').Select(r => world.AddBlock(new Block { Code = new AssetLocation("dravolor:ritualsigil-chalk-" + r + "-north") })).ToList();
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });
            // A durability of 50 lets one drawing be counted as a drop to 49.
            var chalk = world.AddItem(new ItemMagicChalkRM { Code = new AssetLocation("dravolor:magicchalk-normal"), Durability = 50 });
            var player = host.Join("Mage");
            var pos = new BlockPos(512002, 119, 512000);
            world.BlockAccessor.SetBlock(stone.BlockId, pos);
            var slot = player.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(chalk);
            // The hit is on the granite's top face, so the sigil goes into the block above pos.
            var sel = new BlockSelection { Position = pos.Copy(), Face = BlockFacing.UP, Block = stone, HitPosition = new Vec3d(0.5, 1, 0.5) };
            // Mode 1 selects the first ritual sigil, ritualofdecay.
            chalk.SetToolMode(slot, player, sel, 1);
            var handling = EnumHandHandling.NotHandled;

            chalk.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            // Without magic unlocked, the cell above stays air (block id 0) and the chalk keeps
            // its durability.
            Assert.Equal(0, world.BlockAccessor.GetBlock(pos.UpCopy()).BlockId);

            player.Entity.WatchedAttributes.SetBool(MagicUnlocked, true);
            chalk.OnHeldInteractStart(slot, player.Entity, sel, null, true, ref handling);
            // Once unlocked, the same click draws sigils[0] above the stone and costs one point of
            // durability.
            Assert.Same(sigils[0], world.BlockAccessor.GetBlock(pos.UpCopy()));
            Assert.Equal(49, chalk.GetRemainingDurability(slot.Itemstack));
        }
    }
}
