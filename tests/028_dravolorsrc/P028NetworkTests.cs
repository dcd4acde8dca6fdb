/*
 * Checks the mod's network channel with NetworkHandlerRM loaded, sending packets through the
 * RMHelpers senders and observing the server or client state they change. The first class covers
 * channel registration, chat messages, config sync, rift weather and the server-side checks on
 * block-change and ground-storage requests: sender side, block code, held item, reach and the
 * target's current block. The second class covers buff and keystone packets that a client sends
 * about its own state, which the server checks against what it holds. The Far position lies 39
 * blocks east of the near positions and is expected to be out of reach.
 */
using System.Linq;
using System.Reflection;
using dravolor.src;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using dravolor.src.system.effects;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    public class P028NetworkTests
    {
        /// <summary>
        /// Channel name looked up on both the server and client sides of the test hub.
        /// </summary>
        const string Channel = "dravolor-networkchannel";

        [Fact]
        public void ChannelRegistersEveryPacketClassWithAHandlerOnBothSides()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var server = host.Hub.ServerChannels[Channel];
            var client = host.Hub.ClientChannels[Channel];
            // Packet classes are found by reflection: namespace dravolor.src.system, a name
            // starting with PC, and ProtoContract declared on the type itself.
            var packets = typeof(NetworkHandlerRM).Assembly.GetTypes()
                .Where(t => t.Namespace == "dravolor.src.system" && t.Name.StartsWith("PC") && t.IsDefined(typeof(ProtoContractAttribute), false))
                .ToList();
            // The minimum of 100 keeps the test from passing with no checks if the filter stops
            // matching.
            Assert.True(packets.Count >= 100);
            Assert.All(packets, t =>
            {
                Assert.Contains(t, server.MessageTypes);
                Assert.Contains(t, client.MessageTypes);
                Assert.True(server.Handlers.ContainsKey(t), t.Name + " has no server handler");
                Assert.True(client.Handlers.ContainsKey(t), t.Name + " has no client handler");
            });
            // Assert.Equal compares the two lists element by element, so both sides must register
            // the same types in the same order.
            Assert.Equal(server.MessageTypes, client.MessageTypes);
        }

        [Fact]
        public void MessageSentFromTheClientReachesThePlayerThroughTheServerHandlerAndNotFromTheServer()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            // Sent from the client world, the message reaches the server handler and arrives in
            // the player's messages as the translated dravolor-domain key.
            RMHelpers.SendPacketPlayerMessage(host.Client.World, "p028-test-message");
            Assert.Contains(Lang.Get("dravolor:p028-test-message"), player.Messages);

            int count = player.Messages.Count;
            // The same call from the server world adds no message, so the count stays the same.
            RMHelpers.SendPacketPlayerMessage(host.Server.World, "p028-test-message");
            Assert.Equal(count, player.Messages.Count);
        }

        [Fact]
        public void ConfigSentByTheServerIsAppliedOnTheClient()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            // The current value is inverted so the assert can only pass if the sync actually wrote
            // the field.
            bool locked = !DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY;
            RMHelpers.SendPacketSyncConfigsAtLoginRustMage(host.Server.World, player, locked, 7, true);
            Assert.Equal(locked, DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY);
            Assert.Equal(7, DravoLor.config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE);
            Assert.True(DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES);
        }

        /// <summary>
        /// Reads the private curPattern field by reflection, so renaming that field breaks these
        /// tests.
        /// </summary>
        static CurrentPattern PatternOf(ModSystemRiftWeather weather) => (CurrentPattern)typeof(ModSystemRiftWeather).GetField("curPattern", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(weather);

        [Fact]
        public void RiftWeatherIsForcedOnlyWhileCalm()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            host.Join("Mage");
            var server = PatternOf(host.Server.ModLoader.GetModSystem<ModSystemRiftWeather>());
            // The first trigger sets the pattern code to low.
            RMHelpers.ServerSideTriggerRiftWeatherChange(host.Server);
            Assert.Equal("low", server.Code);

            // Once the pattern is high, a trigger leaves it unchanged.
            server.Code = "high";
            RMHelpers.ServerSideTriggerRiftWeatherChange(host.Server);
            Assert.Equal("high", server.Code);
        }

        static readonly BlockPos Far = new BlockPos(512040, 120, 512000);

        [Fact]
        public void BlockChangeRequestsMakeOnlyTheBlockOfTheirUseWithinReach()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            var world = host.Server.WorldImpl;
            var accessor = host.Server.World.BlockAccessor;
            // Plain blocks are registered by code so the handlers can resolve the codes sent in
            // packets; empty positions read as block id 0.
            Block Add(string code) => world.AddBlock(new Block { Code = new AssetLocation(code) });
            var granite = Add("game:rock-granite");
            var portal = Add("dravolor:spellsummonportal-unstable");
            var unlit = Add("dravolor:manatorch-copper-unlit-oak");
            var lit = Add("dravolor:manatorch-copper-lit-oak");
            var torch = Add("game:torch-basic-lit-up");
            BlockPos near = new BlockPos(512001, 120, 512000), torchPos = near.EastCopy(), stone = near.SouthCopy(), basic = near.NorthCopy();

            // Granite is refused even within reach, and the portal is refused at Far; only the
            // portal code within reach is placed.
            RMHelpers.SendPacketSpellSummonPortalBlockChange(host.Client.World, "game:", "rock-granite", near.X, near.Y, near.Z);
            RMHelpers.SendPacketSpellSummonPortalBlockChange(host.Client.World, "dravolor:", "spellsummonportal-unstable", Far.X, Far.Y, Far.Z);
            Assert.Equal(0, accessor.GetBlock(near).BlockId);
            Assert.Equal(0, accessor.GetBlock(Far).BlockId);
            RMHelpers.SendPacketSpellSummonPortalBlockChange(host.Client.World, "dravolor:", "spellsummonportal-unstable", near.X, near.Y, near.Z);
            Assert.Same(portal, accessor.GetBlock(near));

            accessor.SetBlock(unlit.BlockId, torchPos);
            accessor.SetBlock(unlit.BlockId, Far);
            // A transient-state refresh is refused for a code other than the lit manatorch and for
            // Far; only the lit manatorch within reach replaces the unlit one.
            RMHelpers.SendPacketRefreshblockTransientState(host.Client.World, "game:", "rock-granite", torchPos.X, torchPos.Y, torchPos.Z, 48);
            RMHelpers.SendPacketRefreshblockTransientState(host.Client.World, "dravolor:", "manatorch-copper-lit-oak", Far.X, Far.Y, Far.Z, 48);
            Assert.Same(unlit, accessor.GetBlock(torchPos));
            Assert.Same(unlit, accessor.GetBlock(Far));
            RMHelpers.SendPacketRefreshblockTransientState(host.Client.World, "dravolor:", "manatorch-copper-lit-oak", torchPos.X, torchPos.Y, torchPos.Z, 48);
            Assert.Same(lit, accessor.GetBlock(torchPos));

            // Rusty dust held in hand turns a lit basic torch into air, and nothing else.
            var dust = world.AddItem(new dravolor.src.common.item.resource.ItemRustyDustRM { Code = new AssetLocation("dravolor:rustydust") });
            accessor.SetBlock(granite.BlockId, stone);
            accessor.SetBlock(torch.BlockId, basic);
            accessor.SetBlock(torch.BlockId, Far);
            // With no rusty dust in hand, the lit basic torch is left alone.
            RMHelpers.SendPacketItemUseBlockChangeAndItemstackSpawn(host.Client.World, "game", "air", basic.X, basic.Y, basic.Z);
            Assert.Same(torch, accessor.GetBlock(basic));
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(dust, 5);
            // With dust in hand, granite is refused as a target and Far is out of reach.
            RMHelpers.SendPacketItemUseBlockChangeAndItemstackSpawn(host.Client.World, "game", "air", stone.X, stone.Y, stone.Z);
            RMHelpers.SendPacketItemUseBlockChangeAndItemstackSpawn(host.Client.World, "game", "air", Far.X, Far.Y, Far.Z);
            Assert.Same(granite, accessor.GetBlock(stone));
            Assert.Same(torch, accessor.GetBlock(Far));
            // The lit basic torch within reach becomes air and one dust is used, taking the stack
            // from 5 to 4.
            RMHelpers.SendPacketItemUseBlockChangeAndItemstackSpawn(host.Client.World, "game", "air", basic.X, basic.Y, basic.Z);
            Assert.Equal(0, accessor.GetBlock(basic).BlockId);
            Assert.Equal(4, player.InventoryManager.ActiveHotbarSlot.StackSize);
        }

        [Fact]
        public void GroundStorageSwapDropsTheStoredCipherWithTheNewSchool()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            var world = host.Server.WorldImpl;
            // The ground storage entity class is registered so the pile block gets a
            // BlockEntityGroundStorage.
            host.Server.RegisterBlockEntityClass("GroundStorage", typeof(BlockEntityGroundStorage));
            var pile = world.AddBlock(new Block { Code = new AssetLocation("game:groundstorage"), EntityClass = "GroundStorage" });
            Item Cipher(string school) => world.AddItem(new Item { Code = new AssetLocation("dravolor:spellcipherempty-tier2-" + school), VariantStrict = { ["tier"] = "tier2", ["school"] = school } });
            var blank = Cipher("none");
            var evocation = Cipher("evocation");
            // The fragment is registered so the first request's code resolves; that swap is
            // refused and the pile stays.
            world.AddItem(new Item { Code = new AssetLocation("dravolor:primordialfragment") });
            // Chalk with durability 10 is already in the active slot before both swap requests, so
            // the refused swap and the accepted one differ only in the item code.
            player.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(world.AddItem(new Item { Code = new AssetLocation("dravolor:magicchalk"), Durability = 10 }));
            var at = new BlockPos(512001, 120, 512000);
            host.Server.World.BlockAccessor.SetBlock(pile.BlockId, at);
            ((BlockEntityGroundStorage)host.Server.World.BlockAccessor.GetBlockEntity(at)).Inventory[0].Itemstack = new ItemStack(blank);

            RMHelpers.SendPacketSwapInventoryInGroundStorageBlockEntity(host.Client.World, "dravolor", "primordialfragment", 0, at.X, at.Y, at.Z);
            Assert.Same(pile, host.Server.World.BlockAccessor.GetBlock(at));
            // The swap with the evocation cipher removes the pile and drops the cipher, not the
            // blank that was stored.
            RMHelpers.SendPacketSwapInventoryInGroundStorageBlockEntity(host.Client.World, "dravolor", "spellcipherempty-tier2-evocation", 0, at.X, at.Y, at.Z);
            Assert.Equal(0, host.Server.World.BlockAccessor.GetBlock(at).BlockId);
            // Comparing against a one-element array also proves that exactly one item entity was
            // spawned.
            Assert.Equal(new CollectibleObject[] { evocation }, world.LoadedEntities.Values.OfType<EntityItem>().Select(e => e.Itemstack.Collectible));
        }
    }

    /// <summary>What the player's own client sends about its buffs and keystone, checked against the server's state.</summary>
    public class P028PlayerStatePacketTests
    {
        [Fact]
        public void LoginAndLogoutBuffPacketsGoByTheBuffsTheServerHolds()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            // The client-side player entity is what the senders take as the source of the packets.
            var me = host.Client.WorldImpl.Player.Entity;
            // A separate StatusEffectsRM is created here only to query whether an effect is
            // active.
            var effects = new StatusEffectsRM();
            // A buff the player doesn't have is neither saved at logout nor given back at login.
            RMHelpers.SendPacketToServerSyncBuffListOnLogout(me, "swiftness1", "600");
            RMHelpers.SendPacketToServerApplyAllBuffsForLogin("swiftness1", "600", me);
            Assert.False(effects.IsEffectActive(player.Entity, "swiftness1"));

            // The server's watched attributes record swiftness1 with duration 20 as the last
            // logout list, so a login packet that matches this pair applies the buff.
            player.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "swiftness1");
            player.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "20");
            RMHelpers.SendPacketToServerApplyAllBuffsForLogin("swiftness1", "20", me);
            Assert.True(effects.IsEffectActive(player.Entity, "swiftness1"));
        }

        /// <summary>
        /// The keystone is written with the sender's own UID and name, whatever the packet claims,
        /// and a keystone whose creator is someone else is not changed.
        /// </summary>
        [Fact]
        public void KeystoneSettingsBindItToTheSenderAndLeaveAnothersKeystoneAlone()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            var keystone = host.Server.WorldImpl.AddItem(new ItemToolKeystoneRM { Code = new AssetLocation("dravolor", "toolkeystone-gateway") });
            player.Entity.RightHandItemSlot.Itemstack = new ItemStack(keystone);
            var attributes = player.Entity.RightHandItemSlot.Itemstack.Attributes;
            // Both UID arguments carry the claimed uid and the creator name is always Other, so
            // the asserts show which values the server overrides.
            void Send(string name, string uid) => RMHelpers.SendPacketItemToolKeystoneSync(host.Client.World, name, true, 1, 2, 3, 4, true, uid, uid, "Other");

            // Although the packet claims uid-Other and Other, the stored UIDs become uid-Mage and
            // the creator name becomes Mage.
            Send("Home", "uid-Other");
            Assert.Equal("Home", attributes.GetString("item-attribute-toolkeystonegateway-name_rm"));
            Assert.Equal("uid-Mage", attributes.GetString("item-attribute-toolkeystonegateway-playeruid_rm"));
            Assert.Equal("uid-Mage", attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm"));
            Assert.Equal("Mage", attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayername_rm"));

            // Once the creator is another UID, a rename to Mine is refused and the name stays
            // Home.
            attributes.SetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm", "uid-Other");
            Send("Mine", "uid-Mage");
            Assert.Equal("Home", attributes.GetString("item-attribute-toolkeystonegateway-name_rm"));
        }
    }
}
