/*
 * Client-only mod system that exchanges MansusInteractPacket messages over the "mansusinteract"
 * channel. StartClientSide stores the client API and registers the channel with a receive handler.
 * A received packet whose Source is "peacockportal" plays a sound at the player, opens the Peacock
 * Door dialog, and checks after 100 ms whether that dialog is still open. SendMansusInteract sends
 * a block position and an optional item choice over the same channel, and does nothing before
 * StartClientSide has run.
 */
using System;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Esoterica;

namespace Esoterica
{
    public class EsotericaClient : ModSystem
    {
        /// <summary>
        /// Declared non-null but assigned only in StartClientSide. Until then it is null, which
        /// SendMansusInteract checks for.
        /// </summary>
        private ICoreClientAPI capi = null!;
        private const string ChannelName = "mansusinteract";

        public override bool ShouldLoad(EnumAppSide side)
        {
            return side == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;

            api.Network.RegisterChannel(ChannelName)
                .RegisterMessageType<MansusInteractPacket>()
                .SetMessageHandler<MansusInteractPacket>(OnMansusInteractReceived);
        }

        private void OnMansusInteractReceived(MansusInteractPacket packet)
        {
            if (packet == null) return;

            // Packets with any other Source, including null, are ignored without logging.
            if (packet.Source == "peacockportal")
            {
                capi.World.Logger.Debug("Client received peacockportal packet, opening GUI");

                // play the dream ambience when the dialog opens so the client hears it
                capi.World.PlaySoundAt(new AssetLocation("esoterica:sounds/dreambad"),
                    capi.World.Player.Entity.Pos.X,
                    capi.World.Player.Entity.Pos.Y,
                    capi.World.Player.Entity.Pos.Z,
                    capi.World.Player,
                    false,
                    16f,
                    1f);

                // Built only after the sound call. If TryOpen throws, the error is logged and no
                // polling is scheduled.
                var dialog = new GuiDialogMansusPeacockDoor(capi);
                try
                {
                    dialog.TryOpen();
                }
                catch (Exception e)
                {
                    capi.World.Logger.Error("Client: Failed to open Peacock Door dialog: " + e);
                    return;
                }

                // After 100 ms, checks whether the dialog is still among the opened GUIs, and logs
                // a debug message if it has closed.
                capi.Event.RegisterCallback(new Action<float>((dt) =>
                {
                    try
                    {
                        // If dialog no longer in opened GUIs, stop polling
                        if (!capi.Gui.OpenedGuis.Any(o => o == dialog))
                        {
                            capi.World.Logger.Debug("Client: Peacock Door dialog closed (detected by polling).");
                            return;
                        }

                        capi.Event.RegisterCallback(new Action<float>((dt2) =>
                        {
                            return;
                        }), 100);
                    }
                    catch (Exception e)
                    {
                        capi.World.Logger.Error("Client: exception in dialog polling: " + e);
                    }
                }), 100);
            }
        }

        /// <summary>
        /// An empty or null chosenItem is sent as a null ChosenItem; anything else is wrapped in an
        /// AssetLocation. The method returns silently if the client API is not set yet or the
        /// channel is not registered.
        /// </summary>
        public void SendMansusInteract(BlockPos pos, string chosenItem = "")
        {
            if (capi == null) return;
            IClientNetworkChannel channel = capi.Network.GetChannel(ChannelName);
            if (channel == null) return;

            var packet = new MansusInteractPacket
            {
                PosX = pos.X,
                PosY = pos.Y,
                PosZ = pos.Z,
                ChosenItem = string.IsNullOrEmpty(chosenItem) ? null : new AssetLocation(chosenItem)
            };

            channel.SendPacket(packet);
        }
    }
}
