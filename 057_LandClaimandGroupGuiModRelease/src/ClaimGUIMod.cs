/*
 * Client-side mod system that registers two hotkeys: one opens and closes the land claim and group
 * window, the other switches highlighting of nearby claims on and off. The window object is built
 * on the first press and then kept, so later presses only open or close it. The nearby-claims
 * helper is built when highlighting is switched on and dropped when it is switched off, so its
 * record of drawn highlights lasts only while they are shown.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace LandClaimandGroupGui.ModRelease
{
    public class ClaimGUIMod : ModSystem
    {
        ICoreClientAPI? api = null;
        ClaimMainProgram? mainMenuWindow = null;
        private NearByClaims? nearByClaims;
        /// <summary>
        /// Whether nearby claims are currently highlighted; each press of the second hotkey flips
        /// it.
        /// </summary>
        private bool ShowAllClaims = false;


        public override void StartClientSide(ICoreClientAPI api)
        {
            this.api = api;

            api.Input.RegisterHotKey("openclaimgui", "Open Land Claim and Group GUI ", GlKeys.LBracket, HotkeyType.GUIOrOtherControls);
            api.Input.SetHotKeyHandler("openclaimgui", new ActionConsumable<KeyCombination>(OnHotKeyPressed));

            api.Input.RegisterHotKey("showallnearbyclaims", "Show All Nearby Claims On/Off", GlKeys.G, HotkeyType.GUIOrOtherControls);
            api.Input.SetHotKeyHandler("showallnearbyclaims", new ActionConsumable<KeyCombination>(this.ToggleShowAllNeabyClaims));
        }

        private bool ToggleShowAllNeabyClaims(KeyCombination comb)
        {
            // Returning false leaves the key press unconsumed until the client API has been
            // stored.
            if (api == null)
                return false;
            if(nearByClaims == null)
                nearByClaims = new NearByClaims(api);

            if (!ShowAllClaims)
            {
                this.ShowAllClaims = true;
                // The collecting step must run first, because showing draws only the claims it
                // gathered and then empties that list.
                nearByClaims.CreateListofCubes();
                nearByClaims?.ShowNeabyClaims();
            }
            else
            {
                this.ShowAllClaims = false;
                nearByClaims?.ClearOtherHighlightedClaims();
                // Dropping the helper means the next switch-on starts with a fresh, empty list of
                // highlight ids.
                nearByClaims = null;
            }



            return true;
        }

        private bool OnHotKeyPressed(KeyCombination comb)
        {
            if (api == null)
                return false;
            // The window is created once and reused, so its state is kept between opening and
            // closing it.
            // The new window opens itself (GoToState reopens it), so only a later press toggles it.
            if (mainMenuWindow == null)
                mainMenuWindow = new ClaimMainProgram(api);
            else if (!mainMenuWindow.IsOpened())
            {
                mainMenuWindow.TryOpen();
            }
            else
            {
                mainMenuWindow.TryClose();
            }
            return true;
        }
    }
}
