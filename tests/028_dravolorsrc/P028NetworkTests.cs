using System.Linq;
using System.Reflection;
using dravolor.src;
using dravolor.src.common.item.tool;
using dravolor.src.system;
using dravolor.src.system.effects;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    public class P028NetworkTests
    {
        const string Channel = "dravolor-networkchannel";

        [Fact]
        public void ChannelRegistersEveryPacketClassWithAHandlerOnBothSides()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var server = host.Hub.ServerChannels[Channel];
            var client = host.Hub.ClientChannels[Channel];
            var packets = typeof(NetworkHandlerRM).Assembly.GetTypes()
                .Where(t => t.Namespace == "dravolor.src.system" && t.Name.StartsWith("PC") && t.IsDefined(typeof(ProtoContractAttribute), false))
                .ToList();
            Assert.True(packets.Count >= 100);
            Assert.All(packets, t =>
            {
                Assert.Contains(t, server.MessageTypes);
                Assert.Contains(t, client.MessageTypes);
                Assert.True(server.Handlers.ContainsKey(t), t.Name + " has no server handler");
                Assert.True(client.Handlers.ContainsKey(t), t.Name + " has no client handler");
            });
            Assert.Equal(server.MessageTypes, client.MessageTypes);
        }

        [Fact]
        public void MessageSentFromTheClientReachesThePlayerThroughTheServerHandlerAndNotFromTheServer()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            RMHelpers.SendPacketPlayerMessage(host.Client.World, "p028-test-message");
            Assert.Contains(Lang.Get("dravolor:p028-test-message"), player.Messages);

            int count = player.Messages.Count;
            RMHelpers.SendPacketPlayerMessage(host.Server.World, "p028-test-message");
            Assert.Equal(count, player.Messages.Count);
        }

        [Fact]
        public void ConfigSentByTheServerIsAppliedOnTheClient()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            bool locked = !DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY;
            RMHelpers.SendPacketSyncConfigsAtLoginRustMage(host.Server.World, player, locked, 7, true);
            Assert.Equal(locked, DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY);
            Assert.Equal(7, DravoLor.config.ENTITYBEHAVIOR_MAXEXPTONEXTMAXMANALEVEL_MULTIPLIER_RUSTMAGE);
            Assert.True(DravoLor.config.ITEMSPELLSCROLL_RESTRICTEDTOMAGES);
        }

        static CurrentPattern PatternOf(ModSystemRiftWeather weather) => (CurrentPattern)typeof(ModSystemRiftWeather).GetField("curPattern", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(weather);

        [Fact]
        public void RiftWeatherIsForcedOnlyWhileCalm()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            host.Join("Mage");
            var server = PatternOf(host.Server.ModLoader.GetModSystem<ModSystemRiftWeather>());
            RMHelpers.ServerSideTriggerRiftWeatherChange(host.Server);
            Assert.Equal("low", server.Code);

            server.Code = "high";
            RMHelpers.ServerSideTriggerRiftWeatherChange(host.Server);
            Assert.Equal("high", server.Code);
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
            var me = host.Client.WorldImpl.Player.Entity;
            var effects = new StatusEffectsRM();
            // A buff the player doesn't have is neither saved at logout nor given back at login.
            RMHelpers.SendPacketToServerSyncBuffListOnLogout(me, "swiftness1", "600");
            RMHelpers.SendPacketToServerApplyAllBuffsForLogin("swiftness1", "600", me);
            Assert.False(effects.IsEffectActive(player.Entity, "swiftness1"));

            player.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "swiftness1");
            player.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "20");
            RMHelpers.SendPacketToServerApplyAllBuffsForLogin("swiftness1", "20", me);
            Assert.True(effects.IsEffectActive(player.Entity, "swiftness1"));
        }

        [Fact]
        public void KeystoneSettingsBindItToTheSenderAndLeaveAnothersKeystoneAlone()
        {
            using var host = TestHost.Start(typeof(NetworkHandlerRM), "028_dravolorsrc");
            var player = host.Join("Mage");
            var keystone = host.Server.WorldImpl.AddItem(new ItemToolKeystoneRM { Code = new AssetLocation("dravolor", "toolkeystone-gateway") });
            player.Entity.RightHandItemSlot.Itemstack = new ItemStack(keystone);
            var attributes = player.Entity.RightHandItemSlot.Itemstack.Attributes;
            void Send(string name, string uid) => RMHelpers.SendPacketItemToolKeystoneSync(host.Client.World, name, true, 1, 2, 3, 4, true, uid, uid, "Other");

            Send("Home", "uid-Other");
            Assert.Equal("Home", attributes.GetString("item-attribute-toolkeystonegateway-name_rm"));
            Assert.Equal("uid-Mage", attributes.GetString("item-attribute-toolkeystonegateway-playeruid_rm"));
            Assert.Equal("uid-Mage", attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm"));
            Assert.Equal("Mage", attributes.GetString("item-attribute-toolkeystonegateway-creatorsplayername_rm"));

            attributes.SetString("item-attribute-toolkeystonegateway-creatorsplayeruid_rm", "uid-Other");
            Send("Mine", "uid-Mage");
            Assert.Equal("Home", attributes.GetString("item-attribute-toolkeystonegateway-name_rm"));
        }
    }
}
