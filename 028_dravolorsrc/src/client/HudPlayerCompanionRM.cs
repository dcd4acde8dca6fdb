/*
 * Keeps a right-side HUD panel in step with the player's active companion. Two watched attributes
 * on the player, an entity ID and a UID, decide visibility: UpdateCompanionHud either resets
 * everything and closes, or composes the panel once and afterwards only refreshes its text and
 * buttons. The companion entity may not be loaded on the client yet, so a 250 ms tick retries the
 * lookup until it appears. Once it appears, listeners are attached to the companion's own watched
 * attributes for health, stance, movement order and name. Button clicks send command or rename
 * packets and change nothing locally; the panel updates when the companion's attributes change,
 * and renaming swaps the name text for a text input by recomposing the whole dialog.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Cairo;
using Newtonsoft.Json.Linq;
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using dravolor.src.system.enums.spells;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.client
{
    /// <summary>
    /// A HUD dialog that no key toggles and that stays open only while HasActiveCompanion holds;
    /// the live instance is published through the static Current.
    /// </summary>
    public class HudPlayerCompanionRM : HudElement
    {
        #region Instance Properties

        // Instance Properties

        public EntityPlayer Player;

        /// <summary>
        /// Guards RegisterCompanionAttributeListeners so the two player attribute listeners are
        /// added only once, even if player data arrives again.
        /// </summary>
        private bool RegisteredAttributeListeners = false;

        /// <summary>
        /// Set by UpdateCompanionHud from HasActiveCompanion; ComposeCompanionHud and
        /// SendCompanionCommand refuse to act while it is false.
        /// </summary>
        private bool CompanionHudVisible = false;

        private long LastCompanionEntityID = 0;

        private string LastCompanionUID = string.Empty;

        /// <summary>
        /// The companion entity whose values are shown; null means the entity is not resolved yet,
        /// and every getter then falls back to "--" placeholders.
        /// </summary>
        private EntityCompanionRM ActiveCompanion;

        /// <summary>
        /// The entity instance that already has health listeners attached. It is compared by
        /// reference, so a new instance of the companion gets its own listeners while the same
        /// instance is never hooked twice.
        /// </summary>
        private EntityCompanionRM RegisteredHealthCompanion;

        /// <summary>
        /// Element keys used both when composing and when looking elements up later; a mismatch
        /// between the two uses would make the later lookups find nothing.
        /// </summary>
        private const string COMPANION_NAME_TEXT_KEY = "companion-name-text";

        private const string COMPANION_FORM_TEXT_KEY = "companion-form-text";

        private const string COMPANION_HEALTH_TEXT_KEY = "companion-health-text";

        private const string COMPANION_MANA_TEXT_KEY = "companion-mana-text";

        private const string COMPANION_NAME_INPUT_KEY = "companion-name-input";

        private const string COMPANION_RENAME_BUTTON_KEY = "companion-rename";

        private const string COMPANION_RENAME_CONFIRM_BUTTON_KEY = "companion-rename-confirm";

        private const string COMPANION_RENAME_CANCEL_BUTTON_KEY = "companion-rename-cancel";

        /// <summary>
        /// Tab index given to the name input so FocusElement can move keyboard focus onto it after
        /// composing.
        /// </summary>
        private const int COMPANION_NAME_INPUT_TAB_INDEX = 1;

        /// <summary>
        /// Id of the 250 ms retry tick listener; 0 means none is running, which both
        /// StartCompanionEntityRetry and StopCompanionEntityRetry rely on.
        /// </summary>
        private long CompanionEntityRetryListenerID = 0;

        /// <summary>
        /// Same role as RegisteredHealthCompanion, but for the stance, movement order and name
        /// listeners, which are tracked separately.
        /// </summary>
        private EntityCompanionRM RegisteredCommandCompanion;

        /// <summary>
        /// True while the name input replaces the name text; read by ComposeCompanionHud, Focusable
        /// and DisableMouseGrab.
        /// </summary>
        private bool IsRenamingCompanion = false;

        /// <summary>
        /// Holds the input text across recomposes; it is cleared whenever rename mode ends.
        /// </summary>
        private string PendingCompanionName = string.Empty;

        #endregion

        #region Overrides

        public HudPlayerCompanionRM(ICoreClientAPI capi) : base(capi)
        {
            // Publish this instance; Dispose clears it only if it is still the current one.
            Current = this;

            CompanionHudVisible = false;

            LastCompanionEntityID = 0;

            LastCompanionUID = string.Empty;
        }

        /// <summary>
        /// Runs once the client knows its own player; before that there is no entity whose watched
        /// attributes could be read or watched.
        /// </summary>
        public override void OnOwnPlayerDataReceived()
        {
            base.OnOwnPlayerDataReceived();

            // Client API is loaded, so cache Player.

            Player = capi.World?.Player?.Entity;

            // Without a player entity nothing is registered and the HUD stays closed.
            if (Player == null)
            {
                return;
            }

            // Watch companion attributes, then show the HUD if needed.

            RegisterCompanionAttributeListeners();
            // Evaluates attributes that may already be set, because the listeners fire only on
            // later changes.
            UpdateCompanionHud();
        }

        #region Monstrosity

        private void RegisterCompanionAttributeListeners()
        {
            if (Player == null || RegisteredAttributeListeners)
            {
                return;
            }

            // A change to either attribute reruns the full update; both need watching because
            // HasActiveCompanion requires the ID and the UID together.
            Player.WatchedAttributes.RegisterModifiedListener("activecompanionentityid_rm", OnCompanionAttributeChanged);
            Player.WatchedAttributes.RegisterModifiedListener("activecompanionuid_rm", OnCompanionUIDChanged);

            RegisteredAttributeListeners = true;
        }

        /// <summary>
        /// True only when the entity ID is above 0 and the UID is not blank, so ID 42 with an empty
        /// UID counts as no companion. It does not check whether the entity is loaded on this
        /// client.
        /// </summary>
        private bool HasActiveCompanion()
        {
            if (Player == null)
            {
                return false;
            }

            long activeCompanionEntityID = Player.WatchedAttributes.GetLong("activecompanionentityid_rm", 0);

            string activeCompanionUID = Player.WatchedAttributes.GetString("activecompanionuid_rm", string.Empty);

            if (activeCompanionEntityID <= 0)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(activeCompanionUID))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called after player data arrives and on every player attribute change. Without a
        /// companion it resets the per-companion display state, while the listener tracking is kept
        /// so an entity instance is never hooked twice. With one, it composes on first showing and
        /// otherwise only refreshes the open panel.
        /// </summary>
        private void UpdateCompanionHud()
        {
            if (!HasActiveCompanion())
            {
                CompanionHudVisible = false;
                ActiveCompanion = null;
                IsRenamingCompanion = false;
                PendingCompanionName = string.Empty;

                // The retry tick has to stop as well, or it would keep polling for an entity that
                // is no longer the active companion.
                StopCompanionEntityRetry();

                TryClose();

                return;
            }

            CompanionHudVisible = true;

            // Composing again on every attribute change would rebuild the dialog; once it is open,
            // only the listeners, texts and button states are refreshed.
            if (!IsOpened())
            {
                ComposeCompanionHud();
            }
            else
            {
                RegisterCompanionHealthListener();
                RegisterCompanionCommandListeners();
                UpdateCompanionStatusText();
                UpdateCompanionCommandButtons();
            }
        }

        /// <summary>
        /// Rebuilds the whole dialog from scratch. It runs on the first showing and whenever rename
        /// mode toggles, because the name row holds different elements in each mode.
        /// </summary>
        private void ComposeCompanionHud()
        {
            // Closes instead of composing when the HUD should be hidden or there is no player
            // entity.
            if (!CompanionHudVisible || Player == null)
            {
                TryClose();
                return;
            }

            // here we get the companion entity

            ActiveCompanion = GetActiveCompanionEntity();

            // The status and button updates index Composers with this same key, so it must match
            // there.
            string dialogKey = "companionhud";

            // The previous composer is disposed before it is replaced, so a recompose does not
            // leave the old elements alive.
            if (Composers.ContainsKey(dialogKey))
            {
                Composers[dialogKey].Dispose();
                Composers.Remove(dialogKey);
            }

            // Main dialog bounds

            double windowWidth = 280;
            // The window is 280 by 216; the lowest buttons end at y 204 (179 + 25), which leaves a
            // margin at the bottom.
            double windowHeight = 216;

            // Anchored to the middle of the right screen edge and pulled 20 px inward.
            ElementBounds dialogBounds =
                new ElementBounds()
                {
                    Alignment = EnumDialogArea.RightMiddle,
                    BothSizing = ElementSizing.Fixed,
                    fixedWidth = windowWidth,
                    fixedHeight = windowHeight
                }.WithFixedAlignmentOffset(-20, 0);

            // Both child bounds fill the whole window; the shaded background takes one, and the
            // child element scope opened after the title bar takes the other.
            ElementBounds childDialogBounds =
                ElementBounds.Fixed(0, 0, windowWidth, windowHeight);

            // Second child dialog bounds
            ElementBounds childDialogBounds2 =
                ElementBounds.Fixed(0, 0, windowWidth, windowHeight);

            // Name and Form?
            ElementBounds nameAndFormInsetBounds =
                ElementBounds.Fixed(10, 40, 280 - 20, 18 * 5.5);

            // Shared offsets for the name, form and stat rows; changing one of them shifts every
            // row built from it.
            double xOffset = 8;

            double yOffset = 10;

            // Name
            ElementBounds compNameBounds =
                ElementBounds.Fixed(
                    10 + xOffset, 
                    35 + yOffset, 
                    220, 20);

            // Form
            ElementBounds compFormBounds =
                ElementBounds.Fixed(
                    10 + xOffset + 1, 
                    57 + yOffset, 
                    290, 
                    20);

            // Health offset on the Y coord
            ElementBounds healthOffXAry = 
                ElementBounds.Fixed(
                    -10 + 6, 
                    55 + 10 + yOffset, 
                    290, 
                    20);

            // Health and mana labels sit on rows y 99 (55 + 34 + 10) and y 117 (89 + 18 + 10).
            ElementBounds compLabel2HealthBounds =
                ElementBounds.Fixed(10 + xOffset + 1,
                    55 + 34 + yOffset,
                    290,
                    20);

            ElementBounds compLabel2ManaBounds =
                ElementBounds.Fixed(10 + xOffset + 1,
                    89 + 18 + yOffset,
                    290,
                    20);

            // Values start to the right of their labels: health at x 72 (10 + 8 + 54), mana at x
            // 66 (50 + 8 + 8).
            ElementBounds compLabel2HealthTextBounds =
                ElementBounds.Fixed(10 + xOffset + 54,
                    55 + 34 + yOffset,
                    290,
                    20);

            ElementBounds compLabel2ManaTextBounds =
                ElementBounds.Fixed(
                    50 + xOffset + 8,
                    89 + 18 + yOffset, 
                    290, 20);

            // Followed by centered buttons i.e. Stay, Follow, What have you...
            double buttonsYOffset = 55 + 10;

            // Three 82 px stance buttons with 7 px gaps sit at x 10, 99 and 188 on row y 148 (83 +
            // 65); the last one ends at 270, inside the 280 px window.
            ElementBounds aggressiveBounds =
                ElementBounds.Fixed(10, 83 + buttonsYOffset, 82, 25);

            ElementBounds defensiveBounds =
                ElementBounds.Fixed(10 + 82 + 7, 83 + buttonsYOffset, 82, 25);

            ElementBounds passiveBounds =
                ElementBounds.Fixed(10 + 82 + 7 + 82 + 7, 83 + buttonsYOffset, 82, 25);

            // Follow and stay are 126 px wide at x 10 and 144 on row y 179, so their right edge
            // also lands at 270 and lines up with the stance row.
            ElementBounds followButtonBounds =
                ElementBounds.Fixed(10, 114 + buttonsYOffset, 126, 25);

            ElementBounds stayButtonBounds =
                ElementBounds.Fixed(10 + 134, 114 + buttonsYOffset, 126, 25);

            // The input ends at x 212 (12 + 200), before the confirm button that starts at 221.
            ElementBounds compNameInputBounds =
                ElementBounds.Fixed(4 + xOffset, 32 + yOffset, 200, 25);

            // The rename and cancel buttons share one spot at x 245, because only one of them is
            // composed at a time.
            ElementBounds compRenameButtonBounds =
                ElementBounds.Fixed(245, 34 + yOffset, 20, 22);

            ElementBounds compRenameConfirmButtonBounds =
                ElementBounds.Fixed(221, 34 + yOffset, 20, 22);

            ElementBounds compRenameCancelButtonBounds =
                ElementBounds.Fixed(245, 34 + yOffset, 20, 22);

            // Parsed into the double arrays that CairoFont.WithColor takes, for the Health and
            // Mana labels.
            double[] redcolor = ColorUtil.Hex2Doubles("#ff4949");

            double[] bluecolor = ColorUtil.Hex2Doubles("#68c2f5");
            
            // The actual GUI compose part

            Composers[dialogKey] = 

                GuiElementInsetHelper.AddInset(

                    GuiComposerHelpers.AddDialogTitleBar(

                        GuiComposerHelpers.AddShadedDialogBG(
                            capi.Gui.CreateCompo("companionhud-main", dialogBounds),
                            childDialogBounds,        
                            false,                  
                            5.0,                      
                            0.75f),

                        // Title

                        Lang.Get("dravolor:gui-companionhud-title"),

                        null,

                        CairoFont.WhiteSmallishText(),

                        null,

                        null
                    ).BeginChildElements(childDialogBounds2),
                    nameAndFormInsetBounds,
                    4,
                    0f

                );

            // The name row depends on the mode: while renaming it holds an input with confirm and
            // cancel buttons, otherwise the name text with a button that enters rename mode.
            if (IsRenamingCompanion)
            {
                Composers[dialogKey]
                    .AddTextInput(compNameInputBounds,
                        OnCompanionNameInputChanged,
                        CairoFont.WhiteSmallText().WithFontSize(16),
                        COMPANION_NAME_INPUT_KEY)
                    .AddSmallButton("S",
                        OnCompanionRenameConfirmButton,
                        compRenameConfirmButtonBounds,
                        EnumButtonStyle.Normal,
                        COMPANION_RENAME_CONFIRM_BUTTON_KEY)
                    .AddSmallButton("X",
                        OnCompanionRenameCancelButton,
                        compRenameCancelButtonBounds,
                        EnumButtonStyle.Normal, 
                        COMPANION_RENAME_CANCEL_BUTTON_KEY);
            }
            else
            {
                Composers[dialogKey]
                    .AddDynamicText(GetCompanionName(),
                        CairoFont.WhiteSmallText().WithFontSize(16).WithWeight(Cairo.FontWeight.Bold),
                        compNameBounds,
                        COMPANION_NAME_TEXT_KEY)
                    .AddSmallButton("?",
                        OnCompanionRenameButton,
                        compRenameButtonBounds,
                        EnumButtonStyle.Normal,
                        COMPANION_RENAME_BUTTON_KEY);
            }

            // The rest of the layout is the same in both modes. EndChildElements closes the child
            // scope opened on the inset above, and Compose comes last, after every element has
            // been added.
            Composers[dialogKey]

                .AddDynamicText(

                    GetCompanionForm(),

                    CairoFont.WhiteSmallText().WithFontSize(13).WithWeight(Cairo.FontWeight.Normal),

                    compFormBounds,

                    COMPANION_FORM_TEXT_KEY
                )

                .AddStaticText(

                    "_____________________________",

                    CairoFont.WhiteSmallishText().WithFontSize(16).WithWeight(Cairo.FontWeight.Bold).WithStroke(ColorUtil.BlackArgbDouble, 1).WithOrientation(EnumTextOrientation.Center),

                    healthOffXAry
                )

                .AddStaticText(

                    "Health:",

                    CairoFont.WhiteSmallText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(redcolor),

                    compLabel2HealthBounds
                )

                .AddStaticText(

                    "Mana:",

                    CairoFont.WhiteSmallText().WithFontSize(14).WithWeight(Cairo.FontWeight.Bold).WithColor(bluecolor),

                    compLabel2ManaBounds
                )

                .AddDynamicText(

                    GetCompanionHealth(),

                    CairoFont.WhiteSmallText().WithFontSize(14),

                    compLabel2HealthTextBounds,

                    COMPANION_HEALTH_TEXT_KEY)

                .AddDynamicText(

                    GetCompanionMana(),

                    CairoFont.WhiteSmallText().WithFontSize(14),

                    compLabel2ManaTextBounds,

                    COMPANION_MANA_TEXT_KEY)

                .AddSmallButton(

                    Lang.Get("dravolor:gui-companionhud-aggressive"),

                    OnAggressiveButton,

                    aggressiveBounds, 

                    EnumButtonStyle.Normal,

                    "companion-aggressive"

                ).AddSmallButton(

                    Lang.Get("dravolor:gui-companionhud-defensive"),

                    OnDefensiveButton,

                    defensiveBounds,

                    EnumButtonStyle.Normal,

                    "companion-defensive"
                    
                ).AddSmallButton(

                    Lang.Get("dravolor:gui-companionhud-passive"),

                    OnPassiveButton,

                    passiveBounds,

                    EnumButtonStyle.Normal, 
                    
                    "companion-passive"

                ).AddSmallButton(

                    Lang.Get("dravolor:gui-companionhud-follow"),

                    OnFollowButton,

                    followButtonBounds,

                    EnumButtonStyle.Normal,

                    "companion-follow"

                ).AddSmallButton(

                    Lang.Get("dravolor:gui-companionhud-stay"),

                    OnStayButton, 

                    stayButtonBounds,

                    EnumButtonStyle.Normal,

                    "companion-stay"

                ).EndChildElements()

                .Compose();

            // Restores the pending text into the new input and moves keyboard focus to it, so a
            // recompose during rename keeps what was typed.
            if (IsRenamingCompanion)
            {
                GuiElementTextInput compNameInput = Composers[dialogKey].GetTextInput(COMPANION_NAME_INPUT_KEY);

                if (compNameInput != null)
                {
                    compNameInput.TabIndex = COMPANION_NAME_INPUT_TAB_INDEX;

                    compNameInput.SetValue(PendingCompanionName);

                    Composers[dialogKey].FocusElement(COMPANION_NAME_INPUT_TAB_INDEX);
                }
            }

            // Opening comes before the listener setup, because the status and button updates it
            // triggers return early while the dialog is not open.
            TryOpen();

            RegisterCompanionHealthListener();
            RegisterCompanionCommandListeners();
            UpdateCompanionCommandButtons();
        }

        /// <summary>
        /// Each stance or order handler only sends a packet; its enabled state changes later, when
        /// the companion's watched attribute changes.
        /// </summary>
        private bool OnAggressiveButton()
        {
            return SendCompanionCommand(ECompanionCommand.Aggressive);
        }

        private bool OnDefensiveButton()
        {
            return SendCompanionCommand(ECompanionCommand.Defensive);
        }

        private bool OnPassiveButton()
        {
            return SendCompanionCommand(ECompanionCommand.Passive);
        }

        private bool OnFollowButton()
        {
            return SendCompanionCommand(ECompanionCommand.Follow);
        }

        private bool OnStayButton()
        {
            return SendCompanionCommand(ECompanionCommand.Stay);
        }

        private bool OnDismissButton()
        {
            return SendCompanionCommand(ECompanionCommand.Dismiss);
        }

        /// <summary>
        /// Returns false and sends nothing when there is no player or the HUD is hidden; otherwise
        /// it sends the command, logs it and returns true.
        /// </summary>
        private bool SendCompanionCommand(ECompanionCommand command)
        {
            if (Player == null || !CompanionHudVisible)
            {
                return false;
            }
            else
            {
                RMHelpers.SendPacketCompanionCommands(Player.World, command);

                RMReferences.Logger("Companion HUD command clicked: " + command);

                return true;
            }
        }

        /// <summary>
        /// Stops the retry tick before teardown so it cannot fire on a disposed dialog, and clears
        /// Current only if no newer instance has replaced it.
        /// </summary>
        public override void Dispose()
        {
            StopCompanionEntityRetry();

            if (Current == this)
            {
                Current = null;
            }

            base.Dispose();
        }

        #region Utilities

        /// <summary>
        /// Shows "--" until the entity is resolved.
        /// </summary>
        private string GetCompanionName()
        {
            if (ActiveCompanion == null)
            {
                return "--";
            }
            else
            {
                return ActiveCompanion.CompanionName;
            }
        }

        /// <summary>
        /// Builds "Variant Form Calling" and drops the variant when it is blank or "plain" in any
        /// letter case. For example, variant "mossyStone" puts "Mossy Stone" in front of the form
        /// and calling names.
        /// </summary>
        private string GetCompanionForm()
        {
            if (ActiveCompanion == null)
            {
                return "--";
            }

            string baseCompanionFormName = FormatCompanionFormName(ActiveCompanion.CompanionForm);

            string companionCallingName = FormatCompanionCallingName(ActiveCompanion.CompanionCalling);

            string companionVariant = ActiveCompanion.CompanionVariant;

            // No variant so we return this instead

            if (string.IsNullOrWhiteSpace(companionVariant) || companionVariant.Equals("plain", StringComparison.OrdinalIgnoreCase))
            {
                return baseCompanionFormName + " " + companionCallingName;
            }

            string companionVariantName = FormatCompanionVariantName(companionVariant);

            return companionVariantName + " " + baseCompanionFormName + " " + companionCallingName;
        }

        /// <summary>
        /// Spells an enum name out by inserting a space before every capital after the first, so a
        /// name written TwoWords becomes "Two Words". Consecutive capitals each get a space, so ABc
        /// becomes "A Bc".
        /// </summary>
        private string FormatCompanionFormName(ECompanionFormRM companionForm)
        {
            // Convert the enum to a string

            string rawCompanionFormName = companionForm.ToString();

            StringBuilder formattedCompanionFormName = new StringBuilder();

            for (int i = 0; i < rawCompanionFormName.Length; i++)
            {
                if (i > 0 && char.IsUpper(rawCompanionFormName[i]))
                {
                    formattedCompanionFormName.Append(' ');
                }

                formattedCompanionFormName.Append(rawCompanionFormName[i]);
            }

            return formattedCompanionFormName.ToString();
        }

        /// <summary>
        /// Uses the same capital-splitting rule as FormatCompanionFormName, applied to the calling
        /// enum.
        /// </summary>
        private string FormatCompanionCallingName(ECompanionCallingRM companionCalling)
        {            
            string rawCompanionCallingName = companionCalling.ToString();

            StringBuilder formattedCompanionCallingName = new StringBuilder();

            for (int i = 0; i < rawCompanionCallingName.Length; i++)
            {
                if (i > 0 && char.IsUpper(rawCompanionCallingName[i]))
                {
                    formattedCompanionCallingName.Append(' ');
                }

                formattedCompanionCallingName.Append(rawCompanionCallingName[i]);
            }

            return formattedCompanionCallingName.ToString();
        }

        /// <summary>
        /// Capitalizes the first character, then splits on later capitals, so "darkAsh" becomes
        /// "Dark Ash"; blank input yields an empty string.
        /// </summary>
        private string FormatCompanionVariantName(string companionVariant)
        {
            if (string.IsNullOrWhiteSpace(companionVariant))
            {
                return string.Empty;
            }

            // Capitalize first letter

            string capitalizedCompanionVariant = char.ToUpperInvariant(companionVariant[0]) + companionVariant.Substring(1);

            StringBuilder formattedCompanionVariant = new StringBuilder();

            for (int i = 0; i < capitalizedCompanionVariant.Length; i++)
            {
                if (i > 0 && char.IsUpper(capitalizedCompanionVariant[i]))
                {
                    formattedCompanionVariant.Append(' ');
                }

                formattedCompanionVariant.Append(capitalizedCompanionVariant[i]);
            }

            return formattedCompanionVariant.ToString();
        }

        /// <summary>
        /// Shows whole numbers at or above max and one decimal below it. For example, 20 of 20
        /// reads "20 / 20 (100%)" and 15.4 of 20 reads "15.4 / 20 (77%)". A max of 0 or less leaves
        /// the percent at 0.
        /// </summary>
        private string GetCompanionHealth()
        {
            if (ActiveCompanion == null)
            {
                return "-- / -- (--%)";
            }

            EntityBehaviorHealth healthBehavior =
                ActiveCompanion.GetBehavior<EntityBehaviorHealth>();

            if (healthBehavior == null)
            {
                return "-- / -- (--%)";
            }

            float currentHealth = healthBehavior.Health;

            float maxHealth = healthBehavior.MaxHealth;

            float healthPercent = 0;

            if (maxHealth > 0)
            {
                healthPercent = (currentHealth / maxHealth) * 100f;
            }

            if (currentHealth >= maxHealth)
            {
                return currentHealth.ToString("0") + " / " + maxHealth.ToString("0") + " (" + healthPercent.ToString("0") + "%)";
            }
            else
            {
                return currentHealth.ToString("0.0") + " / " + maxHealth.ToString("0") + " (" + healthPercent.ToString("0") + "%)";
            }
        }

        /// <summary>
        /// Mana uses the health format without the decimal case, so 30 of 120 reads "30 / 120
        /// (25%)"; the percent stays 0 when max mana is 0 or less.
        /// </summary>
        private string GetCompanionMana()
        {
            if (ActiveCompanion == null)
            {
                return "-- / -- (--%)";
            }

            EntityBehaviorHealth healthBehavior =
                ActiveCompanion.GetBehavior<EntityBehaviorHealth>();

            if (healthBehavior == null)
            {
                return "-- / -- (--%)";
            }

            float currentMana = ActiveCompanion.CurrentMana;

            float maxMana = ActiveCompanion.MaxMana;

            float manaPercent = 0;

            if (maxMana > 0)
            {
                manaPercent = (currentMana / maxMana) * 100f;
            }

            return currentMana.ToString("0") + " / " + maxMana.ToString("0") + " (" + manaPercent.ToString("0") + "%)";

        }

        /// <summary>
        /// Resolves by entity ID alone. It returns null when the ID is not positive, the entity is
        /// not loaded on this client, or it is not an EntityCompanionRM, and callers treat null as
        /// a cue to retry.
        /// </summary>
        private EntityCompanionRM GetActiveCompanionEntity()
        {
            if (Player == null)
            {
                return null;
            }

            long activeCompanionEntityID = Player.WatchedAttributes.GetLong("activecompanionentityid_rm", 0);

            if (activeCompanionEntityID <= 0)
            {
                return null;
            }

            Entity companionEntity = Player.World.GetEntityById(activeCompanionEntityID);

            EntityCompanionRM companion = companionEntity as EntityCompanionRM;

            if (companion == null)
            {
                return null;
            }

            return companion;
        }

        /// <summary>
        /// Rewrites all four dynamic texts from ActiveCompanion and does nothing until the dialog
        /// is open. Each lookup is null-checked, since the name text is not composed while
        /// renaming.
        /// </summary>
        private void UpdateCompanionStatusText()
        {
            if (!IsOpened())
            {
                return;
            }

            GuiElementDynamicText nameTextElement =
                Composers["companionhud"].GetDynamicText(COMPANION_NAME_TEXT_KEY);

            if (nameTextElement != null)
            {
                nameTextElement.SetNewText(GetCompanionName());
            }

            GuiElementDynamicText formTextElement =
                Composers["companionhud"].GetDynamicText(COMPANION_FORM_TEXT_KEY);

            if (formTextElement != null)
            {
                formTextElement.SetNewText(GetCompanionForm());
            }

            GuiElementDynamicText healthTextElement =
                Composers["companionhud"].GetDynamicText(COMPANION_HEALTH_TEXT_KEY);

            if (healthTextElement != null)
            {
                healthTextElement.SetNewText(GetCompanionHealth());
            }

            GuiElementDynamicText manaTextElement =
                Composers["companionhud"].GetDynamicText(COMPANION_MANA_TEXT_KEY);

            if (manaTextElement != null)
            {
                manaTextElement.SetNewText(GetCompanionMana());
            }
        }

        /// <summary>
        /// Attaches health listeners to the resolved companion once per entity instance, then
        /// refreshes the texts. If the entity cannot be resolved yet, it starts the retry tick
        /// instead, since no listener could be attached.
        /// </summary>
        private void RegisterCompanionHealthListener()
        {
            EntityCompanionRM companion = GetActiveCompanionEntity();

            if (companion == null)
            {
                StartCompanionEntityRetry();
                return;
            }

            StopCompanionEntityRetry();

            if (RegisteredHealthCompanion == companion)
            {
                ActiveCompanion = companion;
                UpdateCompanionStatusText();
                return;
            }

            ActiveCompanion = companion;
            RegisteredHealthCompanion = companion;

            // Three paths are watched so that a change to the whole health tree, or to either
            // value, refreshes the display.
            companion.WatchedAttributes.RegisterModifiedListener("health", OnCompanionHealthChanged);

            companion.WatchedAttributes.RegisterModifiedListener("health/currenthealth", OnCompanionHealthChanged);

            companion.WatchedAttributes.RegisterModifiedListener("health/maxhealth", OnCompanionHealthChanged);

            UpdateCompanionStatusText();
        }

        /// <summary>
        /// A running tick is left alone, so several callers that fail to resolve the entity start
        /// only one 250 ms poll.
        /// </summary>
        private void StartCompanionEntityRetry()
        {
            if (CompanionEntityRetryListenerID != 0)
            {
                return;
            }

            CompanionEntityRetryListenerID =
                capi.Event.RegisterGameTickListener(OnCompanionEntityRetryTick, 250);
        }

        /// <summary>
        /// Resetting the id to 0 lets a later StartCompanionEntityRetry register again.
        /// </summary>
        private void StopCompanionEntityRetry()
        {
            if (CompanionEntityRetryListenerID == 0)
            {
                return;
            }

            capi.Event.UnregisterGameTickListener(CompanionEntityRetryListenerID);

            CompanionEntityRetryListenerID = 0;
        }

        /// <summary>
        /// Disables the buttons for the stance and movement order already in effect; stance
        /// Defensive, for example, leaves only Aggressive and Passive clickable. Does nothing while
        /// the dialog is closed or the entity is unresolved.
        /// </summary>
        private void UpdateCompanionCommandButtons()
        {
            if (!IsOpened())
            {
                return;
            }

            if (ActiveCompanion == null)
            {
                return;
            }

            GuiComposer composer = Composers["companionhud"];

            if (composer == null)
            {
                return;
            }

            GuiElementTextButton aggressiveButton =
                composer.GetButton("companion-aggressive");

            GuiElementTextButton defensiveButton =
                composer.GetButton("companion-defensive");

            GuiElementTextButton passiveButton =
                composer.GetButton("companion-passive");

            GuiElementTextButton followButton =
                composer.GetButton("companion-follow");

            GuiElementTextButton stayButton =
                composer.GetButton("companion-stay");

            if (aggressiveButton != null)
            {
                aggressiveButton.Enabled =
                    ActiveCompanion.CombatStance != ECompanionCombatStance.Aggressive;
            }

            if (defensiveButton != null)
            {
                defensiveButton.Enabled =
                    ActiveCompanion.CombatStance != ECompanionCombatStance.Defensive;
            }

            if (passiveButton != null)
            {
                passiveButton.Enabled =
                    ActiveCompanion.CombatStance != ECompanionCombatStance.Passive;
            }

            if (followButton != null)
            {
                followButton.Enabled =
                    ActiveCompanion.MovementOrder != ECompanionMovementOrder.Follow;
            }

            if (stayButton != null)
            {
                stayButton.Enabled =
                    ActiveCompanion.MovementOrder != ECompanionMovementOrder.Stay;
            }
        }

        /// <summary>
        /// Counterpart of RegisterCompanionHealthListener for stance, movement order and name. It
        /// has its own tracking field, so each listener set is attached once per entity instance.
        /// </summary>
        private void RegisterCompanionCommandListeners()
        {
            EntityCompanionRM companion = GetActiveCompanionEntity();

            if (companion == null)
            {
                StartCompanionEntityRetry();
                return;
            }

            if (RegisteredCommandCompanion == companion)
            {
                ActiveCompanion = companion;
                UpdateCompanionCommandButtons();
                return;
            }

            ActiveCompanion = companion;
            RegisteredCommandCompanion = companion;

            companion.WatchedAttributes.RegisterModifiedListener("companioncombatstance_rm", OnCompanionCommandStateChanged);

            companion.WatchedAttributes.RegisterModifiedListener("companionmovementorder_rm", OnCompanionCommandStateChanged);

            // The displayed name changes through this listener, not through the rename click,
            // which only sends a request.
            companion.WatchedAttributes.RegisterModifiedListener("companionname_rm", OnCompanionNameChanged);

            UpdateCompanionCommandButtons();
            UpdateCompanionStatusText();
        }

        /// <summary>
        /// Enters rename mode with the current name prefilled and recomposes, so the name text is
        /// swapped for the input.
        /// </summary>
        private bool OnCompanionRenameButton()
        {
            if (ActiveCompanion == null)
            {
                return false;
            }

            PendingCompanionName = ActiveCompanion.CompanionName;
            IsRenamingCompanion = true;
            ComposeCompanionHud();

            return true;
        }

        /// <summary>
        /// Every edit is stored here, because a recompose would otherwise lose the typed text.
        /// </summary>
        private void OnCompanionNameInputChanged(string companionName)
        {
            PendingCompanionName = companionName ?? string.Empty;
        }

        /// <summary>
        /// Trims the typed name; a blank result shows an in-game error and stays in rename mode.
        /// Otherwise it sends the entity id, UID and name, then leaves rename mode. The shown name
        /// changes only when the companion's name attribute changes.
        /// </summary>
        private bool OnCompanionRenameConfirmButton()
        {
            if (ActiveCompanion == null)
            {
                return false;
            }

            string requestedCompanionName = PendingCompanionName?.Trim() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(requestedCompanionName))
            {
                capi.TriggerIngameError(this, "emptycompanionname", Lang.Get("dravolor:gui-companionrename-empty"));

                return false;
            }

            RMHelpers.SendPacketCompanionRename(
                Player.World,
                ActiveCompanion.EntityId,
                ActiveCompanion.CompanionUID,
                requestedCompanionName);

            IsRenamingCompanion = false;
            PendingCompanionName = string.Empty;
            ComposeCompanionHud();

            return true;
        }

        /// <summary>
        /// Discards the typed text and recomposes back to the name display without sending
        /// anything.
        /// </summary>
        private bool OnCompanionRenameCancelButton()
        {
            IsRenamingCompanion = false;
            PendingCompanionName = string.Empty;
            ComposeCompanionHud();

            return true;
        }

        #region Monster

        /// <summary>
        /// Both player attribute callbacks run the same full update, so the order in which ID and
        /// UID arrive does not matter; the HUD shows once both are set.
        /// </summary>
        private void OnCompanionAttributeChanged()
        {
            UpdateCompanionHud();
        }

        private void OnCompanionUIDChanged()
        {
            UpdateCompanionHud();
        }

        /// <summary>
        /// Only the texts are refreshed, since health does not affect which buttons are enabled.
        /// </summary>
        private void OnCompanionHealthChanged()
        {
            UpdateCompanionStatusText();
        }

        /// <summary>
        /// Runs every 250 ms while the entity is unresolved. It stops itself when the companion is
        /// gone and keeps polling while the lookup fails. Once the entity is found, it attaches
        /// both listener sets, refreshes the display and stops.
        /// </summary>
        private void OnCompanionEntityRetryTick(float dt)
        {
            if (!HasActiveCompanion())
            {
                StopCompanionEntityRetry();
                return;
            }

            EntityCompanionRM companion = GetActiveCompanionEntity();

            if (companion == null)
            {
                return;
            }

            ActiveCompanion = companion;

            RegisterCompanionHealthListener();
            RegisterCompanionCommandListeners();
            UpdateCompanionStatusText();
            UpdateCompanionCommandButtons();
            StopCompanionEntityRetry();
        }

        /// <summary>
        /// Stance or order changes only affect which buttons are enabled.
        /// </summary>
        private void OnCompanionCommandStateChanged()
        {
            UpdateCompanionCommandButtons();
        }

        /// <summary>
        /// The name is one of the status texts, so a full text refresh covers it.
        /// </summary>
        private void OnCompanionNameChanged()
        {
            UpdateCompanionStatusText();
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Rust Bound Magic API / Client / HUD Element Properties

        public override double InputOrder
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Returning null means no key combination toggles this HUD; UpdateCompanionHud alone opens
        /// and closes it.
        /// </summary>
        public override string ToggleKeyCombinationCode
        {
            get { return null; }
        }

        /// <summary>
        /// Focus and mouse-grab behaviour follow rename mode, so these settings change only while
        /// the name input is shown; the ungrabbed mouse is always preferred, so that the command
        /// and rename buttons can be clicked.
        /// </summary>
        public override bool Focusable => IsRenamingCompanion;

        public override EnumDialogType DialogType => EnumDialogType.HUD;

        public override bool DisableMouseGrab => IsRenamingCompanion;

        public override bool PrefersUngrabbedMouse => true;
        #endregion

        #region Static Properties

        // Static Properties

        public static HudPlayerCompanionRM Current { get; private set; }

        #endregion
    }
}
