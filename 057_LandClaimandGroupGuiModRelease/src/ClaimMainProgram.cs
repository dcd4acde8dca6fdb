/*
 * Builds a client-side dialog that drives the land claim and group chat commands through buttons
 * and text boxes, and tracks a local copy of the claim being shaped. GoToState is the single entry
 * for every screen: it saves the window position, disposes the old composer, builds the chosen
 * screen and reopens the dialog. Text boxes write into string fields that button handlers splice
 * into command strings, which RunCommand sends as chat. OnPlayerChatMessage watches outgoing land
 * claim commands to create, resize or drop myClaimProgress. UpdateCurrentAreaText and
 * DrawOverlayHighlight read that shared object to refresh the volume label and the highlighted
 * box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace LandClaimandGroupGui.ModRelease;
// The main client dialog class and all methods for creating a in-game land claim GUI.
//
// This code creates a GUI for Vintage Story and also includes commands for land claims
public class ClaimMainProgram : GuiDialog
{
    /// <summary>
    /// GuiDialog uses this code to find the hotkey that toggles the dialog open and closed.
    /// </summary>
    public override string ToggleKeyCombinationCode => "openclaimgui";
    #region Fields
    
    // composer names for element refresh
    private const string HelpTextId = "helpText";
    private const string HelpScrollId = "helpScroll";
    
    // fields for user updating current area value text and overlay updates
    private int Increment = 1;
    /// <summary>
    /// Holds the last volume computed by UpdateCurrentAreaText; the claim screen uses it only for
    /// its starting label, so reopening that screen shows the previous total instead of zero.
    /// </summary>
    private int currentAreaSelected = 0;
    /// <summary>
    /// Bound to the claim screen's dynamic text each time that screen is composed; other screens
    /// leave the last reference here, so calls made on them write to an element that is no longer
    /// displayed.
    /// </summary>
    private GuiElementDynamicText currentAreaText;
    /// <summary>
    /// Shared by every screen except the help screen, and mutated by GoToState so each newly built
    /// screen opens where the previous one was left.
    /// </summary>
    private readonly ElementBounds dialogBounds;
    private readonly ElementBounds bgBounds;
    /// <summary>
    /// Shared between the claim screen buttons and the outgoing chat handler; null means no claim
    /// is in progress, and every reader checks for null before touching its positions.
    /// </summary>
    public ClaimInProgressClient myClaimProgress;
    
    //remember gui position after draws it
    private double lastGuiPosX = 0.0;
    /// <summary>
    /// Both start at 0.0, which passes the non-negative check in GoToState, so the very first
    /// screen is placed at fixed offset zero within its centre-middle alignment.
    /// </summary>
    private double lastGuiPosY = 0.0;
        
    // This is for determining 3d box overlay colors when selectCorner day time mode is clicked
    private readonly int createLandClaimDayTimeModeColor = ColorUtil.ToRgba(100, 255, 0, 0);
    
    // fields for user input data entry
    private string userInputGroupName = "";
    /// <summary>
    /// Claim number typed on the Manage Claims screen; it is kept across the move to the removal
    /// confirmation screen because the Confirm command there reuses it.
    /// </summary>
    private string userInputLandClaimInterger = "";
    private string userInputLandClaimDescription = "";
    private string userInputPlayerName = "";
    /// <summary>
    /// One text box value serves both the player and the group rows, so the same name is sent
    /// whether a player or a group button is pressed.
    /// </summary>
    private string userInputPlayersAndGroups = "";
    private string userInputOldGroupName = "";
    private string userInputNewGroupName = "";
    
    // day time mode for rendering box around claimed area when in 3rd person for making claims
    private bool daytimeOverlayEnabled = false;

    #endregion

    #region Init

    /// <summary>
    /// Both bound objects start as the same 575 by 431 box centred on screen; dialogBounds is the
    /// one whose fixed position is saved and restored between screens.
    /// </summary>
    public ClaimMainProgram(ICoreClientAPI capi) : base(capi)
    {
        this.capi = capi;
        dialogBounds = ElementBounds.Fixed(0, 0, 575, 431).WithAlignment(EnumDialogArea.CenterMiddle);
        bgBounds = ElementBounds.Fixed(0, 0, 575, 431).WithAlignment(EnumDialogArea.CenterMiddle);
        // Subscribed before the first screen is built, so outgoing land claim commands update
        // myClaimProgress for the whole life of the dialog, whether sent by the buttons or typed
        // by the player.
        capi.Event.OnSendChatMessage += OnPlayerChatMessage; //Use clientside only for chat messages
        // Building the main menu here also calls TryOpen, so creating the dialog makes it visible
        // immediately.
        GoToState(AppState.mainMenu);
        
    }

    /// <summary>
    /// Every screen change goes through here; the order is save position, dispose old composer,
    /// compose new screen, restore position, then open, and composing before restoring lets the new
    /// composer pick up the saved offsets.
    /// </summary>
    private void GoToState(AppState currentAppState)
    {
        //remember gui position when state closes then reposition it
        if (SingleComposer != null)
        {
            // The position is only captured when a composer already exists, so on the very first
            // call the initial zeros are kept.
            lastGuiPosX = dialogBounds.fixedX;
            lastGuiPosY = dialogBounds.fixedY;
            SingleComposer?.Dispose();
        }

        // Each case assigns a fresh SingleComposer; a value not listed here leaves no new composer
        // built, and TryOpen then runs on whatever the property holds after the dispose above.
        switch (currentAppState)
        {
            case AppState.mainMenu:
                ComposeMainMenu();
                break;
            case AppState.createOrAddToYourClaim:
                ComposeCreateOrAddToYourClaim();
                break;
            case AppState.groupAndPLayerSettings:
                ComposeGroupAndPlayerSettings();
                break;
            case AppState.manageClaims:
                ComposeManageClaims();
                break;
            case AppState.groupCommands:
                ComposeGroupCommands();
                break;
            case AppState.renameGroup:
                ComposeRenameGroup();
                break;
            case AppState.helpScreen:
                ComposeHelpScreen();
                break;
            case AppState.groupAndPlayerSettings2:
                ComposeGroupAndPlayerSettings2();
                break;
            case AppState.confirmLandRemoval:
                ComposeConfirmClaimRemoval();
                break;
        }
        // After SingleComposer is created, adjust position
        if (lastGuiPosX >= 0 && lastGuiPosY >= 0)
        {
            // Writing the fixed offsets and recalculating world bounds moves the freshly composed
            // screen to where the user left the previous one, for example a window dragged to X
            // 40, Y 120 reopens there.
            dialogBounds.fixedX = lastGuiPosX;
            dialogBounds.fixedY = lastGuiPosY;
            dialogBounds.CalcWorldBounds();
        }
        // Called after every screen change, so buttons that switch screens also reopen a dialog
        // that was otherwise closed.
        TryOpen();
    }

    #endregion
    
    #region Compose State Methods

    /// <summary>
    /// Lays out a two by two grid of large buttons: left column at X 36 and right at X 302, rows at
    /// Y 141 and Y 271, each 230 by 111.
    /// </summary>
    private void ComposeMainMenu()
    {
        const int buttonWidth = 230;
        const int buttonHeight = 111;

        const int leftButtonX = 36;
        const int rightButtonX = 302;
        const int firstRowY = 141;
        const int secondRowY = 271;
        
        // The composer key is passed to CreateCompo together with the shared dialogBounds, so this
        // screen follows the saved window position.
        SingleComposer = capi.Gui
            .CreateCompo("Claimgui", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Main Menu", () => TryClose())
            .AddStaticText("Welcome to the Land Claim and Group GUI.", CairoFont.WhiteSmallText(), ElementBounds.Fixed(25, 60, 350, 25))
            
            .AddButton("Create Land Claim", () =>
            {
                // Sending the new-claim command first lets the chat handler reset myClaimProgress
                // before the claim screen reads it.
                RunCommand("/land claim new");
                GoToState(AppState.createOrAddToYourClaim);
                return true;
            }, ElementBounds.Fixed(leftButtonX, firstRowY, buttonWidth, buttonHeight))
            .AddButton("Manage Claims", () =>
            {
                GoToState(AppState.manageClaims);
                return true;
            }, ElementBounds.Fixed(rightButtonX, firstRowY, buttonWidth, buttonHeight))
            .AddButton("Create Group", () =>
            {
                GoToState(AppState.groupCommands);
                return true;
            }, ElementBounds.Fixed(leftButtonX, secondRowY, buttonWidth, buttonHeight))
            .AddButton("Help Screen", () =>
            {
                GoToState(AppState.helpScreen);
                return true;
            }, ElementBounds.Fixed(rightButtonX, secondRowY, buttonWidth, buttonHeight))
            .Compose();
    }
    
    /// <summary>
    /// Builds the claim shaping screen: corner buttons record start and end positions, twelve grow
    /// and shrink buttons send a direction with the current Increment, and increment buttons change
    /// that step size.
    /// </summary>
    private void ComposeCreateOrAddToYourClaim()
    {
        // Element positions
        double row1ColX = 175.38;
        // The names describe the grid loosely; several of these X values are also passed as Y
        // coordinates in the direction button bounds below.
        double row1ColY = 232.88;
        double row1ColZ = 291.81;
        double row1ColW = 353.63;
        double row1Y = 194.06;

        double row2ColX = 271.69;
        double row2ColY = 349.63;
        double row2ColZ = 435.56;
        double row2ColW = 513.19;
        double row2Y = 194.06;

        double leftCommand = 244.38;

        // Button Size
        int buttonWidth = 48;
        int buttonHeigth = 45;

        // A local captured by the Starting and Opposing handlers, so it resets to false each time
        // this screen is rebuilt and Starting must be pressed again before Opposing works.
        bool hasSetStartPoint = false;
        // Colour channels are given as fractions from 0 to 1 in red, green, blue, alpha order,
        // giving a fully opaque green text style reused for the tip and the area value.
        CairoFont greenSmallText = CairoFont.WhiteSmallText().WithColor([0, 1, 0, 1]);

        // The dynamic text registered under the key currentAreaText is fetched after Compose and
        // stored in the currentAreaText field so later updates can change it.
        SingleComposer = capi.Gui
            .CreateCompo("Create or Add to Your Claim", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Claim: Create or Add To Your Claim", () => TryClose())
            .AddStaticText("Pick your Starting and Opposing corner, adjust size, Add, then Continue.",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(16, 50, 536, 30))
            
            .AddStaticText(
                "To Add to Existing Claim. \r\n" +
                 "Go to the Main Menu and Manage Claims.\r\n" +
                 " \r\n" +
                 "Load the Claim First. Claims must be touching but not intersection.\r\n" +
                 " \r\n" +
                 "Then add.",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(18.69, 80.5, 181.13, 165.31))
            .AddStaticText("To prevent a digout make sure you claim the ground below the claim ", 
                greenSmallText, ElementBounds.Fixed(222.81, 80.5, 338, 37))
            .AddStaticText("Current Total Area Marked: ", CairoFont.WhiteDetailText(),
                ElementBounds.Fixed(222.81, 122.19, 190, 18))
            .AddStaticText("Up", CairoFont.WhiteDetailText(), ElementBounds.Fixed(218.5, 168.19, 20, 17))
            .AddStaticText("Up", CairoFont.WhiteDetailText(), ElementBounds.Fixed(218.5, 168.19, 20, 17))
            .AddStaticText("Down", CairoFont.WhiteDetailText(), ElementBounds.Fixed(327.75, 168.19, 39, 17))
            .AddStaticText("Increments Levels", CairoFont.WhiteDetailText(), ElementBounds.Fixed(434.13, 168.19, 123, 17))
            
            .AddDynamicText($"{currentAreaSelected} m³", greenSmallText,
                ElementBounds.Fixed(429.81, 122.19, 122.19, 24.44), key:"currentAreaText")
            
            .AddButton("U+", () =>
            {
                // Increment is read at click time, so after pressing the 10 button this sends grow
                // up 10 rather than the value in effect when the screen was built.
                string command = $"/land claim grow up {Increment}";
                RunCommand(command);
                // Sending the command resizes the client copy through the chat handler, so the area
                // label and overlay follow each button press.
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColX, row1Y, buttonWidth, buttonHeigth))
            .AddButton("U-", () =>
            {
                string command = $"/land claim shrink up {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColY, row1Y, buttonWidth, buttonHeigth))

            .AddButton("D+", () =>
            {
                string command = $"/land claim grow down {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColZ, row1Y, buttonWidth, buttonHeigth))
            .AddButton("D-", () =>
            {
                string command = $"/land claim shrink down {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColW, row1Y, buttonWidth, buttonHeigth))
        
            .AddButton("N+", () =>
            {
                string command = $"/land claim grow north {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColX, row2ColX, buttonWidth, buttonHeigth))
            .AddButton("N-", () =>
            {
                string command = $"/land claim shrink north {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColY, row2ColX, buttonWidth, buttonHeigth))
            
            .AddButton("S+", () =>
            {
                string command = $"/land claim grow south {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColZ, row2ColX, buttonWidth, buttonHeigth))
            .AddButton("S-", () =>
            {
                string command = $"/land claim shrink south {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColW, row2ColX, buttonWidth, buttonHeigth))
            
            .AddButton("W+", () =>
            {
                string command = $"/land claim grow west {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColX, row2ColY, buttonWidth, buttonHeigth))
            .AddButton("W-", () =>
            {
                string command = $"/land claim shrink west {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColY, row2ColY, buttonWidth, buttonHeigth))
            
            .AddButton("E+", () =>
            {
                string command = $"/land claim grow east {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColZ, row2ColY, buttonWidth, buttonHeigth))
            .AddButton("E-", () =>
            {
                string command = $"/land claim shrink east {Increment}";
                RunCommand(command);
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(row1ColW, row2ColY, buttonWidth, buttonHeigth))
            .AddButton("1", () =>
            {
                // Only changes the step size; nothing is sent and the area label does not change
                // until a direction button is pressed.
                RunIncrementChange(1);
                return true;
            }, ElementBounds.Fixed(row2ColZ, row2Y, buttonWidth, buttonHeigth))
            .AddButton("5", () =>
            {
                RunIncrementChange(5);
                return true;
            }, ElementBounds.Fixed(row2ColW, row2Y, buttonWidth, buttonHeigth))
            .AddButton("10", () =>
            {
                RunIncrementChange(10);
                return true;
            }, ElementBounds.Fixed(row2ColZ, leftCommand, buttonWidth, buttonHeigth))
            .AddButton("20", () =>
            {
                RunIncrementChange(20);
                return true;
            }, ElementBounds.Fixed(row2ColW, leftCommand, buttonWidth, buttonHeigth))
            .AddButton("Starting", () =>
            {
                // Creates a progress object if none exists, so the start point can be recorded
                // even if the new-claim command was never sent from this dialog.
                if (myClaimProgress == null)
                    myClaimProgress = new ClaimInProgressClient();
                
                // The command is sent before the position is taken; StartPos is then written
                // directly from the player's current block, so it does not rely on the chat
                // handler to record it.
                RunCommand("/land claim start");
                // Copy gives the stored start its own BlockPos, so later player movement does not
                // shift the recorded corner.
                myClaimProgress.StartPos = capi.World.Player.Entity.Pos.AsBlockPos.Copy();
                hasSetStartPoint = true;
                return true;
            }, ElementBounds.Fixed(17.25, 245.81, 125.06, 33.06))
            .AddButton("Opposing", () =>
            {
                // Guards against recording an end without a start on this screen; it returns true
                // so the click still counts as handled even though nothing is sent.
                if (!hasSetStartPoint)
                {
                    capi.ShowChatMessage("Set your starting point first");
                    return true;
                }
                
                // If myClaimProgress was cleared meanwhile, for example by an add or cancel, the
                // end command is still sent but no local end position is stored.
                RunCommand("/land claim end");
                if (myClaimProgress != null)
                {
                    myClaimProgress.EndPos = capi.World.Player.Entity.Pos.AsBlockPos.Copy();
                }
            
                // With both corners now set this computes the first volume; if either is missing
                // the update returns without changing the label.
                UpdateCurrentAreaText();
                return true;
            }, ElementBounds.Fixed(17.25, 291.81, 123.63, 38.81))
            .AddButton("Add", () =>
            {
                // Adding ends the local claim in the chat handler, so the red box is cleared here
                // to stop it showing a claim that no longer exists on the client.
                RunCommand("/land claim add");
                ClearOverlayHighLight();
                return true;
            }, ElementBounds.Fixed(15.81, 345.0, 125.06, 48.88))
            
            .AddButton("Continue", () =>
            {
                // Moves on to permissions and saving; no command is sent, so the claim stays in
                // progress for the next screen.
                GoToState(AppState.groupAndPLayerSettings);
                return true;
            }, ElementBounds.Fixed(row2ColZ, 306.19, 125.06, 35.94))
            .AddButton("Cancel", () =>
            {
                // Cancelling clears myClaimProgress in the chat handler before the main menu is
                // shown.
                RunCommand("/land claim cancel");
                GoToState(AppState.mainMenu);
                return true;
            }, ElementBounds.Fixed(row2ColZ, 356.5, 125.06, 35.94))
            
            .AddToggleButton("Daytime Mode", CairoFont.SmallButtonText(), OnToggleDrawHighlightBoxArea, 
                ElementBounds.Fixed(209, 140.63, 164, 21))
            
           .Compose();
        
        // Set up the text element
        currentAreaText = SingleComposer.GetDynamicText("currentAreaText");
        
    }
    
    /// <summary>
    /// Builds the permissions screen reached from claim creation; one text box feeds player and
    /// group grant or revoke commands, another feeds the description sent by Save, and Back returns
    /// to claim shaping.
    /// </summary>
    private void ComposeGroupAndPlayerSettings()
    {
        // buttons height and widths
        double buttonHeight = 37.38;
        double allButtonWidth = 61.81;
        double useUseButtonWidth = 97.75;
        double useButtonHeight = 41.69;
        
        // row and column X layout
        double row1Col1X = 14.38;
        double row1Col2X = 100.63;
        double row1Col3X = 178.25;
        double row3X = 140.88;

        double player_Title_Y = 244.38;
        double rowY1 = 278.88;
        double rowY3 = 365.13;

        SingleComposer = capi.Gui
            .CreateCompo("Group and Player Settings", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Claim: Group and Player Settings", () => TryClose())

            .AddStaticText("First, apply groups or players. Then, land claim description and save. \r\n" +
                           "To change save claims go to the main menu under Manage Claims.", 
                            CairoFont.WhiteDetailText(), ElementBounds.Fixed(14.38, 47.44, 547.69, 35.94))
            .AddStaticText("Player or Groups Input:\r\n Previous " + userInputPlayersAndGroups,
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(15.81, 93.44, 215.63, 28.75))
            .AddStaticText("All = Full Build Rights\r\n" +
                           "Use = Unable to Break or Place Blocks but can access inventories",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(15.81, 186.88, 241.5, 51.75))
            .AddStaticText("Players", CairoFont.WhiteSmallText(), 
                ElementBounds.Fixed(96.31, player_Title_Y, 74.75, 34.5))
            .AddStaticText("Groups", CairoFont.WhiteSmallText(), 
                ElementBounds.Fixed(94.88, 330.63, 74.75, 34.5))
            .AddStaticText("Allow Use Everyone Default =\r\nFalse", CairoFont.WhiteSmallText(), 
                ElementBounds.Fixed(323.44, 93.44, 227.13, 40.25))
            .AddStaticText("Land Claim Description:\r\n Previous " + userInputLandClaimDescription, CairoFont.WhiteDetailText(), 
                ElementBounds.Fixed(323.44, 244.38, 157, 17))
            
            .AddTextInput(ElementBounds.Fixed(16, 125, 227.13, 43.13), 
                text => { userInputPlayersAndGroups = text; })
            .AddTextInput(ElementBounds.Fixed(323.44, 274.56, 227.13, 37.38), 
                text => { userInputLandClaimDescription = text; })
            
            .AddButton("All", () =>
            {
                // The typed name is inserted as is between the command and the level, so an empty
                // box sends grant followed directly by all with no name.
                RunCommand("/land claim grant " + userInputPlayersAndGroups + " all");
                return true;
            }, ElementBounds.Fixed(row1Col1X, rowY1, allButtonWidth, buttonHeight))
            .AddButton("Use", () =>
            {
                RunCommand("/land claim grant " + userInputPlayersAndGroups + " use");
                return true;
            }, ElementBounds.Fixed(row1Col2X, rowY1, allButtonWidth, buttonHeight))
            .AddButton("Revoke", () =>
            {
                RunCommand("/land claim revoke " + userInputPlayersAndGroups);
                return true;
            }, ElementBounds.Fixed(row1Col3X, rowY1, 90, buttonHeight))
            .AddButton("All", () =>
            {
                // The group row reuses the same text box as the player row, switching only the
                // command word to grantgroup or revokegroup.
                RunCommand("/land claim grantgroup " + userInputPlayersAndGroups + " all");
                return true;
            }, ElementBounds.Fixed(row1Col1X, rowY3, allButtonWidth, buttonHeight))
            .AddButton("Use", () =>
            {
                RunCommand("/land claim grantgroup " + userInputPlayersAndGroups + " use");
                return true;
            }, ElementBounds.Fixed(row1Col2X, rowY3, allButtonWidth, buttonHeight))
            .AddButton("Revoke", () =>
            {
                RunCommand("/land claim revokegroup " + userInputPlayersAndGroups);
                return true;
            }, ElementBounds.Fixed(row1Col3X, rowY3, 90, buttonHeight))
            
            .AddButton("True", () =>
            {
                // Sends the allow-use-everyone switch on; False below sends it off, and the label
                // states the default is off.
                RunCommand("/land claim allowuseeveryone on");
                return true;
            }, ElementBounds.Fixed(324.88, row3X, useUseButtonWidth, useButtonHeight))
            .AddButton("False", () =>
            {
                RunCommand("/land claim allowuseeveryone off"); 
                return true;
            }, ElementBounds.Fixed(455.69, 139.44, useUseButtonWidth, useButtonHeight))
            .AddButton("Create A Group", () =>
            {
                GoToState(AppState.groupCommands);
                return true;
            }, ElementBounds.Fixed(323.44, 196.94, 227.13, 37.38))
            .AddButton("Save", () =>
            { 
                // The description is appended as one string, and the save command also makes the
                // chat handler clear myClaimProgress.
                RunCommand("/land claim save " +  userInputLandClaimDescription);
                // Clears the claim number from Manage Claims; the description and player fields
                // keep their values and show up in the Previous labels next time.
                userInputLandClaimInterger = ""; // reset this
                return true;
            }, ElementBounds.Fixed(323.44, 327.75, 227.13, 37.38))
            
            .AddButton("Back", () =>
            {
                // Returning rebuilds the claim screen, which resets its start-point flag, while
                // myClaimProgress keeps whatever corners it had.
                GoToState(AppState.createOrAddToYourClaim);
                return true;
            }, ElementBounds.Fixed(324.88, 373.75, useUseButtonWidth, 41.69))
            .AddButton("Menu", () =>
            {
                GoToState(AppState.mainMenu);
                return true;
            }, ElementBounds.Fixed(445.63, 373.75, useUseButtonWidth, 41.69))
            
            .Compose();
    }
    
    /// <summary>
    /// Same permissions screen as ComposeGroupAndPlayerSettings, built for the Manage Claims path;
    /// it differs only in the Previous label wording and in Back returning to Manage Claims.
    /// </summary>
    private void ComposeGroupAndPlayerSettings2()
    {
        // buttons height and widths
        double buttonHeight = 37.38;
        double allButtonWidth = 61.81;
        double useUseButtonWidth = 97.75;
        double useButtonHeight = 41.69;
        
        // row and column X layout
        double row1Col1X = 14.38;
        double row1Col2X = 100.63;
        double row1Col3X = 178.25;
        double row3X = 140.88;

        double player_Title_Y = 244.38;
        double rowY1 = 278.88;
        double rowY3 = 365.13;

        SingleComposer = capi.Gui
            .CreateCompo("Group and Player Settings", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Claim: Group and Player Settings", () => TryClose())

            .AddStaticText("First, apply groups or players. Then, land claim description and save. \r\n" +
                           "To change save claims go to the main menu under Manage Claims.", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(14.38, 47.44, 547.69, 35.94))
            .AddStaticText("Player or Groups Input:\r\nPrevious: " + userInputPlayersAndGroups,
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(15.81, 93.44, 215.63, 28.75))
            .AddStaticText("All = Full Build Rights\r\n" +
                           "Use = Unable to Break or Place Blocks but can access inventories",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(15.81, 186.88, 241.5, 51.75))
            .AddStaticText("Players", CairoFont.WhiteSmallText(), 
                ElementBounds.Fixed(96.31, player_Title_Y, 74.75, 34.5))
            .AddStaticText("Groups", CairoFont.WhiteSmallText(), 
                ElementBounds.Fixed(94.88, 330.63, 74.75, 34.5))
            .AddStaticText("Allow Use Everyone Default =\r\nFalse", CairoFont.WhiteSmallText(), 
                ElementBounds.Fixed(323.44, 93.44, 227.13, 40.25))
            .AddStaticText("Land Claim Description:\r\nPrevious: " + userInputLandClaimDescription, CairoFont.WhiteDetailText(), 
                ElementBounds.Fixed(323.44, 244.38, 157, 17))
            
            .AddTextInput(ElementBounds.Fixed(16, 125, 227.13, 43.13), 
                text => { userInputPlayersAndGroups = text; })
            .AddTextInput(ElementBounds.Fixed(323.44, 274.56, 227.13, 37.38), 
                text => { userInputLandClaimDescription = text; })
            
            .AddButton("All", () =>
            {
                RunCommand("/land claim grant " + userInputPlayersAndGroups + " all");
                return true;
            }, ElementBounds.Fixed(row1Col1X, rowY1, allButtonWidth, buttonHeight))
            .AddButton("Use", () =>
            {
                RunCommand("/land claim grant " + userInputPlayersAndGroups + " use");
                return true;
            }, ElementBounds.Fixed(row1Col2X, rowY1, allButtonWidth, buttonHeight))
            .AddButton("Revoke", () =>
            {
                RunCommand("/land claim revoke " + userInputPlayersAndGroups);
                return true;
            }, ElementBounds.Fixed(row1Col3X, rowY1, 90, buttonHeight))
            .AddButton("All", () =>
            {
                RunCommand("/land claim grantgroup " + userInputPlayersAndGroups + " all");
                return true;
            }, ElementBounds.Fixed(row1Col1X, rowY3, allButtonWidth, buttonHeight))
            .AddButton("Use", () =>
            {
                RunCommand("/land claim grantgroup " + userInputPlayersAndGroups + " use");
                return true;
            }, ElementBounds.Fixed(row1Col2X, rowY3, allButtonWidth, buttonHeight))
            .AddButton("Revoke", () =>
            {
                RunCommand("/land claim revokegroup " + userInputPlayersAndGroups);
                return true;
            }, ElementBounds.Fixed(row1Col3X, rowY3, 90, buttonHeight))
            .AddButton("True", () =>
            {
                RunCommand("/land claim allowuseeveryone on");
                return true;
            }, ElementBounds.Fixed(324.88, row3X, useUseButtonWidth, useButtonHeight))
            .AddButton("False", () =>
            {
                RunCommand("/land claim allowuseeveryone off"); 
                return true;
            }, ElementBounds.Fixed(455.69, 139.44, useUseButtonWidth, useButtonHeight))
            .AddButton("Create A Group", () =>
            {
                GoToState(AppState.groupCommands);
                return true;
            }, ElementBounds.Fixed(323.44, 196.94, 227.13, 37.38))
            .AddButton("Save", () =>
            { 
                RunCommand("/land claim save " +  userInputLandClaimDescription);
                userInputLandClaimInterger = ""; // reset this
                return true;
            }, ElementBounds.Fixed(323.44, 327.75, 227.13, 37.38))
            
            .AddButton("Back", () =>
            {
                // Back goes to Manage Claims here, matching the screen that opened this copy.
                GoToState(AppState.manageClaims);
                return true;
            }, ElementBounds.Fixed(324.88, 373.75, useUseButtonWidth, 41.69))
            .AddButton("Menu", () =>
            {
                GoToState(AppState.mainMenu);
                return true;
            }, ElementBounds.Fixed(445.63, 373.75, useUseButtonWidth, 41.69))
            
            .Compose();
    }

    /// <summary>
    /// Builds the group screen: a group name box and a player name box feed group commands, and
    /// buttons also lead to the rename screen, the main menu and claim permissions.
    /// </summary>
    private void ComposeGroupCommands()
    {
        double col1 = 21.6;
        double col2 = 102.24;
        double col3 = 182.88;

        double row1 = 164;
        double row2 = 208.8;
        double row3 = 252;
        double row4 = 292.32;
        double row8 = 351.36;

        double butWidth = 70;
        double butHeight = 34.56;

        double row8Width = 102.24;
        double row8HeightButton = 65;

        double charLength = 187.2;
        double charHeight = 46.08;
        CairoFont buttonFont = CairoFont.SmallButtonText();

        SingleComposer = capi.Gui
            .CreateCompo("ComposeMangeClaims", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Group Commands", () => TryClose())
            .AddStaticText(
                "Both Group and Player Name must be filled in to modify a player", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(67.68, 46, 440.64, 18.72))
            
            //Row 1 Titles
            .AddStaticText("Enter Group Name", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(62, 75, 134, 19))
            .AddStaticText("Player Name", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(390, 75, 100, 19))
            
            //Row 4 Titles
            .AddStaticText("Join Policy. Must be done while group chat is open", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(62, 255, 179.2, 32))
            
            //Row5 Titles
            .AddStaticText("Grant Operator Status?", CairoFont.WhiteDetailText(), 
                ElementBounds.Fixed(360, 217, 167, 26))
            .AddStaticText("Change Groups Names", CairoFont.WhiteDetailText(), 
                ElementBounds.Fixed(360, 311, 166, 27))
            
            // INPUTS
            .AddTextInput(ElementBounds.Fixed(34.56, 93.6, charLength, charHeight), 
                text => { userInputGroupName = text; })
            .AddTextInput(ElementBounds.Fixed(341.28, 93.6, charLength, charHeight), 
                text => { userInputPlayerName = text; })
            
            .AddButton("Create", () =>
            {
                // Create, disband, accept, leave, join and confirm use only the group name;
                // invite, kick, op and de-op add the player name after it.
                RunCommand("/group create " +  userInputGroupName);
                return true;
            }, ElementBounds.Fixed(col1, row1, butWidth, butHeight), buttonFont)
            .AddButton("List", () =>
            {
                RunCommand("/group list");
                return true;
            }, ElementBounds.Fixed(332, row1, butWidth, butHeight), buttonFont)
            .AddButton("Disband", () =>
            {
                // Disband is followed by the separate Confirm button, which sends confirmdisband
                // with the same group name.
                RunCommand("/group disband " + userInputGroupName);
                return true;
            }, ElementBounds.Fixed(col3, row1, butWidth, butHeight), buttonFont)
            .AddButton("Invite", () =>
            {
                // Needs both boxes filled; with the player box empty the command ends with a
                // trailing space and no player.
                RunCommand("/group invite " + userInputGroupName + " " + userInputPlayerName);
                return true;
            }, ElementBounds.Fixed(402, row1, butWidth, butHeight), buttonFont)
            .AddButton("Kick", () =>
            {
                RunCommand("/group kick " + userInputGroupName + " " + userInputPlayerName);
                return true;
            }, ElementBounds.Fixed(471, row1, butWidth, butHeight), buttonFont)
            
            .AddButton("Accept", () =>
            {
                RunCommand("/group acceptinvite " +  userInputGroupName);
                return true;
            }, ElementBounds.Fixed(col2, row1, butWidth, butHeight), buttonFont)
            .AddButton("Leave", () =>
            {
                RunCommand("/group leave " +  userInputGroupName);
                return true;
            }, ElementBounds.Fixed(col1, row2, butWidth, butHeight), buttonFont)
            .AddButton("Join", () =>
            {
                RunCommand("/group join " +  userInputGroupName);
                return true;
            }, ElementBounds.Fixed(col2, row2, butWidth, butHeight), buttonFont)
            .AddButton("Confirm", () =>
            {
                // Sends the confirmdisband step for the name currently in the box, so the name
                // must still match the one passed to Disband.
                RunCommand("/group confirmdisband " +  userInputGroupName);
                return true;
            }, ElementBounds.Fixed(col3, row2, butWidth, butHeight), buttonFont)
            .AddButton("OP", () =>
            {
                RunCommand("/group op " +  userInputGroupName + " " + userInputPlayerName);
                return true;
            }, ElementBounds.Fixed(364.32, row3, butWidth, butHeight), buttonFont)
            .AddButton("De-Op", () =>
            {
                RunCommand("/group deop " +  userInputGroupName + " " + userInputPlayerName);
                return true;
            }, ElementBounds.Fixed(456.48, row3, butWidth, butHeight), buttonFont)
            .AddButton("Invite", () =>
            {
                // The join policy commands carry no group name, so they act on whatever group the
                // game treats as current, which the label ties to an open group chat.
                RunCommand("/group joinpolicy inviteonly");
                return true;
            }, ElementBounds.Fixed(56.16, row4, butWidth, butHeight), buttonFont)
            .AddButton("Everyone", () =>
            {
                RunCommand("/group joinpolicy everyone");
                return true;
            }, ElementBounds.Fixed(148.32, row4, 72, butHeight), buttonFont)
            .AddButton("MainMenu", () =>
            {
                // Neither navigation button clears the typed group or player names, so they
                // reappear in the fields only if the input boxes are given them again.
                GoToState(AppState.mainMenu);
                return true;
            }, ElementBounds.Fixed(84.96, row8, row8Width, row8HeightButton), buttonFont)
            
            .AddButton("Back: Claim Group\r\nand User Settings", () =>
            {
                // Leads to the claim-creation permissions copy, whose Back goes to claim shaping,
                // regardless of which permissions copy opened this screen.
                GoToState(AppState.groupAndPLayerSettings);
                return true;
            }, ElementBounds.Fixed(217.44, row8, row8Width, row8HeightButton), buttonFont)
            .AddButton("Rename", () =>
            {
                GoToState(AppState.renameGroup);
                return true;
            }, ElementBounds.Fixed(414.72, row8, row8Width, row8HeightButton), buttonFont)
            .Compose();
    }

    /// <summary>
    /// Builds the claim management screen: the typed claim number is passed to list, load and free
    /// commands, and buttons lead to permissions, adding to a claim or removal confirmation.
    /// </summary>
    private void ComposeManageClaims()
    {
        double toggleSize = 135;
        double buttonWidth = 105;
        double buttonheight = 50.4;
        
        SingleComposer = capi.Gui
            .CreateCompo("MangeClaims", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Manage Claims", () => TryClose())
            .AddStaticText("Your claim information will generate in the text chat box. Input the integer number for the claim to load it. If its not empty then it will generate infomation for just that claim.",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(58, 46, 446, 55))
            .AddStaticText("Once Loaded go to Group and Player Settings\r\nOr Add to add to a existing claim\r\n",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(108, 173, 328, 37))
            .AddStaticText("To remove your claim click Remove then click Confirm",
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(99.36, 290.88, 397.44, 30.24))
            .AddTextInput(ElementBounds.Fixed(260.64, 110.88, 44.64, 50.4), 
                text => { userInputLandClaimInterger = text; })
            .AddButton("List", () =>
            {
                // The number is appended after a space; with the box empty the command is sent as
                // land list followed only by that space.
                RunCommand("/land list " + userInputLandClaimInterger);
                return true;
            }, ElementBounds.Fixed(toggleSize, 110.88, buttonWidth, buttonheight))
            .AddButton("Load", () =>
            { 
                // Loading makes the chosen claim the one the following permission, add or free
                // commands apply to.
                RunCommand("/land claim load " + userInputLandClaimInterger); 
                return true;
            }, ElementBounds.Fixed(334.08, 110.88, buttonWidth, buttonheight))
            .AddButton(" Player and Group Settings", () =>
            {
                // The screen switch runs before the number is cleared; the new screen does not
                // read the number, so the order has no effect on it.
                GoToState(AppState.groupAndPlayerSettings2);
                userInputLandClaimInterger = ""; // reset this
                return true;
            }, ElementBounds.Fixed(105.0, 217.44, 205, 48.96), CairoFont.WhiteSmallText())
            .AddButton("Add", () =>
            {
                GoToState(AppState.createOrAddToYourClaim);
                userInputLandClaimInterger = ""; // reset this
                return true;
            }, ElementBounds.Fixed(335.52, 216.0, buttonWidth, buttonheight))
            .AddButton("Remove", () =>
            {
                // Sends the first free step and moves to the confirmation screen while keeping the
                // number, because Confirm there needs it to send the second step.
                RunCommand("/land free " + userInputLandClaimInterger);
                GoToState(AppState.confirmLandRemoval);
                return true;
            }, ElementBounds.Fixed(128.0, 327, buttonWidth, buttonheight))
            .AddButton("Cancel", () =>
            {
                // Besides the server command, this clears myClaimProgress in the chat handler.
                RunCommand("/land claim cancel");
                return true;
            }, ElementBounds.Fixed(350.0, 327, buttonWidth, buttonheight))
            .AddButton("Back", () =>
            {
                GoToState(AppState.mainMenu);
                userInputLandClaimInterger = ""; // reset this
                return true;
            }, ElementBounds.Fixed(463.68, 362.88, buttonWidth, buttonheight))
            .Compose();
    }

    /// <summary>
    /// Builds the removal confirmation: Confirm repeats the free command with the stored claim
    /// number and the word confirm, and Back clears that number.
    /// </summary>
    private void ComposeConfirmClaimRemoval()
    {
        double width = 105;
        double heigth = 50.4;

        SingleComposer = capi.Gui
            .CreateCompo("RenameGroup", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Group Commands", () => TryClose())
            .AddStaticText(
                "Pressing Confirm will permanently remove the claim. This action can not be undone.", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(165, 105, 221, 58))
            .AddButton("Confirm", () =>
            {
                // Relies on userInputLandClaimInterger still holding the number from Manage
                // Claims; for claim 3 this sends land free 3 confirm.
                RunCommand("/land free " + userInputLandClaimInterger + " confirm");
                GoToState(AppState.manageClaims);
                return true;
            }, ElementBounds.Fixed(159, 182, 194, 80))
            .AddButton("Back", () =>
            {
                // Clearing the number after backing out means a later Confirm cannot resend an old
                // number without it being typed again.
                GoToState(AppState.manageClaims);
                userInputLandClaimInterger = ""; // reset this
                return true;
            }, ElementBounds.Fixed(463.68, 362.88, width, heigth))
            .Compose();
    }

    /// <summary>
    /// Builds the rename screen; the old and new names go to group rename in that order, separated
    /// by single spaces.
    /// </summary>
    private void ComposeRenameGroup()
    {
        double buttonWidth = 97.92;
        double buttonHeight = 50.4;
        double mainMenuY = 358.56;
        
        SingleComposer = capi.Gui
            .CreateCompo("RenameGroup", dialogBounds)
            .AddShadedDialogBG(bgBounds)
            .AddDialogTitleBar("Group Commands", () => TryClose())
            .AddStaticText(
                "To Rename your need to enter old name here and new name below", 
                CairoFont.WhiteDetailText(), ElementBounds.Fixed(174, 55, 212, 59))
            .AddStaticText("Old Name", CairoFont.WhiteDetailText(), ElementBounds.Fixed(173, 125, 74, 19))
            .AddStaticText("New Name", CairoFont.WhiteDetailText(), ElementBounds.Fixed(173, 202.32, 74, 19))
            .AddTextInput(ElementBounds.Fixed(173.52, 144.0, 187.2, 46.08), 
                text => { userInputOldGroupName = text; })
            .AddTextInput(ElementBounds.Fixed(173.52, 226.8, 187.2, 46.08), 
                text => { userInputNewGroupName = text; })
            .AddButton("Rename", () =>
            {
                // Names containing spaces would be split across extra words, since the values are
                // joined with plain spaces.
                RunCommand("/group rename " + userInputOldGroupName + " " + userInputNewGroupName);
                return true;
            }, ElementBounds.Fixed(171.12, 283.68, buttonWidth, buttonHeight))
            .AddButton("Back", () =>
            {
                GoToState(AppState.groupCommands);
                return true;
            }, ElementBounds.Fixed(310.0, mainMenuY, buttonWidth, buttonHeight))
            .AddButton("MainMenu", () =>
            {
                GoToState(AppState.mainMenu);
                return true;
            }, ElementBounds.Fixed(425.0, mainMenuY, buttonWidth, buttonHeight))
            .Compose();
    }

    /// <summary>
    /// Builds a scrolling help window: a rich text block sits inside a clipped inset, and the
    /// scrollbar callback ScrollBar shifts the text's Y offset to scroll it.
    /// </summary>
    private void ComposeHelpScreen()
    {
        var extraPadding = 55.0;
        // This local hides the dialogBounds field, so the help screen is sized by
        // AutosizedMainDialog and not by the shared bounds that GoToState repositions.
        ElementBounds dialogBounds = ElementStdBounds.DialogBackground().WithFixedPadding(GuiStyle.ElementToDialogPadding, extraPadding);
        ElementBounds textBounds = ElementBounds.Fixed(0, -40, 550, 430);
        ElementBounds titleBounds = ElementBounds.Fixed(EnumDialogArea.LeftTop, 0, 0, 550, 30);
        // The inset is the text area grown by 5 on every side and placed under the 30 high title
        // strip, and the scrollbar is attached to its edge.
        ElementBounds scrollableBounds = textBounds.ForkBoundingParent(5, 5, 5, 5).FixedUnder(titleBounds);
        ElementBounds clipBounds = textBounds.CopyOffsetedSibling();
        ElementBounds scrollbarBounds = ElementStdBounds.VerticalScrollbar(scrollableBounds);
        ElementBounds buttonBounds = ElementBounds.Fixed(510.0, 495, 75, 30);
        // The help content comes from HelpText.HelpScreenText and is rendered as rich text under
        // the key HelpWindow, which ScrollBar uses to find it.
        var helpText = HelpText.HelpScreenText;
        
        //Compose component helpwindow
        SingleComposer = capi.Gui.CreateCompo("HelpWindow", ElementStdBounds.AutosizedMainDialog)
            .AddShadedDialogBG(dialogBounds)
            .AddDialogTitleBar("Help Window", () => TryClose())
            .BeginChildElements(dialogBounds)
            .AddInset(scrollableBounds, 4)
            .AddVerticalScrollbar(ScrollBar, scrollbarBounds, "ScrollBar")
            .BeginClip(clipBounds)
            .AddRichtext(helpText,CairoFont.WhiteDetailText(),textBounds, null, "HelpWindow")
            .EndClip()
            .EndChildElements()
            .AddButton("Back", () =>
            {
                // Returning disposes this composer in GoToState and rebuilds the main menu with
                // the shared bounds.
                GoToState(AppState.mainMenu);
                return true;
            }, buttonBounds, CairoFont.ButtonText())
            .Compose();
        
        // this recalculates the world position of clipBounds based on the parent dialog position
        clipBounds.CalcWorldBounds();
        
        // helps with scrolling text
        SingleComposer.GetScrollbar("ScrollBar")
            .SetHeights((float)clipBounds.fixedHeight, (float)textBounds.fixedHeight);
    }
    #endregion

    #region Element Interactions

    //method for scrolling help window
    void ScrollBar(float value)
    {
        // Looks the text element up by key on each scroll event, so it always acts on the current
        // help composer.
        var textElement = SingleComposer.GetRichtext("HelpWindow");
        ElementBounds helpBounds = textElement.Bounds;
        // Larger scroll values move the text up: a value of 120 sets fixedY to 10 minus 120, which
        // is -110, and recalculating world bounds applies the shift.
        helpBounds.fixedY = 10f - value;
        helpBounds.CalcWorldBounds();
    }

    /// <summary>
    /// Toggle callback for Daytime Mode; the flag it stores is also read by UpdateCurrentAreaText
    /// to decide whether to redraw the box after each resize.
    /// </summary>
    private void OnToggleDrawHighlightBoxArea(bool on)
    {
        // The flag is stored before drawing, so a draw that returns early for missing corners
        // still leaves later area updates free to draw once both corners exist.
        daytimeOverlayEnabled = on;
        if (daytimeOverlayEnabled)
        {
            DrawOverlayHighlight();
        }
        else if (!daytimeOverlayEnabled)
        {
            ClearOverlayHighLight();
        }
    }

    #endregion

    #region Buttons and Actions

    //Buttons
    private void RunIncrementChange(int change)
    {
        // Stores the step used by the next grow or shrink command; allowed values come only from
        // the 1, 5, 10 and 20 buttons.
        Increment = change;
    }
    
    /// <summary>
    /// Every button action funnels through here, and the result is always true; callers ignore it
    /// and return their own true.
    /// </summary>
    private bool RunCommand(string command)
    {
        // The text goes out as a normal client chat message, so commands reach the server in the
        // same form as if typed by the player.
        capi.SendChatMessage(command);
        return true;
    }

    #endregion

    #region Chat Commands

    //Chat Commands Client Side Only
    private void OnPlayerChatMessage(int groupId, ref string message, ref EnumHandling PassThrough)
    {
        // The message and handling values are not changed, so every message still goes out; this
        // handler only mirrors claim state on the client.
        if (message.StartsWith("/land claim new"))
        {
            // Replaces any earlier progress object, discarding positions from a previous
            // unfinished claim.
            myClaimProgress = new ClaimInProgressClient();
            capi.ShowChatMessage($"[ClientSide] New claim started.{myClaimProgress?.ToString()}");
        }
        else if (message.StartsWith("/land claim start"))
        {
            // Commands typed before a new claim was started are ignored locally, since there is no
            // progress object to update.
            if (myClaimProgress == null) return;

            myClaimProgress.StartPos = capi.World.Player.Entity.Pos.AsBlockPos.Copy();
            capi.ShowChatMessage($"[ClientSide] Start Position Set: {myClaimProgress.StartPos}");
        }
        else if (message.StartsWith("/land claim end"))
        {
            if (myClaimProgress == null) return;
            
            myClaimProgress.EndPos = capi.World.Player.Entity.Pos.AsBlockPos.Copy();
            capi.ShowChatMessage($"[ClientSide] End position set: {myClaimProgress.EndPos}");
        }
        else if (message.StartsWith("/land claim grow"))
        {
            // Grow and shrink are both handed to AdjustSize with the full command text, so the
            // direction and amount are read from the message itself.
            if (myClaimProgress == null) return;
            // After the resize UpdateCurrentAreaText recomputes the volume, updates the label and,
            // in daytime mode, redraws the box.
            myClaimProgress.AdjustSize(message);
            UpdateCurrentAreaText();
            capi.ShowChatMessage($"[ClientSide] Area adjusted: {message}");
        }
        else if (message.StartsWith("/land claim shrink"))
        {
            if (myClaimProgress == null) return;
            myClaimProgress.AdjustSize(message);
            UpdateCurrentAreaText();
            capi.ShowChatMessage($"[ClientSide] Area Adjusted: {message}");
        }
        else if (message.StartsWith("/land claim save") || 
                 message.StartsWith("/land claim add") ||
                 message.StartsWith("/land claim cancel"))
        {
            // Save, add and cancel all end local tracking, after which grow, shrink, start and end
            // are ignored until a new claim is started.
            myClaimProgress = null;
            capi.ShowChatMessage($"[ClientSide] Claim is added or canceled.{message}");
        }
    }
    
    /// <summary>
    /// Computes the volume between the two stored corners, shows it on the claim screen, redraws
    /// the overlay when daytime mode is on, and echoes the size to chat.
    /// </summary>
    private void UpdateCurrentAreaText()
    {
        // Don't update if there is no start or end position
        if (myClaimProgress?.StartPos == null || myClaimProgress?.EndPos == null) return;
        
        var start = myClaimProgress.StartPos;
        var end = myClaimProgress.EndPos;
            
        // Each side is the absolute coordinate difference, so the corner order does not matter but
        // a corner pair on the same X, Y or Z gives a zero side.
        int x = Math.Abs(end.X - start.X);
        int y = Math.Abs(end.Y - start.Y);
        int z = Math.Abs(end.Z - start.Z);
            
        // Example: start 10,60,20 and end 14,63,25 give sides 4, 3 and 5, so the total is 60; a
        // one-block-thick selection gives 0.
        int totalArea = x * y * z;
        currentAreaSelected = totalArea;

        if (currentAreaText != null)
        {
            // N0 formats with the current culture's grouping and no decimals, so 12345 shows as
            // 12,345 under an English culture, and the m³ suffix from the first label is no longer
            // shown.
            var displayValue = $"{totalArea:N0}";
            currentAreaText.SetNewText(displayValue, false, false);
        }
        else
        {
            // Reached only when the label reference was never set, that is before the claim screen
            // has been composed.
            capi.ShowChatMessage("Try growing the claim in all directions");
        }
        
        // Update box highlight overlay in 3rd person mode
        if (daytimeOverlayEnabled)
        {
            // Redraws the box with the new corners so the overlay follows each resize without
            // toggling daytime mode again.
            DrawOverlayHighlight();
        }
            
        // Also show in chat as a record
        capi.ShowChatMessage($"[ClaimGUI] Current marked area: {totalArea} blocks ({x}x{y}x{z})");
    }
    #endregion

    #region Render GUI && 3D Boxes

    /// <summary>
    /// Highlights the claim as one cube spanning its two corners, replacing any earlier highlight
    /// in the same slot.
    /// </summary>
    private void DrawOverlayHighlight()
    {
        // no actions if no start or end points
        if (myClaimProgress?.StartPos == null || myClaimProgress?.EndPos == null)
            return;

        // clear highlights first and wait before resetting it again
        ClearOverlayHighLight();

        // create new block highlights for the second overlay when area is change in real time
        List<BlockPos> blocks = new List<BlockPos>();
        // The stored corners can be in any order, so the minimum and maximum of each axis are
        // taken below to get the box's opposite corners.
        BlockPos start = myClaimProgress.StartPos;
        BlockPos end = myClaimProgress.EndPos;
        
        //Finding min and max points for larger box overlay display
        var minX = Math.Min(start.X, end.X);
        // Example: start 14,60,20 and end 10,63,25 become min 10,60,20 and max 14,63,25.
        var maxX = Math.Max(start.X, end.X);
        var minY = Math.Min(start.Y, end.Y);
        var maxY = Math.Max(start.Y, end.Y);
        var minZ = Math.Min(start.Z, end.Z);
        var maxZ = Math.Max(start.Z, end.Z);
        
        // By default box render filled around 2 BlockPos variables. One for minimum and one for max x,y, and z values
        blocks.Add(new BlockPos(minX, minY, minZ));
        blocks.Add(new BlockPos(maxX, maxY, maxZ));

        // The highlight call takes one colour per position, so the fixed colour is repeated for
        // the two corner entries.
        var colors = Enumerable.Repeat(createLandClaimDayTimeModeColor, blocks.Count).ToList();
        // Absolute mode treats the positions as world coordinates, and the Cube shape draws one
        // filled box across the two positions; slot 1001 matches the clear call so each draw can
        // be removed.
        capi.World.HighlightBlocks(capi.World.Player, 1001, blocks, colors, 
            EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Cube, 1f);
    }
        
    /// <summary>
    /// Removes the claim box by overwriting slot 1001 with empty position and colour lists.
    /// </summary>
    private void ClearOverlayHighLight()
    {
        // Uses the same player and slot as DrawOverlayHighlight; a different slot would leave the
        // drawn box in place.
        capi.World.HighlightBlocks(capi.World.Player, 1001, 
            new List<BlockPos>(), new List<int>());
    }

    #endregion
}
