/*
 * Turns a Ctrl+right-click with an empty hand on a living creature into a catch request sent to
 * the server. The constructor subscribes OnMouseDown to the client mouse-down event and Dispose
 * unsubscribes it. Nothing is sent while the catch hotkey option is enabled.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace CatchLivestock
{
    public class MouseHandler : IDisposable
    {
        private readonly ICoreClientAPI capi;

        public MouseHandler(ICoreClientAPI capi)
        {
            this.capi = capi;
            capi.Event.MouseDown += OnMouseDown;
        }

        private void OnMouseDown(MouseEvent e)
        {
            if (e.Button != EnumMouseButton.Right) return;
            if (CatchLivestockClientConfig.Current.EnableCatchHotkey) return;
            if (capi.World == null) return;
            IClientPlayer player = capi.World.Player;
            if (player == null) return;
            EntityAgent selfEntity = player.Entity;
            if (selfEntity == null) return;
            if (selfEntity.Controls == null) return;
            if (!selfEntity.Controls.CtrlKey) return;
            ItemSlot heldSlot = player.InventoryManager?.ActiveHotbarSlot;
            if (heldSlot == null) return; // need inventory access to check/active hotbar state
            // Catching needs an empty active hotbar slot; the server checks the same slot again
            // when the request arrives.
            if (!heldSlot.Empty) return;
            EntitySelection sel = player.CurrentEntitySelection;
            if (sel == null) return;
            Entity hitEntity = sel.Entity;
            if (hitEntity == null) return;
            if (!hitEntity.Alive) return;
            if (!(hitEntity is EntityAgent hitAgent)) return;
            // Respect config: only allow pickup for animals at or above the configured minimum generation
            int gen = hitAgent.WatchedAttributes.GetAsInt("generation", 0);
            // The minimum comes from CatchLivestockConfig.Current, which on the client is
            // overwritten by the server's ConfigSyncPacket; an entity without the attribute reads
            // as 0, so with a minimum of 1 it is left alone and the click passes through to normal
            // handling.
            if (gen < CatchLivestockConfig.Current.MinGenerationToCatch) return;
            // Mark handled so the click is not processed further
            e.Handled = true;
            // Send request to server
            Network.SendCatchRequest(capi, hitEntity.EntityId);
        }

        public void Dispose()
        {
            capi.Event.MouseDown -= OnMouseDown;
        }
    }
}
