/*
 * Builds and runs the client dialog for one rail node. From it a player can rename the node, see
 * the named stations linked to it, clear the name, reset its signals and mute trains at it. The
 * dialog holds the BEPlatform it was opened for and calls that object's methods directly. Signal
 * reset is the exception: it is sent to the server as a block entity packet. A typed name is only
 * buffered by the text input callback. It is applied to the node, and the title text rewritten,
 * when the key with code 49 is pressed.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using rustandrailroads2;
using static System.Net.Mime.MediaTypeNames;
using Vintagestory.API.MathTools;

namespace rustandrailroads2 {
    public class GUINodeConfig : GuiDialog {

        private BEPlatform node;
        /// <summary>
        /// Filled through ref by BEPlatform.FindLinkedNodes in SetupDialog. It may still be null
        /// afterwards, so the link list checks for both null and empty.
        /// </summary>
        private List<ITrackNode> linkednamednodes; 

        public override string ToggleKeyCombinationCode => "trainconfig";

        /// <summary>
        /// Holds the pending name from the text input; an empty string means there is nothing to
        /// apply.
        /// </summary>
        private string newname = "";

        public GUINodeConfig(ICoreClientAPI capi, BEPlatform node)
             : base(capi) {
            this.node = node;
            // With a null node no composer is built, so SingleComposer stays unset.
            if (node != null)
                SetupDialog();
        }
        protected virtual void SetupDialog() {
            if (node == null) {
                TryClose();
                return;
            }
            BEPlatform.FindLinkedNodes(capi, ref linkednamednodes, node);

            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            // 2. Defines the dialog and border area
            ElementBounds textBounds = ElementBounds.Fixed(0, 40, 500, 500);
            ElementBounds nameentryfield = ElementBounds.Fixed(10, 50, 480, 50);
            ElementBounds bgBounds = ElementBounds.Fill
                .WithFixedPadding(GuiStyle.ElementToDialogPadding);

            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(textBounds);
            // The text input sits directly under the label at half its width, 480 becoming 240.
            var layout = nameentryfield.BelowCopy(0, 0, 0, 0);
            layout.fixedWidth *= 0.5;

            SingleComposer = capi.Gui.CreateCompo("TrainConfig", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar(node.Name+" Rail Node Setup", () => OnTitleBarCloseClicked())
                .AddStaticText("NAME STATION BELOW", CairoFont.WhiteDetailText(), nameentryfield)
                .AddTextInput(layout, EnteringName, null, "nameentry");
            
             // This halves the height from 50 to 25 after the input is added. Later bounds are
             // copied from layout, so everything below starts 25 units higher than it otherwise
             // would.
             layout.fixedHeight *= 0.5;

            ElementBounds prevnodeELement = layout.BelowCopy(0, 0, 0,0);
            
            // With no links, prevnodeELement stays as the 240 by 25 slot under the input, and the
            // buttons are stacked from there.
            if (linkednamednodes != null && linkednamednodes.Count > 0) {
                prevnodeELement.fixedY += 10;
                prevnodeELement.fixedHeight = 20;
                // Doubling the width restores the full 480 of the label row so that long link
                // lines fit.
                prevnodeELement.fixedWidth *= 2;



                SingleComposer.AddStaticText("Station Links:",CairoFont.WhiteDetailText( ), prevnodeELement);
                // Links whose name is null or empty are skipped. Each remaining link gets a row
                // under the previous one; for example, a node named Depot at local 100,64,-20
                // reads "Depot (100,64,-20)".
                foreach (var nodeitem in linkednamednodes.Where(x => (x.Name != "" && x.Name != null))){
                    prevnodeELement = prevnodeELement.BelowCopy(0, 0, 0, 0);
                    string playercounters = $"{nodeitem.Name} ({nodeitem.NodePos.ToLocalPosition(capi).X},{nodeitem.NodePos.ToLocalPosition(capi).Y},{nodeitem.NodePos.ToLocalPosition(capi).Z})";
                    SingleComposer.AddStaticText(playercounters, CairoFont.WhiteDetailText(), prevnodeELement);
                }
            }

            // Each pair of BelowCopy calls leaves one empty row between controls.
            ElementBounds ClearButtonBounds = prevnodeELement.BelowCopy(0, 0, 0, 0).BelowCopy(0, 0, 0, 0);
            SingleComposer.AddButton("Clear Name", () => { return ClearName(); }, ClearButtonBounds, EnumButtonStyle.Small);

            ClearButtonBounds = ClearButtonBounds.BelowCopy(0, 0, 0, 0).BelowCopy(0, 0, 0, 0);
            SingleComposer.AddButton("RESET SIGNALS", OnResetSignals, ClearButtonBounds);
            
            ClearButtonBounds = ClearButtonBounds.BelowCopy(0, 0, 0, 0).BelowCopy(0, 0, 0, 0);
            
            SingleComposer.AddToggleButton("Mute Trains This Junction", CairoFont.WhiteSmallText(), OnToggleMute, ClearButtonBounds, "mute");

            GuiElementToggleButton bt = SingleComposer.GetToggleButton("mute");
            // The toggle starts from the node's current mute state, so opening the dialog does not
            // change that state.
            bt.SetValue(node.MuteTrains);

            SingleComposer.Compose();
        }

        private void OnToggleMute(bool muted){
            node?.ChangeMute(muted);
        }

        private bool ClearName(){
            // The title bar is looked up by the key "element-2". If it is not found, only the
            // stored node name is cleared.
            var titlebar = SingleComposer.GetTitleBar("element-2");
            newname = "";
            if (titlebar != null) 
                titlebar.Text = "Rail Node Setup";
            node?.ChangeName(newname);
            SingleComposer.ReCompose();
            // Returning true marks the button click as handled.
            return true;
        }

        private bool OnResetSignals() {
            if (node == null) return false;

            // Only the node position and the packet id are sent; nothing is changed locally.
            capi.Network.SendBlockEntityPacket(node.Pos, 88124);

            return true;
        }

        public override void OnKeyDown(KeyEvent args) {
            // A name is applied only when a non-empty one has been typed. base.OnKeyDown still
            // runs afterwards, so the key also reaches the dialog's elements.
            if (args.KeyCode == 49 && newname != "") {
                ChangeName();
            }
            base.OnKeyDown(args);
        }

        /// <summary>
        /// The text input calls this on every change, so newname follows the box contents until a
        /// commit.
        /// </summary>
        private void EnteringName(string newname) {
           this.newname = newname;
        }

        private void ChangeName() {
            var titlebar = SingleComposer.GetTitleBar("element-2");
            // The title is set from the entered name, so it shows the new name straight away.
            if (titlebar != null)
                titlebar.Text = newname + " Rail Node Setup";
            node?.ChangeName(newname);
            SingleComposer.ReCompose();
        }

        private void OnTitleBarCloseClicked() {
            TryClose();
        }


    }
}
