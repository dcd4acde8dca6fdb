/*
 * Runs a client-side settings window for a held gateway keystone item. The constructor copies the
 * keystone's name, password lock, four password digits and private-owner settings from the item
 * stack's attributes into properties, and the window draws from those properties. Each button
 * handler changes the properties and sends the full set through
 * RMHelpers.SendPacketItemToolKeystoneSync, along with the local player's UID and name. It then
 * rebuilds the window so the conditional sections match the new state. Typing in the name box only
 * updates Name locally, and a per-frame check closes the window once the player stops holding a
 * gateway keystone.
 */
using Cairo;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.dialog
{
    /// <summary>
    /// The properties below are the dialog's working copy of the keystone settings. Every handler
    /// sends all of them at once, not just the one that changed, so whatever they hold at click
    /// time is what goes out.
    /// </summary>
    public class GuiDialogToolKeystoneRM : GuiDialogGeneric
    {
        /// <summary>
        /// ComposeGuis builds the dialog contents only while this is 0, and nothing in this class
        /// changes it.
        /// </summary>
        int curTab = 0;
        /// <summary>
        /// Feeds the height of scaledBounds1 in ComposeGuis: 224 - 76 = 148, which is then grown by
        /// twice the slot padding.
        /// </summary>
        int dlgHeight = 224;
        /// <summary>
        /// OnTextChanged overwrites this on each keystroke, so it can differ from the name stored
        /// on the item until a button sends it.
        /// </summary>
        public string Name { get; set; }
        public bool IsPasswordLocked { get; set; }
        /// <summary>
        /// The dialog's arrow buttons keep each digit in 0..9 by wrapping around. Values read from
        /// the item in the constructor are taken as stored, without a range check.
        /// </summary>
        public int PasswordDigit1 { get; set; }
        public int PasswordDigit2 { get; set; }
        public int PasswordDigit3 { get; set; }
        public int PasswordDigit4 { get; set; }
        /// <summary>
        /// When this is true, PlayerUID names the owner. OnTogglePrivateEnable fills PlayerUID with
        /// the local player's UID, and OnTogglePrivateDisable blanks it.
        /// </summary>
        public bool IsLockedToPlayerUID { get; set; }
        public string PlayerUID { get; set; }

        /// <summary>
        /// The holder's entity. Its World is passed to every sync packet and used to look up the
        /// player name, and its active hand slot is checked each frame to decide when to close.
        /// </summary>
        private EntityPlayer Player;
        /// <summary>
        /// The stack whose attributes seed the properties in the constructor.
        /// OnToggleRenameFamiliar reads its stored name again at click time.
        /// </summary>
        private ItemStack ItemKeystone;
        private string defaultmachinename;

        string machinenameinput = "";

        /// <summary>
        /// The window's elements are not built here. OnGuiOpened builds them from the properties
        /// loaded below.
        /// </summary>
        public GuiDialogToolKeystoneRM(EntityPlayer playerIn, ItemStack itemIn, ICoreClientAPI capi, int rows = 4, int cols = 4) : base("Name Changer Dialog", capi)
        {
            // Only a reference to the stack is kept, so later attribute reads go to this same
            // stack object.
            this.ItemKeystone = itemIn;
            this.Player = playerIn;

            // Each attribute falls back to a default when it is missing: an empty name, the lock
            // off, digits at 0, privacy off and no owner. A brand-new keystone therefore opens
            // with code 0000 and no lock.
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-name_rm"))
            {
                Name = ItemKeystone.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm");
            }
            else
            {
                Name = "";
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-ispasswordlocked_rm"))
            {
                IsPasswordLocked = ItemKeystone.Attributes.GetBool("item-attribute-toolkeystonegateway-ispasswordlocked_rm");
            }
            else
            {
                IsPasswordLocked = false;
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-passworddigit1_rm"))
            {
                PasswordDigit1 = ItemKeystone.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit1_rm");
            }
            else
            {
                PasswordDigit1 = 0;
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-passworddigit2_rm"))
            {
                PasswordDigit2 = ItemKeystone.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit2_rm");
            }
            else
            {
                PasswordDigit2 = 0;
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-passworddigit3_rm"))
            {
                PasswordDigit3 = ItemKeystone.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit3_rm");
            }
            else
            {
                PasswordDigit3 = 0;
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-passworddigit4_rm"))
            {
                PasswordDigit4 = ItemKeystone.Attributes.GetInt("item-attribute-toolkeystonegateway-passworddigit4_rm");
            }
            else
            {
                PasswordDigit4 = 0;
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm"))
            {
                IsLockedToPlayerUID = ItemKeystone.Attributes.GetBool("item-attribute-toolkeystonegateway-islockedtoplayeruid_rm");
            }
            else
            {
                IsLockedToPlayerUID = false;
            }
            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-playeruid_rm"))
            {
                PlayerUID = ItemKeystone.Attributes.GetString("item-attribute-toolkeystonegateway-playeruid_rm");
            }
            else
            {
                PlayerUID = "";
            }

            // Calls UpdateMachineInfo about every 500 ms. That callback returns at once while the
            // window is closed.
            capi.Event.RegisterGameTickListener(UpdateMachineInfo, 500);
        }
        /// <summary>
        /// Claims every key press only while the name box has focus, so typing a name does not also
        /// trigger game controls. ComposeGuis unfocuses its elements after each rebuild, which
        /// drops this claim until the player clicks the box again. "searchbox1" must match the id
        /// given to AddTextInput in ComposeGuis.
        /// </summary>
        public override bool CaptureAllInputs()
        {
            if (IsOpened())
            {
                GuiComposer compo = Composers["guidialog-namechange-main_rm"];
                return compo != null && compo.GetTextInput("searchbox1").HasFocus;
            }
            return false;
        }

        /// <summary>
        /// Fixed draw order value reported to the GUI system for ordering this dialog among others.
        /// </summary>
        public override double DrawOrder => 0.2;

        /// <summary>
        /// Tick callback registered in the constructor. It refreshes data through ComposeGuisData
        /// without rebuilding the elements.
        /// </summary>
        protected void UpdateMachineInfo(float dt)
        {
            // The guard stops the 500 ms tick from doing any work while the window is hidden.
            if (!IsOpened()) return;
            ComposeGuisData();
        }

        /// <summary>
        /// Called at the end of every button handler. It refreshes data, then rebuilds the whole
        /// composer, so the AddIf sections and the dynamic texts reflect the flags, digits and Name
        /// just changed.
        /// </summary>
        private void RunAllSetupDialogs()
        {

            ComposeGuisData();
            ComposeGuis();
        }
        protected void ComposeGuisData()
        {
        }

        /// <summary>
        /// Assigns a new composer under the same key on every call, replacing the previous entry.
        /// Repeated calls therefore rebuild the window rather than stacking elements on top of the
        /// old ones.
        /// </summary>
        protected void ComposeGuis()
        {
            // Window
            ElementBounds UnscaledPanelBounds = ElementBounds.Fixed(0.0, 0.0, 400.0, 550.0);
            // A fill bound sized to its children. With the 400x550 panel as its only child, the
            // shaded background and title bar take that size.
            ElementBounds scaledbounds1 = ElementBounds.Fill.WithFixedPadding(0.0);
            scaledbounds1.BothSizing = ElementSizing.FitToChildren;
            scaledbounds1.WithChildren(new ElementBounds[] { UnscaledPanelBounds });
            // Standard autosized main-dialog bounds, centred in the middle of the screen.
            ElementBounds dialogBoundaries = ElementStdBounds.AutosizedMainDialog.WithAlignment(EnumDialogArea.CenterMiddle);
            // Padding constant from the item slot grid, reused here as a general margin for
            // several positions.
            double pad1 = GuiElementItemSlotGridBase.unscaledSlotPadding;
            // Vertical start below the title bar: 20 units plus the slot padding. The upper bounds
            // add their own offsets to this.
            double headerheightp = 20.0 + pad1;




            // The title bar's close button routes to OnTitleBarClose. BeginChildElements makes the
            // elements that follow children of scaledbounds1.
            Composers["guidialog-namechange-main_rm"] = capi.Gui
                .CreateCompo("guidialog-namechange-main_rm", dialogBoundaries)
                .AddShadedDialogBG(scaledbounds1, true, 5.0, 0.75f)
                .AddDialogTitleBar(Lang.Get("dravolor:gui-toolkeystone-gateway"), new Action(OnTitleBarClose), CairoFont.WhiteSmallText().WithWeight(FontWeight.Bold))
                .BeginChildElements(scaledbounds1);

            #region create dialog
            //dialog texture
            if (curTab == 0)
            {
                double spriteSheetWidth1 = 126.0;
                double offsety1 = 0;
                // Reference box for the FixedRightOf placements below: 204 wide and 148 tall
                // (dlgHeight - 76), each grown by 2 x pad1.
                ElementBounds scaledBounds1 = ElementBounds
                             .Fixed(0.0, headerheightp, 204, dlgHeight - 76)
                             .FixedGrow(2.0 * pad1, 2.0 * pad1);

                ElementBounds BoundsSearchEnabledControl = ElementBounds
                      .Fixed(2, headerheightp + 15, 360.0, 181.0)
                       .FixedRightOf(scaledBounds1, -203);

                ElementBounds BoundsPasswordEnable = ElementBounds
                   .Fixed(0, headerheightp + 137, 240.0, 30.0)
                   .FixedRightOf(scaledBounds1, -150);

                // Placed against scaledBounds1's right edge, pulled back 150 units. It is the box
                // that AddDialogBG fills first, so the inner panel sits under every later element.
                ElementBounds BoundsPasswordInfo = ElementBounds
                    .Fixed(0, headerheightp + 20, 242.0, 52.0)
                    .FixedRightOf(scaledBounds1, -150);

                ElementBounds toolKeystoneBounds1 = ElementBounds
                        .Fixed((spriteSheetWidth1 + 60), (double)(offsety1 + headerheightp + 45), 111, 110)
                     .FixedRightOf(scaledBounds1, spriteSheetWidth1 + 40);

                ElementBounds bounds30 = (
                  ElementBounds.Fixed(
                    0.0,
                    0.0,
                    1000,
                    1000
                  ));

                ElementBounds toolKeystoneUpBounds = (
                  bounds30
                  .ForkBoundingParent()
                  .WithFixedPosition(
                    0,
                    30
                  )
                );

                // Same 400x550 size as the panel, but shifted 30 down so the background image
                // starts under the title bar.
                var bgbounds = ElementBounds.Fixed(0, 30, 400, 550);

                // Clear (left, x 76) and Apply (right, x 222) share one row at y 186, just below
                // the name input at y 146, which is 30 high.
                ElementBounds PasswordPrivateConfirmCancelElement = ElementBounds
                       .Fixed(76,
                            186,
                              100, 32
                            );

                ElementBounds PasswordPrivateConfirmAcceptElement = ElementBounds
                          .Fixed(222,
                            186,
                              100, 32
                            );

                int divTabs = 80;

                // The password toggle (x 64) and the private toggle (x 224) share row y 327. Each
                // toggle is an AddButton with EnumButtonStyle.None placed on the same bounds as
                // the red or green image added just before it, so which image appears depends on
                // the current flag.
                ElementBounds PasswordEnableElement = ElementBounds
                           .Fixed(64,
                                327,
                                  113, 32
                                );

                ElementBounds PasswordDisableElement = ElementBounds
                              .Fixed(224,
                                327,
                                  113, 32
                                );
                #region digit slider

                // Four columns 80 units apart, at x 65, 145, 225 and 305, carry digits 1 to 4 from
                // left to right, matching their order in the packet arguments. Up arrows sit at y
                // 383 and down arrows at y 503, each 32x32. The digit text between them, at x 49 +
                // 80n, is 64 wide, so its centre (49 + 32 = 81) lines up with the arrow centre (65
                // + 16 = 81).
                ElementBounds PasswordDigit1UpElement = ElementBounds
                               .Fixed(65,
                                383,
                                     32, 32
                                   );

                ElementBounds PasswordDigit1DownElement = ElementBounds
                           .Fixed(65,
                               503,
                                 32, 32
                               );


                ElementBounds PasswordDigit2UpElement = ElementBounds
                               .Fixed(145,
                                383,
                                     32, 32
                                   );

                ElementBounds PasswordDigit2DownElement = ElementBounds
                           .Fixed(145,
                               503,
                                 32, 32
                               );


                ElementBounds PasswordDigit3UpElement = ElementBounds
                               .Fixed(225,
                                383,
                                     32, 32
                                   );

                ElementBounds PasswordDigit3DownElement = ElementBounds
                           .Fixed(225,
                               503,
                                 32, 32
                               );


                ElementBounds PasswordDigit4UpElement = ElementBounds
                               .Fixed(305,
                                383,
                                     32, 32
                                   );

                ElementBounds PasswordDigit4DownElement = ElementBounds
                           .Fixed(305,
                               503,
                                 32, 32
                               );


                #endregion
                // The name section always appears: heading, input box, Apply and Clear. With the
                // lock on, the password heading, a red disable button, the arrows and the four
                // digits are shown. With the lock off, only a green enable button appears in that
                // slot. The private toggle appears only while the lock is on: red when the owner
                // lock is set, green otherwise. Digits and the name label are fixed text from
                // compose time, so they change only when the window is rebuilt.
                Composers["guidialog-namechange-main_rm"].AddDialogBG(BoundsPasswordInfo, true)
                   .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-gatewaybg.png"), bgbounds, Operator.Over)
                       .AddStaticText(Lang.Get("dravolor:gui-toolkeystone-gateway-name"),
                                                      CairoFont.WhiteDetailText().WithFontSize(20).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3)
                                               , ElementBounds.Fixed(86 + pad1 + 50, 44 + pad1, 250, 25)
                                       )
                       .AddTextInput(ElementStdBounds.Rowed(1.6f, 0, EnumDialogArea.None)
                                           .WithFixedSize(240, 30)
                                           .WithFixedPosition(80, 146), OnTextChanged, null, "searchbox1")

                       .AddSmallButton(
                                 Lang.Get("dravolor:gui-keystone-apply"),
                                 OnToggleRenameFamiliar, PasswordPrivateConfirmAcceptElement
                                )

                       .AddSmallButton(
                                Lang.Get("dravolor:gui-keystone-clear"),
                                OnToggleClearFamiliarName, PasswordPrivateConfirmCancelElement
                               )

                       .AddStaticText(Lang.Get("dravolor:gui-toolkeystone-gateway-password"),
                                        CairoFont.WhiteDetailText().WithFontSize(20).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3), ElementBounds.Fixed(66 + (double)pad1 + 5, 278 + pad1, 100, 25)
                                ).AddIf(IsPasswordLocked)

                .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonred.png"), PasswordEnableElement, Operator.Over)

                                .AddButton(
                                                 Lang.Get("dravolor:gui-keystone-disable"),
                                                 OnTogglePasswordDisable, PasswordEnableElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)
                       //digit 1
                       .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-up.png"), PasswordDigit1UpElement, Operator.Over)

                              .AddButton(
                                               Lang.Get(" "),
                                               OnToggleDigit1Up, PasswordDigit1UpElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)

                              .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-down.png"), PasswordDigit1DownElement, Operator.Over)

                              .AddButton(
                                               Lang.Get(" "),
                                               OnToggleDigit1Down, PasswordDigit1DownElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)
                       //digit 2
                       .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-up.png"), PasswordDigit2UpElement, Operator.Over)
                            .AddButton(
                                             Lang.Get(" "),
                                             OnToggleDigit2Up, PasswordDigit2UpElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)


                            .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-down.png"), PasswordDigit2DownElement, Operator.Over)

                          .AddButton(
                                           Lang.Get(" "),
                                           OnToggleDigit2Down, PasswordDigit2DownElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)
                       //digit 3
                       .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-up.png"), PasswordDigit3UpElement, Operator.Over)

                             .AddButton(
                                              Lang.Get(" "),
                                              OnToggleDigit3Up, PasswordDigit3UpElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)


                             .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-down.png"), PasswordDigit3DownElement, Operator.Over)

                               .AddButton(
                                                Lang.Get(" "),
                                                OnToggleDigit3Down, PasswordDigit3DownElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)

                       //digit 4
                       .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-up.png"), PasswordDigit4UpElement, Operator.Over)

                                .AddButton(
                                                 Lang.Get(" "),
                                                 OnToggleDigit4Up, PasswordDigit4UpElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)

                                .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonarrow-down.png"), PasswordDigit4DownElement, Operator.Over)

                                                                  .AddButton(
                                                 Lang.Get(" "),
                                                 OnToggleDigit4Down, PasswordDigit4DownElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None)

                                   .AddDynamicText(PasswordDigit1.ToString(),
                                        CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold).WithFontSize(40)
                                                 .WithOrientation(EnumTextOrientation.Center), ElementBounds.Fixed(49, 436, 64, 64)
                                    )
                                    .AddDynamicText(PasswordDigit2.ToString(),
                                        CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold).WithFontSize(40)
                                                 .WithOrientation(EnumTextOrientation.Center), ElementBounds.Fixed(129, 436, 64, 64)
                                    )
                                    .AddDynamicText(PasswordDigit3.ToString(),
                                        CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold).WithFontSize(40)
                                                 .WithOrientation(EnumTextOrientation.Center), ElementBounds.Fixed(209, 436, 64, 64)
                                    )
                                    .AddDynamicText(PasswordDigit4.ToString(),
                                        CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold).WithFontSize(40)
                                                 .WithOrientation(EnumTextOrientation.Center), ElementBounds.Fixed(289, 436, 64, 64)
                                    )
                                .EndIf().AddIf(!IsPasswordLocked)
                                .AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttongreen.png"), PasswordEnableElement, Operator.Over)

                                .AddButton(
                                                 Lang.Get("dravolor:gui-keystone-enable"),
                                                 OnTogglePasswordEnable, PasswordEnableElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None).EndIf().AddIf(IsPasswordLocked && IsLockedToPlayerUID)
                       .AddStaticText(Lang.Get("dravolor:gui-toolkeystone-gateway-private"),
                                        CairoFont.WhiteDetailText().WithFontSize(20).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3), ElementBounds.Fixed(66 + (double)pad1 + 50 + 130, 278 + pad1, 100, 25)
                                ).AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttonred.png"), PasswordDisableElement, Operator.Over)

                    .AddButton(
                                     Lang.Get("dravolor:gui-keystone-disable"),
                                     OnTogglePrivateDisable, PasswordDisableElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None).EndIf()
                    .AddIf(IsPasswordLocked && !IsLockedToPlayerUID)
                        .AddStaticText(Lang.Get("dravolor:gui-toolkeystone-gateway-private"),
                                        CairoFont.WhiteDetailText().WithFontSize(20).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3), ElementBounds.Fixed(66 + (double)pad1 + 50 + 130, 278 + pad1, 100, 25)
                                ).AddStaticImage(new AssetLocation("dravolor:dialogs/toolkeystone/toolkeystone-buttongreen.png"), PasswordDisableElement, Operator.Over)

                    .AddButton(
                                     Lang.Get("dravolor:gui-keystone-enable"),
                                     OnTogglePrivateEnable, PasswordDisableElement, CairoFont.WhiteDetailText().WithFontSize(16).WithWeight(FontWeight.Bold).WithColor(ColorUtil.WhiteArgbDouble).WithStroke(ColorUtil.BlackArgbDouble, 3).WithOrientation(EnumTextOrientation.Center), EnumButtonStyle.None).EndIf()

                      .AddDynamicText(Name,
                                       CairoFont.WhiteDetailText().WithWeight(FontWeight.Bold).WithFontSize(18)
                                                , ElementBounds.Fixed(90, 103, 250, 30)
                                   );

            }

            if (machinenameinput.Length > 0)
            {

            }

            #endregion
            // Finish

            Composers["guidialog-namechange-main_rm"].Compose();

            // Leaves no element focused after each rebuild. The name box therefore does not
            // capture input, and CaptureAllInputs returns false until the box is clicked.
            Composers["guidialog-namechange-main_rm"].UnfocusOwnElements();

        }

        /// <summary>
        /// Draws the library's import icon into a 25x25 area at the origin in the default dialog
        /// text colour. Its parameters match a custom-draw callback that takes a Cairo context, a
        /// surface and bounds.
        /// </summary>
        void onDrawIconConverToItem(Context ctx, ImageSurface surface, ElementBounds currentBounds)
        {
            capi.Gui.Icons.Drawimport_svg(ctx, 0, 0, 25, 25, GuiStyle.DialogDefaultTextColor);
        }

        /// <summary>
        /// Keeps Name in step with the input box on every change, without sending anything or
        /// rebuilding. The label at (90, 103) therefore keeps its old text until the next rebuild.
        /// </summary>
        private void OnTextChanged(string text)
        {
            Name = text;
        }


        private void OnTitleBarClose()
        {
            TryClose();
        }
        public override void OnGuiOpened()
        {
            base.OnGuiOpened();
            // Builds the elements before ComposeGuisData runs, the reverse of the order in
            // RunAllSetupDialogs. The values shown are the current properties, not a fresh read of
            // the item.
            ComposeGuis();
            ComposeGuisData();
        }
        public override void OnGuiClosed()
        {
            base.OnGuiClosed();
        }

        /// <summary>
        /// Sends an empty name, passing every other setting unchanged, whether or not a name was
        /// stored. The last two arguments of every sync call identify the local player: the
        /// client's UID, and the player name looked up through the entity's UID.
        /// </summary>
        private bool OnToggleClearFamiliarName()
        {
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                      "",
                      IsPasswordLocked,
                      PasswordDigit1,
                      PasswordDigit2,
                      PasswordDigit3,
                      PasswordDigit4,
                      IsLockedToPlayerUID,
                      PlayerUID,
                      capi.World.Player.PlayerUID,
                      Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            // The rebuild reads Name for its label, so without this the old name would still show
            // after clearing.
            Name = "";
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Sends only when the item has no stored name, or when its stored name differs from Name.
        /// For example, with "Gate A" stored, a Name of "Gate A" sends nothing, while "Gate B"
        /// sends once. The two conditions exclude each other, so at most one packet goes out per
        /// click.
        /// </summary>
        private bool OnToggleRenameFamiliar()
        {


            if (ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-name_rm") && !ItemKeystone.Attributes.GetString("item-attribute-toolkeystonegateway-name_rm").Equals(Name))
            {


                dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                          Name,
                          IsPasswordLocked,
                          PasswordDigit1,
                          PasswordDigit2,
                          PasswordDigit3,
                          PasswordDigit4,
                          IsLockedToPlayerUID,
                          PlayerUID,
                          capi.World.Player.PlayerUID,
                          Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            }
            //rename if i dont have name attribute set
            if (!ItemKeystone.Attributes.HasAttribute("item-attribute-toolkeystonegateway-name_rm"))
            {
                dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                          Name,
                          IsPasswordLocked,
                          PasswordDigit1,
                          PasswordDigit2,
                          PasswordDigit3,
                          PasswordDigit4,
                          IsLockedToPlayerUID,
                          PlayerUID,
                          capi.World.Player.PlayerUID,
                          Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            }
            // Runs even when nothing was sent, so Apply on an unchanged name still refreshes the
            // label.
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Turns the lock on with whatever digits are currently set, which is 0000 for a keystone
        /// that has no digit attributes. The private flag is left as it was.
        /// </summary>
        private bool OnTogglePasswordEnable()
        {
            IsPasswordLocked = true;
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }
        /// <summary>
        /// Turning the lock off also drops the owner-lock flag. This keeps the rule that the
        /// private toggle is only reachable while the password is on. PlayerUID itself is left
        /// unchanged and is still sent.
        /// </summary>
        private bool OnTogglePasswordDisable()
        {
            IsPasswordLocked = false;
            IsLockedToPlayerUID = false;
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName
                              );
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Binds the keystone to the local player. PlayerUID becomes this client's UID, the same
        /// value passed again as the sender UID argument.
        /// </summary>
        private bool OnTogglePrivateEnable()
        {
            IsLockedToPlayerUID = true;
            PlayerUID = capi.World.Player.PlayerUID;
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Clears both the flag and the owner UID, so a later enable stores whoever presses the
        /// button at that time.
        /// </summary>
        private bool OnTogglePrivateDisable()
        {
            IsLockedToPlayerUID = false;
            PlayerUID = "";
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Steps digit 1 up with wrap-around: 9 becomes 10, which resets to 0.
        /// </summary>
        private bool OnToggleDigit1Up()
        {
            PasswordDigit1++;
            if (PasswordDigit1 > 9)
            {
                PasswordDigit1 = 0;
            }
            // Sends on every step rather than waiting for a confirm, so the digits carried by the
            // packet follow each click. Name is sent too, so text typed in the name box but not
            // yet applied goes out with this packet.
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            // The digit text is fixed when the window is composed, so only this rebuild shows the
            // new value.
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Steps digit 1 down with wrap-around: 0 becomes -1, which resets to 9.
        /// </summary>
        private bool OnToggleDigit1Down()
        {
            PasswordDigit1--;
            if (PasswordDigit1 < 0)
            {
                PasswordDigit1 = 9;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Same wrap-up rule as digit 1, applied to the second column at x 145: 9 steps to 0.
        /// </summary>
        private bool OnToggleDigit2Up()
        {
            PasswordDigit2++;
            if (PasswordDigit2 > 9)
            {
                PasswordDigit2 = 0;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Wrap-down for the second digit: 0 steps to 9.
        /// </summary>
        private bool OnToggleDigit2Down()
        {
            PasswordDigit2--;
            if (PasswordDigit2 < 0)
            {
                PasswordDigit2 = 9;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Wrap-up for the third digit, column x 225: 9 steps to 0.
        /// </summary>
        private bool OnToggleDigit3Up()
        {
            PasswordDigit3++;
            if (PasswordDigit3 > 9)
            {
                PasswordDigit3 = 0;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Wrap-down for the third digit: 0 steps to 9.
        /// </summary>
        private bool OnToggleDigit3Down()
        {
            PasswordDigit3--;
            if (PasswordDigit3 < 0)
            {
                PasswordDigit3 = 9;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Wrap-up for the fourth digit, column x 305: 9 steps to 0.
        /// </summary>
        private bool OnToggleDigit4Up()
        {
            PasswordDigit4++;
            if (PasswordDigit4 > 9)
            {
                PasswordDigit4 = 0;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Wrap-down for the fourth digit: 0 steps to 9.
        /// </summary>
        private bool OnToggleDigit4Down()
        {
            PasswordDigit4--;
            if (PasswordDigit4 < 0)
            {
                PasswordDigit4 = 9;
            }
            dravolor.src.system.RMHelpers.SendPacketItemToolKeystoneSync(Player.World,
                              Name,
                              IsPasswordLocked,
                              PasswordDigit1,
                              PasswordDigit2,
                              PasswordDigit3,
                              PasswordDigit4,
                              IsLockedToPlayerUID,
                              PlayerUID,
                              capi.World.Player.PlayerUID,
                              Player.World.PlayerByUid(capi.World.Player.Entity.PlayerUID).PlayerName);
            RunAllSetupDialogs();
            return true;
        }

        /// <summary>
        /// Runs every frame while the dialog is active. If the hand slot is empty, or holds an item
        /// whose code path is not "toolkeystone-gateway", the dialog closes. Only the path part of
        /// the code is compared, and the test is on the item type, not on the stack passed to the
        /// constructor, so another gateway keystone in hand keeps the window open.
        /// </summary>
        public override void OnBeforeRenderFrame3D(float deltaTime)
        {
            if (!Player.ActiveHandItemSlot.Empty)
            {
                if (!Player.ActiveHandItemSlot.Itemstack.Collectible.Code.Path.Equals("toolkeystone-gateway"))
                {
                    this.TryClose();
                }
            }
            else
            {
                this.TryClose();
            }
        }

    }

}
