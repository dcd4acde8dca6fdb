/*
 * Provides the client dialog a wrench opens for a push cart. From it a player can rename the cart,
 * reset its shapes, decouple its bogeys, and build or clear a station schedule. Every action calls
 * the EntityPushCart directly. A schedule is built from the named track nodes linked to the cart's
 * start node, in the order BEPlatform.FindLinkedNodes returns them. For that reason the schedule
 * buttons appear only when the cart has a start node position. As in the node dialog, a typed name
 * is buffered and applied when the key with code 49 is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using rustandrailroads2;
using static System.Net.Mime.MediaTypeNames;
using Vintagestory.API.MathTools;

namespace rustandrailroads2{
    public class GUITrainConfig : GuiDialog {

        private EntityPushCart train;

        public override string ToggleKeyCombinationCode => "trainconfig";

        private string newname = "";

        public GUITrainConfig(ICoreClientAPI capi, EntityPushCart train)
             : base(capi) {
            this.train = train;
            if(train != null)
            SetupDialog();
        }
        protected virtual void SetupDialog() {
            if (train == null) { 
                TryClose();
                return; 
            }
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle);

            // 2. Defines the dialog and border area
            ElementBounds textBounds = ElementBounds.Fixed(0, 40, 500, 500);
            ElementBounds nameentryfield = ElementBounds.Fixed(10, 50, 480, 50);
            ElementBounds bgBounds = ElementBounds.Fill
                .WithFixedPadding(GuiStyle.ElementToDialogPadding);

            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(textBounds);
            SingleComposer = capi.Gui
                .CreateCompo("TrainConfig", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDialogTitleBar("Train Setup", () => OnTitleBarCloseClicked())
                .AddStaticText("Configuring " + train.Name, CairoFont.WhiteDetailText(), nameentryfield, "name")
                .AddTextInput(nameentryfield.BelowCopy(), EnteringName, null, "nameentry");

            // The buttons start one empty row below the text input.
            var resetButtonBounds = nameentryfield.BelowCopy().BelowCopy();
            resetButtonBounds.fixedHeight = 30;
            SingleComposer.AddButton("RESET SHAPES", OnClickResetShapes, resetButtonBounds);

            var decoupleButtonBounds = resetButtonBounds.BelowCopy();
            SingleComposer.AddButton("DECOUPLE BOGEY", OnClickDecouple, decoupleButtonBounds);

            ElementBounds scheduleBounds = decoupleButtonBounds.BelowCopy();
            // When the cart has no start node, both schedule buttons are left out. Their bounds
            // are still computed, so the layout keeps its rows.
            if (train?.StartNodePos != null) {
                SingleComposer.AddButton("MAKE SCHEDULE", OnClickSchedule, scheduleBounds);
            }


            ElementBounds clearSchedBounds = scheduleBounds.BelowCopy();
            if (train?.StartNodePos != null) {
                SingleComposer.AddButton("CLEAR SCHEDULE", OnClickClearSchedule, clearSchedBounds);
            }

            SingleComposer.Compose();
        }

        private bool OnClickSchedule() {
            // The start node is resolved on the client from the cart's start position. If that
            // block entity is missing or is not a track node, the click ends with nothing set.
            ITrackNode start = capi.World.BlockAccessor.GetBlockEntity(train.StartNodePos) as ITrackNode;
            if (start == null)
                return true;

            List<ITrackNode> linkedNodes = new List<ITrackNode>();

            BEPlatform.FindLinkedNodes(capi, ref linkedNodes, start);

            // At least two nodes are required. The check runs once on all found links and again
            // after unnamed ones are dropped.
            if (linkedNodes?.Count < 2)
                return true;

            linkedNodes = linkedNodes.Where(x => x.Name != "").ToList();

            if (linkedNodes?.Count < 2)
                return true;

            RailSchedule schedule  = new RailSchedule();
            schedule.assignedEntity = train.EntityId;
            // Stops follow the list order: nodes A, B and C give stops A, then B, then C, all
            // assigned to this cart's entity id.
            for (int i = 0; i < linkedNodes.Count; i++) {
                ScheduledEntry newentry = new ScheduledEntry();
                newentry.stopPos = linkedNodes[i].NodePos;
                newentry.name = linkedNodes[i].Name;
                schedule.AddItem(newentry);
            }
            train.SetScheduleFromUI(schedule);
            capi.ShowChatMessage("Schedule set!");

            // Every path returns true, so the button click always counts as handled.
            return true;
        }
        private bool OnClickClearSchedule() {
            // Passing null removes the cart's schedule.
            train.SetScheduleFromUI(null);
            capi.ShowChatMessage("Schedule Cleared!");
            return true;
        }

        private bool OnClickDecouple() {
            train?.DecoupleAll();
            return true;
        }

        private bool OnClickResetShapes(){
            train?.ClearShapes();
            return true;
        }

        public override void OnKeyDown(KeyEvent args) {
            if (args.KeyCode == 49 && newname != "") {
                ChangeName();
            }
            base.OnKeyDown(args);
        }

        private void EnteringName(string newname) {
           this.newname = newname;
        }

        private void ChangeName() {
            var element = SingleComposer.GetStaticText("name");
            // Replaces the whole "Configuring ..." line with the new name alone.
            element.Text = newname;
            train?.ChangeName(newname);
            SingleComposer.ReCompose();
        }

        private void OnTitleBarCloseClicked() {
            TryClose();
        }
    }
}
