/*
 * Adds a client-side dialog, opened and closed by a hotkey, that works out how many nuggets of
 * each metal to smelt for a chosen number of alloy ingots. The mod system builds one
 * GuiDialogOreCalculator at client start and opens or closes it from the key handler. The dialog
 * holds fixed alloy recipes as percentage ranges. It also keeps per-alloy state (target ingot
 * count and one percentage per metal) in dictionaries that survive switching alloys and rebuilding
 * the GUI. Selecting an alloy rebuilds the whole composer, and InitializeValues then pushes the
 * stored state into the new input and sliders. Slider moves rebalance the other metals toward
 * 100%, and each accepted change ends in CalculateResults, which turns the percentages into whole
 * nugget counts aimed at 20 per ingot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace ObtaLio
{
    /// <summary>
    /// Client-only mod system that owns the single calculator dialog for the session and routes the
    /// hotkey to it.
    /// </summary>
    public class ObtaLioMod : ModSystem
    {
        private ICoreClientAPI capi;
        /// <summary>
        /// Created once in StartClientSide and reused for every toggle; the dialog rebuilds its own
        /// contents instead of being replaced.
        /// </summary>
        private GuiDialogOreCalculator calculator;

        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // Everything here is GUI, so the system is skipped on the server side.
            return forSide == EnumAppSide.Client;
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            
            capi = api;
            
            // Any exception during setup is logged and swallowed so the game keeps running. If it
            // is thrown before SetHotKeyHandler runs, the key is never bound and calculator may
            // stay null.
            try
            {
                api.Logger.Notification("Zenmelor's Calculator: Initializing");

                // Initialize calculator
                calculator = new GuiDialogOreCalculator(api);

                // Register hotkey to toggle the dialog (keeps it open after releasing key)
                api.Input.RegisterHotKey("obtalio_open", 
                    "Open Ingot Calculator", 
                    GlKeys.F9, 
                    HotkeyType.CharacterControls);
                
                // The code "obtalio_open" must match ToggleKeyCombinationCode on the dialog,
                // because that ties the dialog to this key.
                api.Input.SetHotKeyHandler("obtalio_open", OnCalculatorHotkey);

                api.Logger.Notification("Zenmelor's Calculator: Initialized successfully");
            }
            catch (Exception ex)
            {
                api.Logger.Error("Zenmelor's Calculator: Error initializing mod: {0}", ex);
                api.Logger.Error("Zenmelor's Calculator: Stack trace: {0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Handler for the registered hotkey; returning true reports the key press as handled.
        /// </summary>
        private bool OnCalculatorHotkey(KeyCombination keyComb)
        {
            // Check if player is in survival or creative mode
            if (capi?.World?.Player == null) return false;
            // Only Survival and Creative players can toggle the dialog; in any other mode the
            // handler returns false without touching it.
            if (capi.World.Player.WorldData?.CurrentGameMode != EnumGameMode.Survival && 
                capi.World.Player.WorldData?.CurrentGameMode != EnumGameMode.Creative)
            {
                return false;
            }

            // Each press flips the state, so the dialog stays open after the key is released until
            // it is pressed again or closed from the dialog.
            if (calculator.IsOpened())
            {
                calculator.TryClose();
            }
            else
            {
                calculator.TryOpen();
            }

            return true;
        }

        /// <summary>
        /// The null-conditional covers the case where StartClientSide never got as far as creating
        /// the dialog.
        /// </summary>
        public override void Dispose()
        {
            calculator?.Dispose();
        }
    }

    /// <summary>
    /// Calculator dialog; all its handlers read currentAlloyCode plus the per-alloy dictionaries,
    /// and rebuild or refresh GUI elements looked up by string keys set in SetupDialog.
    /// </summary>
    public class GuiDialogOreCalculator : GuiDialog
    {
        // One ingot always contains 100 (simulated) mass units.
        private const int UNITS_PER_INGOT = 100;
        // One nugget always contains 5 (simulated) mass units.
        private const int UNITS_PER_CHUNK = 5;
        // Maximum number of target ingots
        private const int MAX_INGOTS = 24;

        /// <summary>
        /// Alloy code to display name and recipe; filled once by InitializeAlloyData and never
        /// changed afterwards.
        /// </summary>
        private Dictionary<string, AlloyData> alloys;
        /// <summary>
        /// Target ingot count per alloy code, kept in 1..MAX_INGOTS by OnIngotChanged.
        /// </summary>
        private Dictionary<string, int> alloyIngots = new Dictionary<string, int>();
        /// <summary>
        /// Integer percentage per metal, keyed by alloy code and metal code joined with "_", for
        /// example "tinBronze_copper". Keeping every alloy's entries lets choices survive switching
        /// between alloys.
        /// </summary>
        private Dictionary<string, int> alloyMetalPercentages = new Dictionary<string, int>();
        /// <summary>
        /// Selected alloy; every handler checks it against alloys before indexing, because the
        /// constructor may have failed to set it.
        /// </summary>
        private string currentAlloyCode;
        
        // Metal names
        private Dictionary<string, string> metalNames;
        
        // Metal nugget textures
        private Dictionary<string, string> metalNuggetTextures;

        /// <summary>
        /// Order matters: the recipes must exist before state is seeded from them and before
        /// SetupDialog reads currentAlloyCode. Failures are logged, leaving SingleComposer null,
        /// which every later method checks.
        /// </summary>
        public GuiDialogOreCalculator(ICoreClientAPI capi) : base(capi)
        {
            try
            {
                InitializeAlloyData();
                InitializeAlloyState();
                
                // Set initial selected alloy
                if (alloys.Count > 0)
                {
                    // Picks the first key the dictionary enumerates as the alloy shown on first
                    // open.
                    currentAlloyCode = alloys.Keys.First();
                }

                SetupDialog();
            }
            catch (Exception ex)
            {
                capi.Logger.Error("Zenmelor's Calculator: Error initializing calculator: {0}", ex);
                capi.Logger.Error("Zenmelor's Calculator: Stack trace: {0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the recipe table and display names; the metal codes used as recipe keys are the
        /// same strings looked up in metalNames, and a code missing there is shown raw.
        /// </summary>
        private void InitializeAlloyData()
        {
            // Recipe values are ranges: [min, max] as fractions 0-1
            alloys = new Dictionary<string, AlloyData>
            {
                ["tinBronze"] = new AlloyData
                {
                    Name = "Tin Bronze",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["copper"] = new double[] { 0.88, 0.92 },
                        ["tin"] = new double[] { 0.08, 0.12 }
                    }
                },
                ["bismuthBronze"] = new AlloyData
                {
                    Name = "Bismuth Bronze",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["copper"] = new double[] { 0.50, 0.70 },
                        ["zinc"] = new double[] { 0.20, 0.30 },
                        ["bismuth"] = new double[] { 0.10, 0.20 }
                    }
                },
                ["blackBronze"] = new AlloyData
                {
                    Name = "Black Bronze",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["copper"] = new double[] { 0.68, 0.84 },
                        ["gold"] = new double[] { 0.08, 0.16 },
                        ["silver"] = new double[] { 0.08, 0.16 }
                    }
                },
                ["brass"] = new AlloyData
                {
                    Name = "Brass",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["copper"] = new double[] { 0.60, 0.70 },
                        ["zinc"] = new double[] { 0.30, 0.40 }
                    }
                },
                ["cupronickel"] = new AlloyData
                {
                    Name = "Cupronickel",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["copper"] = new double[] { 0.65, 0.75 },
                        ["nickel"] = new double[] { 0.25, 0.35 }
                    }
                },
                ["electrum"] = new AlloyData
                {
                    Name = "Electrum",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["gold"] = new double[] { 0.40, 0.60 },
                        ["silver"] = new double[] { 0.40, 0.60 }
                    }
                },
                ["molybdochalkos"] = new AlloyData
                {
                    Name = "Molybdochalkos",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["lead"] = new double[] { 0.88, 0.92 },
                        ["copper"] = new double[] { 0.08, 0.12 }
                    }
                },
                ["leadSolder"] = new AlloyData
                {
                    Name = "Lead Solder",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["lead"] = new double[] { 0.45, 0.55 },
                        ["tin"] = new double[] { 0.45, 0.55 }
                    }
                },
                ["silverSolder"] = new AlloyData
                {
                    Name = "Silver Solder",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["silver"] = new double[] { 0.40, 0.50 },
                        ["tin"] = new double[] { 0.50, 0.60 }
                    }
                },
                ["pewter"] = new AlloyData
                {
                    Name = "Pewter",
                    Recipe = new Dictionary<string, double[]>
                    {
                        ["tin"] = new double[] { 0.80, 0.94 },
                        ["lead"] = new double[] { 0.05, 0.10 },
                        ["copper"] = new double[] { 0.01, 0.05 }
                    }
                },
            };

            // Initialize metal names
            metalNames = new Dictionary<string, string>
            {
                ["copper"] = "Copper",
                ["tin"] = "Tin",
                ["bismuth"] = "Bismuth",
                ["zinc"] = "Zinc",
                ["gold"] = "Gold",
                ["silver"] = "Silver",
                ["lead"] = "Lead",
                ["nickel"] = "Nickel"
            };

            // Initialize metal nugget textures
            metalNuggetTextures = new Dictionary<string, string>
            {
                ["copper"] = "icons/Nugget-copper",
                ["tin"] = "icons/Nugget-tin",
                ["bismuth"] = "icons/Nugget-bismuth",
                ["zinc"] = "icons/Nugget-zinc",
                ["gold"] = "icons/Nugget-gold",
                ["silver"] = "icons/Nugget-silver",
                ["lead"] = "icons/Nugget-lead",
                ["nickel"] = "icons/Nugget-nickel"
            };
        }

        /// <summary>
        /// Returns a mod-relative texture path without domain or extension; SetupDialog adds both.
        /// An unknown code gives null, which SetupDialog treats as "no image".
        /// </summary>
        private string GetAlloyIngotTexture(string alloyCode)
        {
            // Map alloy codes to ingot textures in the mod's icons folder
            switch (alloyCode)
            {
                case "tinBronze": return "icons/Ingot-tinbronze";
                case "bismuthBronze": return "icons/Ingot-bismuthbronze";
                case "blackBronze": return "icons/Ingot-blackbronze";
                case "brass": return "icons/Ingot-brass";
                case "cupronickel": return "icons/Ingot-cupronickel";
                case "electrum": return "icons/Ingot-electrum";
                case "molybdochalkos": return "icons/Ingot-molybdochalkos";
                case "leadSolder": return "icons/Ingot-leadsolder";
                case "silverSolder": return "icons/Ingot-silversolder";
                case "pewter": return "icons/Ingot-leadsolder"; // Pewter uses leadsolder texture as it's similar
                default: return null;
            }
        }

        /// <summary>
        /// Seeds every alloy with one ingot and each metal at the integer midpoint of its range.
        /// For example, tin bronze copper becomes (88 + 92) / 2 = 90, and pewter lead (5 + 10) / 2
        /// = 7 because of integer division.
        /// </summary>
        private void InitializeAlloyState()
        {
            // Initialize state for each alloy
            foreach (var kvp in alloys)
            {
                string code = kvp.Key;
                AlloyData data = kvp.Value;
                
                alloyIngots[code] = 1;
                
                // Initialize percentages for each metal in the recipe (use average of min/max)
                foreach (var recipeKvp in data.Recipe)
                {
                    string metalCode = recipeKvp.Key;
                    double[] range = recipeKvp.Value;
                    // Casting to int truncates the fraction to a whole percentage; the same
                    // conversion is repeated wherever ranges are read, so limits stay consistent
                    // across methods.
                    int minPct = (int)(range[0] * 100);
                    int maxPct = (int)(range[1] * 100);
                    int avgPct = (minPct + maxPct) / 2;
                    string key = code + "_" + metalCode;
                    alloyMetalPercentages[key] = avgPct;
                }
            }
        }

        /// <summary>
        /// Builds the full composer for the selected alloy only. It is rerun on every alloy switch,
        /// because the highlighted button, the slider count and the labels all depend on the
        /// selection.
        /// </summary>
        private void SetupDialog()
        {
            // Without a valid selection the method returns before any composer exists, and
            // SingleComposer keeps its previous value.
            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode))
            {
                capi.Logger.Error("Zenmelor's Calculator: Invalid current alloy code");
                return;
            }

            // The dialog size is fixed rather than autosized, so the layout below relies on
            // absolute coordinates inside 950 by 500.
            double dialogWidth = 950;
            double dialogHeight = 500;
            ElementBounds dialogBounds = ElementStdBounds.AutosizedMainDialog
                .WithAlignment(EnumDialogArea.CenterMiddle)
                .WithFixedSize(dialogWidth, dialogHeight);

            GuiComposer composer = capi.Gui.CreateCompo("orecalculator", dialogBounds)
                .AddDialogBG(ElementBounds.Fill, true)
                .AddDialogTitleBar("Zenmelor's Ingot Calculator", OnTitleBarClose);

            // ========== LEFT COLUMN: ALLOY BUTTON LIST ==========
            double leftColumnX = 10;
            double buttonY = 50;
            double buttonWidth = 200;
            double buttonHeight = 35;
            double buttonSpacing = 5;

            double currentButtonY = buttonY;
            // One button per alloy, stacked 40 apart (35 high plus 5 gap) from y = 50; ten alloys
            // therefore end at y = 445.
            foreach (var kvp in alloys)
            {
                string code = kvp.Key;
                string name = kvp.Value.Name;
                bool isSelected = code == currentAlloyCode;

                ElementBounds buttonBounds = ElementBounds.Fixed(leftColumnX, currentButtonY, buttonWidth, buttonHeight);
                // The selected alloy is marked only by its button style, which is why a selection
                // change needs a full rebuild.
                EnumButtonStyle buttonStyle = isSelected ? EnumButtonStyle.MainMenu : EnumButtonStyle.Normal;
                
                // code is declared inside the loop body, so each lambda keeps its own alloy code.
                composer.AddButton(name, () => OnAlloySelected(code), buttonBounds, buttonStyle, "btn_" + code);
                
                currentButtonY += buttonHeight + buttonSpacing;
            }

            // ========== RIGHT COLUMN: ALLOY DETAILS ==========
            double rightColumnX = leftColumnX + buttonWidth + 20;
            // With the values above, the right column starts at x = 230 and is 950 - 230 - 20 =
            // 700 wide.
            double rightColumnWidth = dialogWidth - rightColumnX - 20;
            double contentY = 50;

            // Show only the current selected alloy
            AlloyData currentAlloy = alloys[currentAlloyCode];
            
            // Alloy ingot texture in the top right corner of the details column
            string ingotTexturePath = GetAlloyIngotTexture(currentAlloyCode);
            // The image is optional; a null path or a missing asset just leaves the corner empty
            // without failing the dialog.
            if (!string.IsNullOrEmpty(ingotTexturePath))
            {
                // The image is referenced with the "obtalio" domain. The existence check below
                // has to add the "textures/" prefix itself.
                AssetLocation ingotTextureLocation = new AssetLocation("obtalio", ingotTexturePath + ".png");
                // Verify the texture exists
                AssetLocation checkLocation = ingotTextureLocation.Clone().WithPathPrefixOnce("textures/");
                // TryGet returns null for a missing asset, which the check below relies on.
                IAsset textureAsset = capi.Assets.TryGet(checkLocation, true);
                
                if (textureAsset != null)
                {
                    // A 100 by 100 box pinned to the column's right edge: 230 + 700 - 110 = 820.
                    ElementBounds ingotTextureBounds = ElementBounds.Fixed(rightColumnX + rightColumnWidth - 110, contentY, 100, 100);
                    composer.AddImage(ingotTextureBounds, ingotTextureLocation);
                }
            }

            // The name is 120 narrower than the column so it cannot run under the ingot image.
            ElementBounds nameBounds = ElementBounds.Fixed(rightColumnX, contentY + 5, rightColumnWidth - 120, 30);
            composer.AddStaticText(currentAlloy.Name, CairoFont.WhiteMediumText(), nameBounds);

            // Input row starts at y = 160, just below the 100-high image that begins at y = 50.
            double yPos = contentY + 110;

            // Number of ingots input
            ElementBounds ingotLabelBounds = ElementBounds.Fixed(rightColumnX, yPos, 150, 25);
            composer.AddStaticText("Target Ingots:", CairoFont.WhiteSmallText(), ingotLabelBounds);
            
            ElementBounds ingotInputBounds = ElementBounds.Fixed(rightColumnX + 160, yPos, 80, 30);
            // The input starts empty; InitializeValues fills it after Compose, and every later
            // edit goes to OnIngotChanged.
            composer.AddNumberInput(ingotInputBounds, OnIngotChanged, CairoFont.WhiteSmallText(), "ingotInput");
            
            yPos += 50;

            // Metal percentage sliders
            ElementBounds percentageHeaderBounds = ElementBounds.Fixed(rightColumnX, yPos - 20, rightColumnWidth, 20);
            composer.AddStaticText("Metal Percentages:", CairoFont.WhiteSmallText(), percentageHeaderBounds);
            
            // First slider at y = 210, each further metal 45 lower; a three-metal alloy puts its
            // last slider row at 300.
            double sliderY = yPos;
            double sliderSpacing = 45;

            foreach (var recipeKvp in currentAlloy.Recipe)
            {
                string metalCode = recipeKvp.Key;
                double[] range = recipeKvp.Value;

                ElementBounds metalLabelBounds = ElementBounds.Fixed(rightColumnX, sliderY + 5, 100, 25);
                string metalDisplayName = metalNames.ContainsKey(metalCode) ? metalNames[metalCode] : metalCode;
                composer.AddStaticText(metalDisplayName, CairoFont.WhiteSmallText(), metalLabelBounds);

                // Kept as a separate variable for the slider callback below, which passes this
                // metal to OnSliderChanged.
                string capturedMetal = metalCode;
                ElementBounds sliderBounds = ElementBounds.Fixed(rightColumnX + 110, sliderY + 5, 250, 25);
                // The id "slider_" + metal is how InitializeValues, NormalizeAlloyPercentages and
                // UpdatePercentageLabels find this slider again.
                composer.AddSlider((int val) => { OnSliderChanged(capturedMetal, val); return true; }, sliderBounds, "slider_" + metalCode);

                ElementBounds rangeLabelBounds = ElementBounds.Fixed(rightColumnX + 370, sliderY + 5, 120, 25);
                int minPct = (int)(range[0] * 100);
                int maxPct = (int)(range[1] * 100);
                // Shows only the range at first; the "pct_" + metal id lets the update methods
                // replace it with "current% (min-max%)".
                composer.AddStaticText($"({minPct}-{maxPct}%)", CairoFont.WhiteSmallText(), rangeLabelBounds, "pct_" + metalCode);

                sliderY += sliderSpacing;
            }

            // Separator
            double separatorY = sliderY + 20;
            ElementBounds separatorBounds = ElementBounds.Fixed(rightColumnX, separatorY, rightColumnWidth, 70);
            composer.AddInset(separatorBounds, 2);

            // Results display
            ElementBounds resultHeaderBounds = ElementBounds.Fixed(rightColumnX + 10, separatorY + 10, 200, 20);
            composer.AddStaticText("Required Nuggets:", CairoFont.WhiteSmallText(), resultHeaderBounds);
            
            ElementBounds resultBounds = ElementBounds.Fixed(rightColumnX + 10, separatorY + 35, rightColumnWidth - 20, 30);
            // Starts empty; CalculateResults finds it by the "resultText" id and fills it.
            composer.AddRichtext("", CairoFont.WhiteSmallText(), resultBounds, "resultText");

            // Close button
            ElementBounds closeButtonBounds = ElementBounds.Fixed(dialogWidth - 120, dialogHeight - 40, 100, 30);
            composer.AddButton("Close", OnCloseClick, closeButtonBounds, EnumButtonStyle.Normal);

            // Compose and store the composer
            SingleComposer = composer.Compose();
            
            // Initialize values AFTER Compose() so we can get elements
            InitializeValues();
        }

        /// <summary>
        /// Runs after Compose, because the elements it fills can only be looked up once composed.
        /// It copies stored state into the input and sliders, clamping each percentage to its
        /// range, then refreshes labels and results.
        /// </summary>
        private void InitializeValues()
        {
            if (SingleComposer == null) return;

            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode)) return;

            AlloyData currentAlloy = alloys[currentAlloyCode];
            // Falls back to 1 ingot if the alloy has no stored count.
            int ingots = alloyIngots.ContainsKey(currentAlloyCode) ? alloyIngots[currentAlloyCode] : 1;

            // Initialize ingot input
            var ingotInput = SingleComposer.GetNumberInput("ingotInput");
            if (ingotInput != null)
            {
                ingotInput.SetValue(ingots.ToString());
            }

            // Initialize sliders and update percentage labels with current values
            foreach (var recipeKvp in currentAlloy.Recipe)
            {
                string metalCode = recipeKvp.Key;
                string key = currentAlloyCode + "_" + metalCode;
                double[] range = recipeKvp.Value;
                int minPct = (int)(range[0] * 100);
                int maxPct = (int)(range[1] * 100);
                
                // Use stored value or initialize to average
                int percentage;
                // A missing entry is seeded with the range midpoint, the same rule
                // InitializeAlloyState uses.
                if (!alloyMetalPercentages.ContainsKey(key))
                {
                    // Initialize to average of min/max
                    int avgPct = (minPct + maxPct) / 2;
                    alloyMetalPercentages[key] = avgPct;
                }
                percentage = alloyMetalPercentages[key];
                
                // Ensure percentage is within range
                percentage = Math.Max(minPct, Math.Min(maxPct, percentage));
                // The clamped value is written back so the dictionary, slider and label all agree.
                alloyMetalPercentages[key] = percentage;
                
                // Update the slider value
                var slider = SingleComposer.GetSlider("slider_" + metalCode);
                if (slider != null)
                {
                    // The slider must hold the right value before UpdatePercentageLabels runs,
                    // because that method reads the slider and copies it back into the dictionary.
                    slider.SetValues(percentage, minPct, maxPct, 1, "%");
                }
            }
            
            // Update percentage labels to show current values
            UpdatePercentageLabels();

            // Calculate and display initial results
            CalculateResults();
        }

        /// <summary>
        /// Clicking the already selected alloy is a no-op. Otherwise the GUI is rebuilt and
        /// restores that alloy's own stored ingots and percentages. Always returns true to report
        /// the click as handled.
        /// </summary>
        private bool OnAlloySelected(string code)
        {
            if (code != currentAlloyCode && alloys.ContainsKey(code))
            {
                // Update current alloy
                currentAlloyCode = code;
                // Recreate dialog with new alloy selected
                SetupDialog();
            }
            return true;
        }

        /// <summary>
        /// Called on each edit of the ingot input; empty or non-numeric text is ignored, so the
        /// last valid count stays in effect.
        /// </summary>
        private void OnIngotChanged(string value)
        {
            if (SingleComposer == null) return;
            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode)) return;
            if (string.IsNullOrEmpty(value)) return;

            if (int.TryParse(value, out int ingots))
            {
                // Values below 1 are stored as 1 without rewriting the input text, while values
                // above 24 are also written back to the input.
                if (ingots < 1) ingots = 1;
                if (ingots > MAX_INGOTS) 
                {
                    ingots = MAX_INGOTS;
                    // Update UI to reflect the capped value
                    var ingotInput = SingleComposer.GetNumberInput("ingotInput");
                    if (ingotInput != null) ingotInput.SetValue(ingots.ToString());
                }

                alloyIngots[currentAlloyCode] = ingots;
                CalculateResults();
            }
        }

        /// <summary>
        /// Order matters: the new value is stored first, because NormalizeAlloyPercentages reads it
        /// from the dictionary. The results are computed last, from the rebalanced values.
        /// </summary>
        private void OnSliderChanged(string metal, int value)
        {
            try
            {
                if (SingleComposer == null) return;
                if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode)) return;

                string key = currentAlloyCode + "_" + metal;
                alloyMetalPercentages[key] = value;

                // Update only the changed metal's label directly (no need to re-find it)
                UpdateSinglePercentageLabel(metal);

                // Adjust other metals towards a total of 100%.
                NormalizeAlloyPercentages(metal);
                CalculateResults();
            }
            catch (Exception ex)
            {
                // Errors are logged as message only, and the slider event is still reported as
                // handled.
                capi.Logger.Error("Zenmelor's Calculator: Error in OnSliderChanged: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Adjusts all other metals in the alloy towards a total of 100%.
        /// Uses proportional redistribution based on each metal's current value, clamped to each metal's range.
        /// </summary>
        private void NormalizeAlloyPercentages(string changedMetal)
        {
            if (SingleComposer == null) return;
            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode)) return;
            
            // Example for tin bronze: moving copper to 92 leaves tin (10) as the only other metal,
            // with target 100 - 92 = 8. Tin gets 10/10 × 8 = 8, inside 8–12, so the total is
            // exactly 100.
            AlloyData currentAlloy = alloys[currentAlloyCode];
            List<string> allMetals = currentAlloy.Recipe.Keys.ToList();

            // With only 1 metal there's nothing to redistribute.
            if (allMetals.Count <= 1) return;

            // Sum the current percentages of all OTHER (non-changed) metals.
            int sumOfOthers = 0;
            foreach (string metal in allMetals)
            {
                if (metal == changedMetal) continue;
                string key = currentAlloyCode + "_" + metal;
                if (alloyMetalPercentages.ContainsKey(key))
                {
                    sumOfOthers += alloyMetalPercentages[key];
                }
            }

            string changedKey = currentAlloyCode + "_" + changedMetal;
            if (!alloyMetalPercentages.ContainsKey(changedKey)) return;
            int changedValue = alloyMetalPercentages[changedKey];

            // How much must the others collectively occupy to hit exactly 100%?
            int targetOthersTotal = UNITS_PER_INGOT - changedValue;

            // Stops when there is nothing to scale (others sum to 0) or the changed metal alone
            // exceeds 100.
            if (sumOfOthers <= 0 || targetOthersTotal < 0) return;

            // Redistribute proportionally, then clamp each to its valid range.
            foreach (string metal in allMetals)
            {
                if (metal == changedMetal) continue;

                string key = currentAlloyCode + "_" + metal;
                if (!alloyMetalPercentages.ContainsKey(key)) continue;

                // Each other metal keeps its share of the others' current total, so their ratio to
                // one another is preserved before clamping.
                double proportion = (double)alloyMetalPercentages[key] / sumOfOthers;
                int newValue = (int)Math.Round(proportion * targetOthersTotal);

                double[] range = currentAlloy.Recipe[metal];
                int minPct = (int)(range[0] * 100);
                int maxPct = (int)(range[1] * 100);
                // Clamping can leave the total off 100. For bismuth bronze with copper at 70, zinc
                // (25) and bismuth (15) share 30: zinc 18.75 rounds to 19 and is raised to its
                // minimum 20, bismuth becomes 11, giving 101.
                newValue = Math.Max(minPct, Math.Min(maxPct, newValue));

                alloyMetalPercentages[key] = newValue;

                var slider = SingleComposer.GetSlider("slider_" + metal);
                if (slider != null)
                {
                    slider.SetValues(newValue, minPct, maxPct, 1, "%");
                }
                // The slider and label of each rebalanced metal are refreshed here, because only
                // the moved metal's label was refreshed by the caller.
                UpdateSinglePercentageLabel(metal);
            }
        }

        /// <summary>
        /// Updates the percentage label for a single metal by its known ID.
        /// More efficient than iterating when only one metal changed.
        /// </summary>
        private void UpdateSinglePercentageLabel(string metal)
        {
            if (SingleComposer == null) return;
            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode)) return;

            AlloyData currentAlloy = alloys[currentAlloyCode];
            if (!currentAlloy.Recipe.ContainsKey(metal)) return;

            string key = currentAlloyCode + "_" + metal;
            // 50 is used for display only if no value was ever stored; nothing is written back.
            int percentage = alloyMetalPercentages.ContainsKey(key) ? alloyMetalPercentages[key] : 50;

            double[] range = currentAlloy.Recipe[metal];
            int minPct = (int)(range[0] * 100);
            int maxPct = (int)(range[1] * 100);

            // For example "90% (88-92%)" for tin bronze copper at its default.
            string displayText = $"{percentage}% ({minPct}-{maxPct}%)";

            var pctText = SingleComposer.GetStaticText("pct_" + metal);
            if (pctText != null)
            {
                pctText.SetValue(displayText);
            }
        }

        /// <summary>
        /// Refreshes every metal label of the current alloy. A slider's value is treated as the
        /// source of truth and copied into the dictionary; the dictionary is used only when no
        /// slider is found.
        /// </summary>
        private void UpdatePercentageLabels()
        {
            if (SingleComposer == null) return;
            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode)) return;

            AlloyData currentAlloy = alloys[currentAlloyCode];

            foreach (var recipeKvp in currentAlloy.Recipe)
            {
                string metalCode = recipeKvp.Key;
                string key = currentAlloyCode + "_" + metalCode;
                int percentage = 50; // Default

                // First try to get from slider to ensure it's in sync
                var slider = SingleComposer.GetSlider("slider_" + metalCode);
                if (slider != null)
                {
                    percentage = slider.GetValue();
                    // Update dictionary with current slider value
                    alloyMetalPercentages[key] = percentage;
                }
                else if (alloyMetalPercentages.ContainsKey(key))
                {
                    // Fallback to dictionary if slider not available
                    percentage = alloyMetalPercentages[key];
                }

                // Get range from recipe
                double[] range = recipeKvp.Value;
                int minPct = (int)(range[0] * 100);
                int maxPct = (int)(range[1] * 100);

                string displayText = $"{percentage}% ({minPct}-{maxPct}%)";

                var pctText = SingleComposer.GetStaticText("pct_" + metalCode);
                if (pctText != null)
                {
                    pctText.SetValue(displayText);
                }
            }
        }

        /// <summary>
        /// Converts the current percentages into nugget counts for the chosen ingot count and
        /// writes them into the results text. It first rounds each metal's mass and rounds up to
        /// whole nuggets, then nudges the counts toward ingots × 20.
        /// </summary>
        private void CalculateResults()
        {
            if (SingleComposer == null)
            {
                capi.Logger.Warning("Zenmelor's Calculator: CalculateResults called but SingleComposer is null!");
                return;
            }

            if (string.IsNullOrEmpty(currentAlloyCode) || !alloys.ContainsKey(currentAlloyCode))
            {
                capi.Logger.Warning("Zenmelor's Calculator: Invalid currentAlloyCode: {0}", currentAlloyCode);
                return;
            }

            AlloyData currentAlloy = alloys[currentAlloyCode];
            // Same fallback of 1 ingot as InitializeValues.
            int ingots = alloyIngots.ContainsKey(currentAlloyCode) ? alloyIngots[currentAlloyCode] : 1;
            
            // Total mass units needed for the target ingots (each ingot = 100 units).
            int totalMassNeeded = ingots * UNITS_PER_INGOT;

            // Total nuggets needed for the target ingots (each ingot = 20 nuggets).
            int nugetsTarget = ingots * (UNITS_PER_INGOT / UNITS_PER_CHUNK);

            // Calculate mass units and nuggets for each metal component
            Dictionary<string, int> nuggetsPartition = new Dictionary<string, int>();

            // Running total of the per-metal counts, compared with the target after the loop to
            // decide whether any adjustment is needed.
            int nuggetSum = 0;

            foreach (var recipeKvp in currentAlloy.Recipe)
            {
                string metalCode = recipeKvp.Key;
                string key = currentAlloyCode + "_" + metalCode;

                int minPct = (int)(recipeKvp.Value[0] * 100);
                int maxPct = (int)(recipeKvp.Value[1] * 100);

                // Get current percentage from dictionary or use average of min/max
                int percentage = 50;
                if (alloyMetalPercentages.ContainsKey(key))
                {
                    percentage = alloyMetalPercentages[key];
                }
                else
                {
                    // A missing percentage is seeded with the range midpoint and stored, as in
                    // InitializeAlloyState.
                    percentage = (minPct + maxPct) / 2;
                    alloyMetalPercentages[key] = percentage;
                }

                // Ensure percentage is within valid range for this specific metal
                percentage = Math.Max(minPct, Math.Min(maxPct, percentage));

                // Example, pewter with 1 ingot at defaults tin 87, lead 7, copper 3: masses 87, 7
                // and 3, out of 100 units.
                int metalMassNeeded = (int)Math.Round((percentage / 100.0) * totalMassNeeded);
                // Rounding up gives ceil(17.4) = 18, ceil(1.4) = 2 and ceil(0.6) = 1, so the sum
                // is 21 against a target of 20.
                int metalNuggets = (int)Math.Ceiling(metalMassNeeded / (double)UNITS_PER_CHUNK);

                nuggetsPartition[metalCode] = metalNuggets;
                nuggetSum += metalNuggets;
            }

            // If the sum of the nuggets doesn't match the target, redistribute by
            // adjusting metals one nugget at a time, starting with the largest amounts.
            if (nuggetSum != nugetsTarget)
            {
                // Positive means nuggets must be added, negative means removed; in the pewter
                // example this is -1.
                int unitsToDistribute = nugetsTarget - nuggetSum;
                
                // The largest amounts are adjusted first, since one nugget is a smaller relative
                // change there. In the pewter example tin drops from 18 to 17, giving tin 17, lead
                // 2, copper 1.
                List<KeyValuePair<string, int>> metalsList = nuggetsPartition.OrderByDescending(x => x.Value).ToList();
                
                // Caps the number of passes at 100. If every metal is already at 1 nugget and
                // removals are still needed, the loop ends here and the sum stays off target.
                int maxIterations = UNITS_PER_INGOT;
                int iteration = 0;
                while (unitsToDistribute != 0 && iteration < maxIterations)
                {
                    iteration++;
                    
                    // Adjust metals (increase or decrease)
                    foreach (var metalPair in metalsList)
                    {
                        if (unitsToDistribute == 0) {
                            break;
                        }
                        
                        string metalCode = metalPair.Key;
                        
                        // Additions go to any metal. A removal is skipped for a metal already at 1
                        // nugget, so a metal present in the recipe is never shown with zero.
                        if (unitsToDistribute > 0)
                        {
                            // Increase - no constraint needed (more material)
                            nuggetsPartition[metalCode]++;
                            unitsToDistribute--;
                        }
                        else if (unitsToDistribute < 0 && nuggetsPartition[metalCode] > 1)
                        {
                            // Decrease only if it won't go below 1 nugget
                            nuggetsPartition[metalCode]--;
                            unitsToDistribute++;
                        }
                    }
                }
            }

            // Build results string
            string resultText = "";
            // Output follows recipe order, e.g. "Tin: 17   Lead: 2   Copper: 1" after trimming the
            // trailing spaces.
            foreach (var recipeKvp in currentAlloy.Recipe)
            {
                string metalCode = recipeKvp.Key;
                if (!nuggetsPartition.ContainsKey(metalCode))
                {
                    continue;
                }
                int nuggets = nuggetsPartition[metalCode];

                string metalDisplayName = metalNames.ContainsKey(metalCode) ? metalNames[metalCode] : metalCode;
                resultText += $"{metalDisplayName}: {nuggets}   ";
            }

            // Only an alloy with an empty recipe would reach this.
            if (string.IsNullOrEmpty(resultText))
            {
                resultText = "No data";
            }

            // Found by the "resultText" id set in SetupDialog; a missing element is logged and the
            // display is left unchanged.
            var resultElement = SingleComposer.GetRichtext("resultText");
            if (resultElement != null)
            {
                try
                {
                    resultElement.SetNewText(resultText.Trim(), CairoFont.WhiteSmallText());
                }
                catch (Exception ex)
                {
                    capi.Logger.Error("Zenmelor's Calculator: Error setting result text: {0}", ex.Message);
                }
            }
            else
            {
                capi.Logger.Error("Zenmelor's Calculator: resultText element not found!");
            }
        }

        /// <summary>
        /// Title bar close and the Close button both use the dialog's normal close. The dialog
        /// object and its stored state stay alive for the next toggle.
        /// </summary>
        private void OnTitleBarClose()
        {
            TryClose();
        }

        private bool OnCloseClick()
        {
            TryClose();
            return true;
        }

        /// <summary>
        /// Must equal the hotkey code registered in ObtaLioMod, which ties this dialog to that key.
        /// </summary>
        public override string ToggleKeyCombinationCode => "obtalio_open";
    }

    /// <summary>
    /// Plain data holder for one alloy: display name plus metal code to [min, max] fraction range.
    /// </summary>
    public class AlloyData
    {
        public string Name { get; set; }
        /// <summary>
        /// Each array is read by index 0 as minimum and 1 as maximum, so every entry needs at least
        /// two values.
        /// </summary>
        public Dictionary<string, double[]> Recipe { get; set; } // Range: [min, max] as decimals 0-1
    }
}
