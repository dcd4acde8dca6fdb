using HarmonyLib;
using ProtoBuf;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using System.IO;

namespace InstantPickUp
{
    public sealed class InstantPickUpModSystem : ModSystem
    {
        private Harmony harmony;
        private InstantPickupInput input;
        private string cfgPath;
        private IServerNetworkChannel serverChannel;
        private IClientNetworkChannel clientChannel;
        private ICoreClientAPI capiClient; // i need an extra API handle for the client for watching changes.
        private bool lastSeenOn = false;
        private TreeModifiedListener attrListener;

        // Server handling
        public override void StartServerSide(ICoreServerAPI api)
        {
            // Config Loading
            cfgPath = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "InstantPickup.json");
            // These statics must be set before any patch runs; IsOn returns false while either is
            // null.
            InstantPickupState.Sapi = api;
            InstantPickupState.Config = InstantPickupConfig.LoadOrCreate(api, cfgPath);

            // This ID must match the one passed to UnpatchAll in Dispose.
            harmony = new Harmony("com.lansatia.instantpickup");

            // This class has the patches. This applies them.
            harmony.PatchAll(typeof(InstantPickupCooldownPatch).Assembly);

            // The channel name and message type must match the client registration exactly or
            // packets are not delivered.
            serverChannel = api.Network
                .RegisterChannel("instantpickup:main")
                .RegisterMessageType<ToggleMsg>()
                .SetMessageHandler<ToggleMsg>((player, msg) =>
                {
                    // Toggle on the server
                    InstantPickupState.SetOn(player.PlayerUID, !InstantPickupState.IsOn(player.Entity));
                    // We don't have to message back, though we probably can.
                });
        }

        // Client handling.
        public override void StartClientSide(ICoreClientAPI api)
        {

            capiClient = api;
            // Registering the channel and message type.
            clientChannel = api.Network.RegisterChannel("instantpickup:main")
                .RegisterMessageType<ToggleMsg>();

            // Getting an object to receive the key combination and send it to the channel (server).
            input = new InstantPickupInput(api, clientChannel, OnLocalToggle);

            // Attaching an event listener to the level finalization for when initially joining a world.
            // Then we won't spam the player when there server/client reconnects.
            api.Event.LevelFinalize += OnLevelFinalize;
            // LeftWorld removes the attribute listener so a rejoin does not attach a second one.
            api.Event.LeftWorld += OnLeftWorld;

        }

        // Sort of an onLoad event handler. Checks initial state
        private void OnLevelFinalize()
        {
            // bail out if the client or the player entity hasn't loaded yet
            var capi = capiClient;
            var p = capi?.World?.Player?.Entity;
            if (capi == null || p == null) return;

            // grabbing the current state when a client is loaded.
            lastSeenOn = p.WatchedAttributes.GetBool("instantpickup:on", false);

            // If we aren't listening, let's start listening.
            if (attrListener == null)
            {
                // Listens only for changes under this path, which the server updates through
                // MarkPathDirty.
                attrListener = new TreeModifiedListener
                {
                    path = "instantpickup:on",
                    listener = OnInstantAttrChanged
                };
                // The listener is attached to this entity's tree; if the entity is replaced
                // without LeftWorld firing, the new entity is not watched because attrListener is
                // still set.
                p.WatchedAttributes.OnModified.Add(attrListener);
            }
        }

        // Listener handler for when the client changes state
        private void OnInstantAttrChanged()
        {
           // Grab the player unless the player isn't loaded
           var capi = capiClient;
           var p = capi?.World?.Player?.Entity;
           if (capi == null || p == null) return;

           // Get the new state.
           bool newOn = p.WatchedAttributes.GetBool("instantpickup:on", false);

           // If we haven't received a new state, let's bail out.
           if (newOn == lastSeenOn) return;

           // Notify the client.
           capi.ShowChatMessage(newOn ? "Instant pickup enabled." : "Instant pickup disabled.");
           lastSeenOn = newOn;
        }

        // We handle the main logic about what message to show when the plyer activates instant pickup via inputs.
        // this allows for quick state resolution.
        private void OnLocalToggle(bool newOn)
        {
            var capi = capiClient;
            if (capi == null) return;

            capi.ShowChatMessage(newOn ? "Instant pickup enabled." : "Instant pickup disabled.");
            // Recording the predicted state here is what lets the later server echo be skipped.
            lastSeenOn = newOn;
        }

        // handling cleanup by removing the handler on leaving a world
        private void OnLeftWorld()
        {
            // Tidy up, remove the listener
            var p = capiClient?.World?.Player?.Entity;
            if (p != null && attrListener != null)
                p.WatchedAttributes.OnModified.Remove(attrListener);
            attrListener = null;
        }
        // dispose gracefully
        public override void Dispose()
        {
            // Also clears the listener in case the world was left without the LeftWorld event.
            OnLeftWorld();
            // un-patching all just to make sure nothing wonky happens.
            if (harmony != null)
            {
                harmony.UnpatchAll("com.lansatia.instantpickup");
            }
            harmony = null;
        }
    }
}
