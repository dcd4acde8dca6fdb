/*
 * Lets a player spend a token item to get a one-time character selection, using a network channel
 * between client and server. On the client, using the token sends a CharselPacket to the server.
 * The server handler then checks that the sender's right hand still holds a token. If so, it runs
 * the allowcharselonce console command for that player, tells them in chat and removes one token.
 * The server acts on the sender's own held slot and does not read the packet's contents.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Common;

namespace CharselItem
{
    public class CharselItemModSystem : ModSystem
    {
        /// <summary>
        /// Set in Start, so that the message handler can later cast it to the server API.
        /// </summary>
        private ICoreAPI _api;

        /// <summary>
        /// Both sides register the channel under this name, and the client item looks it up by the
        /// same name when sending.
        /// </summary>
        public static string ChannelName = "charselchan";

        public override void Start(ICoreAPI api)
        {
            _api = api;
            // Item class codes carry the mod ID prefix, so item definitions must reference them
            // with that prefix.
            api.RegisterItemClass($"{Mod.Info.ModID}.charseltoken", typeof(ItemCharselToken));
            api.RegisterItemClass($"{Mod.Info.ModID}.volnya", typeof(ItemVolnya));
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            // The client registers the same message type so that it can serialize CharselPacket
            // for sending.
            api.Network.RegisterChannel(ChannelName)
                .RegisterMessageType<CharselPacket>();
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            var channel = api.Network.RegisterChannel(ChannelName);
            channel.RegisterMessageType<CharselPacket>()
                .SetMessageHandler<CharselPacket>(OnServerMessage);
        }

        /// <summary>
        /// The held item is checked when the packet arrives, so a packet sent after the token has
        /// left the right hand does nothing.
        /// </summary>
        private void OnServerMessage(IServerPlayer fromPlayer, CharselPacket packet)
        {
            IPlayer? player = fromPlayer;
            if (player == null)
            {
                return;
            }

            ItemSlot? tokenSlot = player.Entity?.RightHandItemSlot;
            if (tokenSlot?.Itemstack?.Collectible is not ItemCharselToken)
            {
                return;
            }

            if (_api is not ICoreServerAPI sapi)
            {
                return;
            }

            sapi.InjectConsole($"/player {player.PlayerName} allowcharselonce");

            if (player is IServerPlayer serverPlayer)
            {
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, "Теперь вам доступна команда .charsel", EnumChatType.OwnMessage);
            }

            // The token is consumed only after the command has been injected, and MarkDirty syncs
            // the changed slot.
            tokenSlot.TakeOut(1);
            tokenSlot.MarkDirty();
        }

        public class ItemCharselToken : Item
        {
            public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity,
                BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
            {
                // на клиенте отсылаем пакет на сервер
                var playerEntity = byEntity as EntityPlayer;

                // Only the client sends the packet; on the server this method only sets the
                // handling.
                if (api.Side == EnumAppSide.Client)
                {
                    if (playerEntity != null)
                    {
                        if (api is not ICoreClientAPI capi)
                        {
                            return;
                        }
                        capi.Network.GetChannel(ChannelName).SendPacket(new CharselPacket { PlayerUid = playerEntity.PlayerUID });
                    }
                }

                // PreventDefault suppresses the default held-item interaction on both sides.
                handling = EnumHandHandling.PreventDefault;
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            }
        }
    }

    /// <summary>
    /// Every public field, including PlayerUid, is serialized implicitly.
    /// </summary>
    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class CharselPacket
    {
        public string PlayerUid = null!;
    }

    [ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
    public class CharselPacketResponse
    {
    }
}
