/*
 * Tests the VanitySlots mod running with Combat Overhaul's armour inventory, where each armour
 * slot has a vanity slot at the same index. An item in a vanity slot is drawn and used for skin
 * overlays and disabled elements in place of the armour under it. Hiding a vanity slot draws
 * nothing for that slot, and a watched attribute hides the backpack. Start swaps an ArmorInventory
 * in under the character inventory's id before the vanity inventory is fetched. Because it returns
 * a tuple, each test disposes the host with using (host).
 */
using System.Linq;
using System.Reflection;
using CombatOverhaul.Armor;
using CombatOverhaul.DamageSystems;
using CombatOverhaul.Vanity;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using PlayerModelLib;
using VanitySlots;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Xunit;

namespace Tests.P086
{
    public class P086VanitySlotsTests
    {
        /// <summary>The part started with the own client player wearing Combat Overhaul's armour inventory in place of the character inventory.</summary>
        static (GameHost, IPlayer, ArmorInventory, VanityInventory) Start()
        {
            var host = TestHost.Start(typeof(VanitySlotsModSystem), "086_VanitySlots");
            host.Join("P086");
            var player = host.Client.WorldImpl.Player;
            var armor = new ArmorInventory(GlobalConstants.characterInvClassName, player.PlayerUID, host.Client);
            // The armour inventory replaces the registered entry under the same id, so later
            // lookups of the character inventory find it.
            player.InventoryManager.Inventories[armor.InventoryID] = armor;
            return (host, player, armor, player.GetVanityInventory());
        }

        static ItemStack Stack(GameHost host, string code, string attributes = null)
        {
            var item = new Item { Code = new AssetLocation(code) };
            if (attributes != null) item.Attributes = new JsonObject(JObject.Parse(attributes));
            return new ItemStack(host.Client.WorldImpl.AddItem(item));
        }

        /// <summary>
        /// Runs one inventory tesselation pass with a fresh shape and returns the behaviour, whose
        /// gear lists hold that pass's result.
        /// </summary>
        static EntityBehaviorPlayerInventory Tesselate(IPlayer player)
        {
            var inv = player.Entity.GetBehavior<EntityBehaviorPlayerInventory>();
            Shape shape = new Shape();
            bool cloned = false;
            string[] delete = null;
            inv.OnTesselation(ref shape, "p086", ref cloned, ref delete);
            return inv;
        }

        [Fact]
        public void VanityItemIsDrawnInsteadOfTheArmourAndHiddenSlotsDrawNothing()
        {
            var (host, player, armor, vanity) = Start();
            using (host)
            {
                var helmet = Stack(host, "game:armor-head-plate");
                var hat = Stack(host, "game:hat-tricorn");
                var chest = Stack(host, "game:armor-body-plate");
                armor[0].Itemstack = helmet;
                // The hat in vanity slot 0 sits over the helmet in armour slot 0 and should be
                // drawn in its place.
                vanity[0].Itemstack = hat.Clone();
                armor[9].Itemstack = chest;
                ((VanitySlot)vanity[9]).Hide = true;
                var drawn = Tesselate(player).GearOnShape.Select(s => s.Collectible.Code.ToString()).ToList();
                Assert.DoesNotContain("game:armor-head-plate", drawn);
                Assert.DoesNotContain("game:armor-body-plate", drawn);
                // The hat must appear exactly once among the drawn gear.
                Assert.Single(drawn, "game:hat-tricorn");
            }
        }

        [Fact]
        public void VanityItemOverAnEmptyArmourSlotIsDrawnUnlessClothingIsHidden()
        {
            var (host, player, _, vanity) = Start();
            using (host)
            {
                // The index comes from the outer layer and torso zone, and the matching armour
                // slot stays empty.
                vanity[ArmorInventory.IndexFromArmorType(ArmorLayers.Outer, DamageZone.Torso)].Itemstack = Stack(host, "game:cape");
                Assert.Equal(new[] { "game:cape" }, Tesselate(player).GearOnShape.Select(s => s.Collectible.Code.ToString()));
                // With hideClothing set, even the vanity item over an empty armour slot is left
                // out.
                player.Entity.GetBehavior<EntityBehaviorPlayerInventory>().hideClothing = true;
                Assert.Empty(Tesselate(player).GearOnShape);
            }
        }

        [Fact]
        public void HiddenBackpackIsNotDrawn()
        {
            var (host, player, _, _) = Start();
            using (host)
            {
                player.InventoryManager.GetOwnInventory(GlobalConstants.backpackInvClassName)[0].Itemstack = Stack(host, "game:backpack");
                Assert.Single(Tesselate(player).GearOnShape);
                // Setting this watched attribute on the entity hides a backpack that was drawn
                // before.
                player.Entity.WatchedAttributes.SetBool("combatoverhaul:hide-backpack", true);
                Assert.Empty(Tesselate(player).GearOnShape);
            }
        }

        [Fact]
        public void SkinOverlaysUseTheVanityItem()
        {
            var (host, player, armor, vanity) = Start();
            using (host)
            {
                var skin = player.Entity.GetBehavior<EntityBehaviorExtraSkinnable>();
                // Slot 21 pairs plate boots with leather boots on top, and the skin overlay uses
                // only the vanity item.
                armor[21].Itemstack = Stack(host, "game:armor-feet-plate");
                vanity[21].Itemstack = Stack(host, "game:boots-leather");
                Shape shape = new Shape();
                bool cloned = false;
                string[] delete = null;
                skin.OnTesselation(ref shape, "p086", ref cloned, ref delete);
                Assert.Equal("game:boots-leather", skin.GearOnSkin.Single().Collectible.Code.ToString());
            }
        }

        [Fact]
        public void OtherPlayersAreSentTheVanityInventory()
        {
            using var host = TestHost.Start(typeof(VanitySlotsModSystem), "086_VanitySlots");
            var player = host.Join("P086");
            var vanity = ((IPlayer)player).GetVanityInventory();
            // The packet that other players receive for this player must list both the vanity
            // inventory and the character inventory.
            var packet = new ServerWorldPlayerData().ToPacketForOtherPlayers(player);
            Assert.Contains(vanity.InventoryID, packet.InventoryIds);
            Assert.Contains("character-" + player.PlayerUID, packet.InventoryIds);
        }

        [Fact]
        public void PlayerModelLibHidesTheVanityItemsElements()
        {
            var (host, player, armor, vanity) = Start();
            using (host)
            {
                armor[3].Itemstack = Stack(host, "game:armor-neck", "{disableElements:['neck']}");
                vanity[3].Itemstack = Stack(host, "game:scarf", "{disableElements:['scarfhidden']}");
                var skin = new PlayerSkinBehavior(player.Entity);
                // The armour inventory is passed in, yet only the scarf's element is hidden,
                // because the vanity item replaces the neck armour here.
                skin.RemoveHiddenElements(new Shape(), armor);
                Assert.Equal(new[] { "scarfhidden" }, skin.HiddenElements);
            }
        }

        [Fact]
        public void DisposeRemovesThePatches()
        {
            var (host, _, _, _) = Start();
            host.Dispose();
            var target = typeof(EntityBehaviorExtraSkinnable).GetMethod("OnTesselation");
            // After disposal "vanityslots" must no longer own a patch on OnTesselation; a method
            // with no patch info at all counts as clean of it.
            Assert.DoesNotContain("vanityslots", Harmony.GetPatchInfo(target)?.Owners ?? new System.Collections.ObjectModel.ReadOnlyCollection<string>(new string[0]));
        }
    }
}
