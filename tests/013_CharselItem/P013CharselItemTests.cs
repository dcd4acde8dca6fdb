/*
 * Exercises two items that the charsel item mod registers, on both sides of a test host. NewItem
 * builds an item from a class the mod registered and adds it to the client or server world, so a
 * test can call item hooks directly on either side. The token tests observe its effect through a
 * stub "player" chat command and the server console. The volnya tests check role transfer between
 * players, the owner and prevOwner attributes on the itemstack, the held item info, and the chat
 * hints on the client.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CharselItem;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Common;
using Xunit;

namespace Tests.P013
{
    public class P013CharselItemTests
    {
        const string Part = "013_CharselItem";

        static GameHost Start() => TestHost.Start(typeof(CharselItemModSystem), Part);

        /// <summary>Creates the item of a class the part registered, loaded on one side.</summary>
        static Item NewItem(CoreAPIBase api, string className)
        {
            // The class name must start with "charselitem."; that prefix is cut off to form the
            // item path, so "charselitem.volnya" gets the code charselitem:volnya.
            var item = (Item)Activator.CreateInstance(api.Registered.GetItemClass(className));
            item.Code = new AssetLocation("charselitem", className.Substring("charselitem.".Length));
            return api.WorldImpl.AddItem(item);
        }

        /// <summary>
        /// Finds the role by code in the server config's role list and casts it for SetRole.
        /// </summary>
        static void SetRole(GameHost host, ServerPlayer player, string code)
            => player.Data.SetRole((PlayerRole)host.Server.ServerImpl.ConfigImpl.Roles.Find(r => r.Code == code));

        [Fact]
        public void UsingTheTokenRunsAllowCharselOnceAndConsumesOne()
        {
            using var host = Start();
            var injected = new List<string>();
            // Registers a stub "player" command that records its raw arguments, so the command the
            // mod issues on the server is captured instead of run.
            host.Server.ChatCommands.Create("player").HandleWith(args => { injected.Add(args.RawArgs.ToString()); return TextCommandResult.Success(); });
            var vasya = host.Join("Vasya");
            // The server slot holds two tokens so the test can see exactly one consumed. The
            // client gets its own item instance because each side has its own world.
            vasya.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(NewItem(host.Server, "charselitem.charseltoken"), 2);
            var clientToken = NewItem(host.Client, "charselitem.charseltoken");
            var clientEntity = host.Client.WorldImpl.Player.Entity;

            var handling = EnumHandHandling.NotHandled;
            // Using the token on the client is expected to run "<name> allowcharselonce" once
            // through the player command, leave one token, and message the player.
            clientToken.OnHeldInteractStart(clientEntity.RightHandItemSlot, clientEntity, null, null, true, ref handling);

            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            Assert.Equal(new[] { "Vasya allowcharselonce" }, injected);
            Assert.Equal(1, vasya.InventoryManager.ActiveHotbarSlot.StackSize);
            Assert.Contains("Теперь вам доступна команда .charsel", vasya.Messages);
        }

        [Fact]
        public void ThePacketWithoutATokenInHandDoesNothing()
        {
            using var host = Start();
            host.Join("Vasya");
            // A packet sent while the player holds no token is expected to write nothing to the
            // server console.
            host.Client.NetworkImpl.GetChannel(CharselItemModSystem.ChannelName).SendPacket(new CharselPacket { PlayerUid = "uid-Vasya" });
            Assert.Empty(host.Server.ConsoleLines);
        }

        [Fact]
        public void HoldingTheVolnyaThreeSecondsMovesRoleVolToTheNewOwner()
        {
            using var host = Start();
            // Adds a "vol" role with privilege level 0; as the later tests show, the config has no
            // such role without this line.
            host.Server.ServerImpl.ConfigImpl.Roles.Add(new PlayerRole { Code = "vol", Name = "Вольный", PrivilegeLevel = 0 });
            var old = host.Join("Old");
            SetRole(host, old, "vol");
            var fresh = host.Join("New");
            var volnya = NewItem(host.Server, "charselitem.volnya");
            var slot = fresh.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(volnya);
            slot.Itemstack.Attributes["owner"] = new StringAttribute("Old");

            // Holding under 3 seconds keeps the interaction going (2.9 returns true), and at 3 it
            // ends. The stop call at 3 seconds is what does the transfer.
            Assert.True(volnya.OnHeldInteractStep(2.9f, slot, fresh.Entity, null, null));
            Assert.False(volnya.OnHeldInteractStep(3f, slot, fresh.Entity, null, null));
            volnya.OnHeldInteractStop(3f, slot, fresh.Entity, null, null);

            // The new holder gets "vol", the previous owner drops to "suplayer", and the stack
            // records both names.
            Assert.Equal("vol", fresh.RoleCode);
            Assert.Equal("suplayer", old.RoleCode);
            Assert.Equal("New", slot.Itemstack.Attributes.GetString("owner"));
            Assert.Equal("Old", slot.Itemstack.Attributes.GetString("prevOwner"));

            var info = new StringBuilder();
            volnya.GetHeldItemInfo(slot, info, host.Server.World, false);
            // Both names are expected inside font tags in the held item info.
            Assert.Contains(">New</font>", info.ToString());
            Assert.Contains(">Old</font>", info.ToString());
        }

        [Fact]
        public void AShortHoldOrAHigherRoleKeepsTheRoleAndAMissingVolRoleKeepsTheOwner()
        {
            using var host = Start();
            var admin = host.Join("Boss", "admin");
            var volnya = NewItem(host.Server, "charselitem.volnya");
            var slot = admin.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(volnya);

            // No "vol" role in the config: an error to the player, no owner written.
            volnya.OnHeldInteractStop(3f, slot, admin.Entity, null, null);
            Assert.Contains("Роль вольный для выдачи не найдена", admin.Messages);
            Assert.Null(slot.Itemstack.Attributes.GetString("owner"));

            host.Server.ServerImpl.ConfigImpl.Roles.Add(new PlayerRole { Code = "vol", Name = "Вольный", PrivilegeLevel = 0 });
            // A 2.5-second stop is too short to act, even with the role present.
            volnya.OnHeldInteractStop(2.5f, slot, admin.Entity, null, null);
            Assert.Null(slot.Itemstack.Attributes.GetString("owner"));

            // Admin outranks "vol": the document is taken, the role stays.
            volnya.OnHeldInteractStop(3f, slot, admin.Entity, null, null);
            Assert.Equal("admin", admin.RoleCode);
            // The owner is still written even though the player's role is left unchanged.
            Assert.Equal("Boss", slot.Itemstack.Attributes.GetString("owner"));
        }

        [Fact]
        public void WithoutAVolRoleTheDocumentKeepsNamingOnlyItsOldOwner()
        {
            using var host = Start();
            host.Join("Old");
            var fresh = host.Join("New");
            var volnya = NewItem(host.Server, "charselitem.volnya");
            var slot = fresh.InventoryManager.ActiveHotbarSlot;
            slot.Itemstack = new ItemStack(volnya);
            slot.Itemstack.Attributes["owner"] = new StringAttribute("Old");

            // Without a vol role nothing is written, so owner stays "Old" and no prevOwner
            // appears.
            volnya.OnHeldInteractStop(3f, slot, fresh.Entity, null, null);

            Assert.Equal("Old", slot.Itemstack.Attributes.GetString("owner"));
            Assert.Null(slot.Itemstack.Attributes.GetString("prevOwner"));
        }

        [Fact]
        public void OnTheClientTheOwnerIsRefusedAndOthersGetTheHint()
        {
            using var host = Start();
            host.Join("Vasya");
            var volnya = NewItem(host.Client, "charselitem.volnya");
            var entity = host.Client.WorldImpl.Player.Entity;
            var slot = entity.RightHandItemSlot;
            slot.Itemstack = new ItemStack(volnya);

            var handling = EnumHandHandling.NotHandled;
            // On the client, a stack without an owner attribute gets PreventDefault and a chat
            // hint to hold it for three seconds.
            volnya.OnHeldInteractStart(slot, entity, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.PreventDefault, handling);
            Assert.Contains("Не имеет владельца, удерживайте 3 секунды, чтобы стать новым владельцем", host.Client.ChatLines);

            slot.Itemstack.Attributes["owner"] = new StringAttribute("Vasya");
            // The handling variable still holds PreventDefault from the first call, so the
            // expected NotHandled has to be written by the mod once the owner is the local player.
            volnya.OnHeldInteractStart(slot, entity, null, null, true, ref handling);
            Assert.Equal(EnumHandHandling.NotHandled, handling);
            Assert.Contains("Вы уже владелец", host.Client.ChatLines);
        }
    }
}
