/*
 * Zooms the client camera while use is held by overwriting the fieldOfView client setting, then
 * puts the old value back. Start saves the current value (70 if unset) and writes FovTarget. Each
 * step writes it again, so a changed FovTarget takes effect mid-hold. Stop, cancel and unload all
 * go through EndZoom. OnLoaded must have run on the client before any interaction, because it
 * creates the overlay and the scroll capture that the handlers use.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace WalkingStick
{
    /// <summary>
    /// The pathfinder stick: held right-click zooms the camera to FovTarget (10 to 60 degrees),
    /// the mouse wheel moves the target while zoomed (WalkingStickScrollCapture), and a dark
    /// overlay frames the view (ZoomOverlayRenderer). Letting go restores the field of view.
    /// </summary>
    public class ItemPathfinderWalkingStick : Item
    {
        /// <summary>
        /// Static and public, so every instance of this item class shares one zoom state.
        /// </summary>
        public static bool Active;
        /// <summary>
        /// Degrees, cast to int on each write, so 30.7 is applied as 30.
        /// </summary>
        public static float FovTarget = 30f;

        /// <summary>
        /// Static so PlayClick needs no item instance. It stays null on a server, where PlayClick
        /// then plays nothing.
        /// </summary>
        private static ICoreClientAPI capi;
        private WalkingStickScrollCapture scrollCapture;
        private ZoomOverlayRenderer overlay;
        /// <summary>
        /// Null while not zoomed, so EndZoom only restores a value that was actually saved.
        /// </summary>
        private int? savedFov;

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            if (api is not ICoreClientAPI clientApi) return;
            capi = clientApi;
            scrollCapture = new WalkingStickScrollCapture(clientApi);
            overlay = new ZoomOverlayRenderer(clientApi);
            clientApi.Event.RegisterRenderer(overlay, EnumRenderStage.Ortho, "walkingstick-zoom");
        }

        public override void OnUnloaded(ICoreAPI api)
        {
            if (api is ICoreClientAPI clientApi && overlay != null)
            {
                // Ending the zoom comes before disposal, since EndZoom still touches the overlay
                // and the scroll capture.
                EndZoom();
                clientApi.Event.UnregisterRenderer(overlay, EnumRenderStage.Ortho);
                overlay.Dispose();
                scrollCapture.Dispose();
            }
            base.OnUnloaded(api);
        }

        public static void PlayClick()
        {
            capi?.World.PlaySoundAt(new AssetLocation("game:sounds/tick"), capi.World.Player?.Entity, null, false, 8f, 0.5f);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Ctrl keeps the plain interaction (e.g. placing the stick in ground storage).
            if (byEntity.Controls.CtrlKey)
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
                return;
            }
            handling = EnumHandHandling.PreventDefault;
            // On the server only the default is prevented. While already zoomed, a repeated start
            // returns here, so savedFov is not overwritten with the zoomed value.
            if (api.Side != EnumAppSide.Client || Active) return;

            Active = true;
            savedFov = capi.Settings.Int.Get("fieldOfView", 70);
            capi.Settings.Int["fieldOfView"] = (int)FovTarget;
            overlay.Visible = true;
            scrollCapture.TryOpen(false);
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Writing every step lets a scroll change to FovTarget apply at once.
            if (api.Side == EnumAppSide.Client && Active) capi.Settings.Int["fieldOfView"] = (int)FovTarget;
            return true;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (api.Side == EnumAppSide.Client) EndZoom();
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (api.Side == EnumAppSide.Client) EndZoom();
            return true;
        }

        private void EndZoom()
        {
            // Returns when not zoomed, so stop, cancel and unload can all call this without
            // restoring the setting twice.
            if (!Active) return;
            Active = false;
            if (savedFov.HasValue) capi.Settings.Int["fieldOfView"] = savedFov.Value;
            savedFov = null;
            overlay.Visible = false;
            scrollCapture.TryClose();
        }
    }
}
