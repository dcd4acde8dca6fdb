/*
 * Shows a small HUD line near the bottom centre with a push cart's name, throttle percentage, lock
 * state and fuel. SetupDialog builds a single dynamic text element once. Update must be called to
 * refresh that text; until then it reads just "Throttle".
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace rustandrailroads2{
    public class GUITrain : HudElement {
        private EntityPushCart mycart = null;
        private ICoreClientAPI capi = null;
        public GUITrain(ICoreClientAPI capi, EntityPushCart cart) : base(capi){
            mycart = cart;
            this.capi = capi;
            // Without a cart or API nothing is built, and Update then returns at once.
            if(mycart != null && capi != null)
            SetupDialog();
        }

        public override string ToggleKeyCombinationCode => "TrainGui";

        protected virtual void SetupDialog() {
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterBottom);

            // Raises the box 100 units above the bottom edge of the screen.
            dialogBounds.fixedY -= 100;
            // 2. Defines the dialog and border area
            ElementBounds textBounds = ElementBounds.Fixed(0, 40, 500, 15);
            ElementBounds bgBounds = ElementBounds.Fill
                .WithFixedPadding(GuiStyle.HalfPadding);

            bgBounds.BothSizing = ElementSizing.FitToChildren;
            bgBounds.WithChildren(textBounds);
            SingleComposer = capi.Gui
                .CreateCompo("CenteredTextBox", dialogBounds)
                .AddShadedDialogBG(bgBounds)
                .AddDynamicText($"Throttle", CairoFont.WhiteDetailText(), textBounds, "throttle")                
                .Compose();
        }

        public void Update() {
            if (mycart == null || SingleComposer == null) return;
            // The throttle is scaled by 100 and truncated, so 0.756 shows as 75%. "(locked)" is
            // added only while the throttle lock is set.
            string throttle = $"{mycart.Name}  Throttle {(int)(mycart.Throttle * 100)}%{(mycart.ThrottleLock ? "(locked)" : "")}";
            throttle += $"   Fuel {mycart.FuelSystem.CurrentFuel / 100}/{mycart.FuelSystem.MaxFuel / 100}";
            
            GuiElementDynamicText element = SingleComposer.GetDynamicText("throttle");
            if (element != null) {
                element.Text = throttle;
            }
            // The dialog is recomposed on every call so that the new text is drawn.
            SingleComposer.ReCompose();
        }

        private void OnTitleBarCloseClicked() {
            TryClose();
        }
    }
}
