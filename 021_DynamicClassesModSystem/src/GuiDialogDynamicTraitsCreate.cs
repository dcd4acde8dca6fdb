/*
 * Runs a two-tab character creation dialog for the Vintage Story client. Tab 0 edits the player's
 * skin through the ExtraSkinnable behavior. Tab 1 builds three trait lists from the client trait
 * catalog (available positive, available negative and chosen), keeps a point budget, and enforces
 * group limits, incompatibilities and opposite-sign stat clashes. Every change rebuilds the whole
 * "createcharacter" composer through ComposeGuis, which keeps scroll offsets and redraws the
 * player preview in an inset. The untyped modSys object is reached only through reflection, for
 * setCharacterClass, randomizeSkin and getPreviousSelection. Confirm sends the chosen codes, class
 * and gear through DynamicClassesModSystem; loadouts persist through LoadoutStore, and trait icons
 * and badges live in static caches shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Cairo;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace DynamicClassesModSystem
{
    /// <summary>
    /// Dialog state sits in instance fields that both tabs share. Any handler that changes a
    /// selection or a list has to call ComposeGuis afterwards, because the GUI elements are rebuilt
    /// from these fields and never edited in place.
    /// </summary>
    public class GuiDialogDynamicTraitsCreate : GuiDialog
    {
        /// <summary>
        /// Read from the mod system on every access, so a changed config value takes effect at the
        /// next recalculation without reopening the dialog.
        /// </summary>
        private static int clientSameGroupPosPenalty => DynamicClassesModSystem.clientSameGroupPosPenalty;
        private static int clientSameGroupNegPenalty => DynamicClassesModSystem.clientSameGroupNegPenalty;

        /// <summary>
        /// Math.Round uses banker's rounding by default, so I(2.5) gives 2 and I(3.5) gives 4.
        /// </summary>
        private static int I(double v) => (int)Math.Round(v);
        /// <summary>
        /// Builds fixed bounds with all four values rounded through I, so fractional scaled sizes
        /// land on whole pixels.
        /// </summary>
        private static ElementBounds F(double x, double y, double w, double h) => ElementBounds.Fixed(I(x), I(y), I(w), I(h));

        /// <summary>
        /// Any exception from the logger is swallowed, so a logging failure can never break dialog
        /// code.
        /// </summary>
        private static void Log(ICoreAPI api, string msg) { try { api.Logger.Notification("[DynamicTraits] " + msg); } catch { } }
        /// <summary>
        /// Keeps only letters, digits, underscore and hyphen. For example "iron will!" becomes
        /// "ironwill" and "sharp-eye" is unchanged. Used as the last file-name candidate when
        /// looking up trait icons.
        /// </summary>
        private static string SanitizeForPath(string s) => new string(s.Where(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '-').ToArray());

        /// <summary>
        /// Rebuilds the trait-to-group map, the per-group limit and the per-group description from
        /// the cached groups on every call. Groups with null codes or a blank title are skipped. A
        /// title repeated in a later group (matched case-insensitively) overwrites the earlier
        /// values, and a code listed in two groups ends up mapped to the later one.
        /// </summary>
        private void EnsureGroupMapFromCache()
        {
            // traitToGroup is cleared in place, while the two per-group maps are replaced with
            // fresh case-insensitive dictionaries.
            traitToGroup.Clear();
            groupMaxChoicesByTitle = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            groupDescByTitle = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var groups = DynamicClassesModSystem.ReadGroupsClient();
            foreach (var g in groups)
            {
                if (g?.Codes == null || string.IsNullOrWhiteSpace(g.Title)) continue;
                // A negative MaxChoices is clamped to 0. WouldViolateGroupRules treats 0 as no
                // explicit limit, so such a group falls back to the block-same-group setting.
                int maxChoices = Math.Max(0, g.MaxChoices);
                string desc = g.Description ?? "";
                groupMaxChoicesByTitle[g.Title] = maxChoices;
                groupDescByTitle[g.Title] = desc;

                foreach (var code in g.Codes)
                {
                    if (!string.IsNullOrWhiteSpace(code))
                        traitToGroup[code] = g.Title;
                }
            }
        }

        private static void IconLog(ICoreClientAPI capi, string msg) { }

        /// <summary>
        /// Asset domain used to build every trait icon location, for example
        /// "&lt;domain&gt;:textures/gui/traits/&lt;code&gt;.png".
        /// </summary>
        private const string ModDomain = "sonitodynamictraitsrebirth";

        /// <summary>
        /// The declaration order matches the cycle NextMode walks through when the sort button is
        /// pressed.
        /// </summary>
        private enum TraitSortMode { PointsDesc, PointsAsc, TitleAsc, TitleDesc }
        private TraitSortMode sortMode = TraitSortMode.PointsDesc;

        /// <summary>
        /// The label shown on the sort button. TitleDesc is the only mode that reaches the default
        /// arm.
        /// </summary>
        private string SortModeLabel() => sortMode switch
        {
            TraitSortMode.PointsDesc => "Sort: Points ↓",
            TraitSortMode.PointsAsc => "Sort: Points ↑",
            TraitSortMode.TitleAsc => "Sort: A → Z",
            _ => "Sort: Z → A"
        };
        /// <summary>
        /// Advances one step and wraps: PointsDesc → PointsAsc → TitleAsc → TitleDesc → PointsDesc.
        /// </summary>
        private static TraitSortMode NextMode(TraitSortMode m) => m switch
        {
            TraitSortMode.PointsDesc => TraitSortMode.PointsAsc,
            TraitSortMode.PointsAsc => TraitSortMode.TitleAsc,
            TraitSortMode.TitleAsc => TraitSortMode.TitleDesc,
            _ => TraitSortMode.PointsDesc
        };

        /// <summary>
        /// Null means no key combination is registered, so the dialog opens only through code such
        /// as PrepAndOpen.
        /// </summary>
        public override string ToggleKeyCombinationCode => null;
        /// <summary>
        /// Grouped display starts on only if at least one group was cached when the dialog was
        /// constructed. The "Groups" button flips it afterwards.
        /// </summary>
        private bool groupsEnabled = DynamicClassesModSystem.ReadGroupsClient().Count > 0;

        /// <summary>
        /// Case-insensitive, so trait codes from the catalog and from group definitions match
        /// regardless of letter case.
        /// </summary>
        private Dictionary<string, string> traitToGroup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> groupMaxChoicesByTitle = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> groupDescByTitle = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly System.Collections.Generic.HashSet<string> selectedTraits = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Filled once in the constructor from the catalog, sorted by TypeOrd. Traits with TypeOrd
        /// of zero or below go into negTraits.
        /// </summary>
        private readonly List<TraitInfo> posTraits = new List<TraitInfo>();
        private readonly List<TraitInfo> negTraits = new List<TraitInfo>();
        /// <summary>
        /// Starting budget. RecalculateRemainingPoints replaces it from the chosen list after each
        /// change, so it is never adjusted incrementally.
        /// </summary>
        private int remainingPoints = DynamicClassesModSystem.ClientStartingPoints;

        /// <summary>
        /// Set in the constructor only. With both flags requested, skinOnly wins and this stays
        /// false.
        /// </summary>
        private readonly bool traitsOnly;
        private readonly bool skinOnly;

        /// <summary>
        /// Hooks a subclass can override. AllowKeepCurrent lets the currently applied skin variant
        /// appear even when its category is filtered out, and AllowedSkinPartSelection can hide
        /// whole skin parts.
        /// </summary>
        protected virtual bool AllowClassSelection => true;
        protected virtual bool AllowKeepCurrent => false;
        protected virtual bool AllowedSkinPartSelection(string code) => true;

        /// <summary>
        /// Selection indices use -1 for nothing selected. selChosen indexes chosenTraits and is the
        /// index that RemoveSelectedTrait removes.
        /// </summary>
        private int selAvailPos = -1;
        private int selAvailNeg = -1;
        private int selChosen = -1;
        /// <summary>
        /// Each TraitEntry moves between these three lists by reference. Adding removes it from an
        /// available list, and removing returns it through ReturnToAvailList.
        /// </summary>
        private List<TraitEntry> availPos = new List<TraitEntry>();
        private List<TraitEntry> availNeg = new List<TraitEntry>();
        private List<TraitEntry> chosenTraits = new List<TraitEntry>();

        /// <summary>
        /// The code of the highlighted available trait. The click handlers keep at most one of the
        /// two non-null, and the add button uses whichever is set, checking positive first.
        /// </summary>
        private string selectedAvailPosCode = null;
        private string selectedAvailNegCode = null;

        /// <summary>
        /// Collapse state per group title, kept across GUI rebuilds and separate for the two
        /// panels. A title that was never clicked counts as expanded.
        /// </summary>
        private Dictionary<string, bool> collapsedPosGroups = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, bool> collapsedNegGroups = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps a flat-list row index to the group title of the header drawn at that row.
        /// BuildItemsFor rebuilds both maps on each compose, and the click handlers use them to
        /// tell a header click from a trait click.
        /// </summary>
        private Dictionary<int, string> posHeaderIndexToTitle = new Dictionary<int, string>();
        private Dictionary<int, string> negHeaderIndexToTitle = new Dictionary<int, string>();

        /// <summary>
        /// Defaults: the class title starts at commoner, and starting gear starts at the random
        /// sentinel.
        /// </summary>
        private string selectedClassCode = "commoner";
        private string selectedGearCode = RandomGearCode;

        private string loadoutNameInput = "";
        private string selectedLoadoutName = "";

        /// <summary>
        /// For example, traitsOnly=true and skinOnly=true produce skin-only mode on tab 0.
        /// traitsOnly alone opens straight on tab 1, and neither flag opens on tab 0 with both tabs
        /// present.
        /// </summary>
        public GuiDialogDynamicTraitsCreate(ICoreClientAPI capi, object modSys, bool traitsOnly = false, bool skinOnly = false) : base(capi)
        {
            this.modSys = modSys;
            this.traitsOnly = traitsOnly && !skinOnly;
            this.skinOnly = skinOnly;

            if (this.traitsOnly) curTab = 1;
            else if (this.skinOnly) curTab = 0;

            // Reads the client catalog once at construction. Traits that arrive later only show up
            // through InitTraitsFromConfig during compose or through ReloadTraitsFromCache.
            foreach (var v in DynamicClassesModSystem.ReadTraitsClient(capi).Values.OrderBy(t => t.TypeOrd))
            {
                if (v.TypeOrd <= 0) negTraits.Add(v);
                else posTraits.Add(v);
            }
        }

        /// <summary>
        /// Held as object and only ever used through reflection by member name. Every use checks
        /// for null, so a null value just disables class and skin-randomize features.
        /// </summary>
        private readonly object modSys;
        /// <summary>
        /// 0 is the skin tab and 1 is the traits tab. ComposeGuis, OnMouseWheel and OnRenderGUI all
        /// branch on it.
        /// </summary>
        private int curTab;

        /// <summary>
        /// Looks for an instance field first and then a property with that name, public or not. It
        /// returns null when the object is null or neither member exists, so callers can chain it
        /// without checks.
        /// </summary>
        private static object GetFieldOrProperty(object o, string name)
        {
            if (o == null) return null;
            var t = o.GetType();
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (f != null) return f.GetValue(o);
            var p = t.GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (p != null) return p.GetValue(o);
            return null;
        }
        /// <summary>
        /// Mirrors GetFieldOrProperty for writing. If neither a field nor a property exists, the
        /// call silently does nothing.
        /// </summary>
        private static void SetFieldOrProperty(object obj, string name, object value)
        {
            if (obj == null) return;
            var t = obj.GetType();
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (f != null) { f.SetValue(obj, value); return; }
            var p = t.GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (p != null) p.SetValue(obj, value);
        }
        /// <summary>
        /// Resolves the behavior type by full name through Harmony's AccessTools, then finds the
        /// generic, parameterless Entity.GetBehavior&lt;T&gt;, closes it over that type and invokes
        /// it on the local player's entity. Returns null if either lookup fails.
        /// </summary>
        private object FindBehavior(string fullName)
        {
            var t = AccessTools.TypeByName(fullName); if (t == null) return null;
            var m = typeof(Entity).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                                  .FirstOrDefault(mm => mm.IsGenericMethodDefinition && mm.Name == "GetBehavior" && mm.GetParameters().Length == 0);
            if (m == null) return null;
            return m.MakeGenericMethod(t).Invoke(capi.World.Player.Entity, null);
        }
        /// <summary>
        /// Convenience lookup of the skinnable behavior by type name.
        /// </summary>
        private object FindSkinnable() => FindBehavior("Vintagestory.GameContent.EntityBehaviorExtraSkinnable");
        /// <summary>
        /// Finds a parameterless TesselateShape on the player's renderer, first declared on the
        /// renderer's own type and otherwise anywhere in its hierarchy, and invokes it so the
        /// preview reflects skin or clothing changes. Returns silently if there is no renderer or
        /// no such method.
        /// </summary>
        private void ReTesselate()
        {
            var ent = capi.World.Player.Entity;
            var er = ent?.Properties?.Client?.Renderer;
            if (er == null) return;
            var t = er.GetType();
            var m = t.GetMethod("TesselateShape", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)
                 ?? t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(mm => mm.Name == "TesselateShape" && mm.GetParameters().Length == 0);
            m?.Invoke(er, null);
        }
        /// <summary>
        /// Writes hideClothing on the player inventory behavior. If asked, it re-applies the
        /// character class and then always re-tessellates so the preview updates.
        /// </summary>
        private void SetHideClothing(bool hide, bool refreshClass = false)
        {
            var pinv = FindBehavior("Vintagestory.GameContent.EntityBehaviorPlayerInventory");
            if (pinv != null) SetFieldOrProperty(pinv, "hideClothing", hide);

            if (refreshClass && modSys != null)
            {
                try
                {
                    string cc = capi.World.Player.Entity?.WatchedAttributes?.GetString("characterClass", null);
                    // With no class stored in watched attributes, it falls back to the Code of the
                    // first entry in modSys.characterClasses, and to "noclass" if that is missing
                    // too.
                    if (string.IsNullOrEmpty(cc))
                    {
                        var classesObj = GetFieldOrProperty(modSys, "characterClasses");
                        var first = (classesObj as System.Collections.IEnumerable)?.Cast<object>()?.FirstOrDefault();
                        cc = (GetFieldOrProperty(first, "Code") as string) ?? "noclass";
                    }
                    var set = modSys.GetType().GetMethod("setCharacterClass",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    // Calls setCharacterClass(entity, code, true) by reflection. Any exception is
                    // swallowed, so a missing or changed method cannot break the dialog.
                    set?.Invoke(modSys, new object[] { capi.World.Player.Entity, cc, true });
                }
                catch { }
            }
            ReTesselate();
        }

        public void PrepAndOpen()
        {
            TryOpen();
        }

        /// <summary>
        /// Captures all input while open, so game controls don't react behind the dialog.
        /// </summary>
        public override bool CaptureAllInputs() => IsOpened();

        public override bool PrefersUngrabbedMouse => true;

        protected virtual void OnTitleBarClose()
        {
            TryClose();
        }

        /// <summary>
        /// Fetches the last skin selection from modSys by reflection. It returns an empty
        /// dictionary when modSys, the method or its result is missing, so OnRandomizeSkin always
        /// gets a non-null preselection.
        /// </summary>
        private Dictionary<string, string> InvokeGetPreviousSelection()
        {
            if (modSys == null) return new Dictionary<string, string>();
            var m = modSys.GetType().GetMethod("getPreviousSelection",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return new Dictionary<string, string>();
            return m.Invoke(modSys, null) as Dictionary<string, string> ?? new Dictionary<string, string>();
        }
        /// <summary>
        /// Turns doReloadShapeAndSkin off, lets modSys.randomizeSkin apply parts (fully random with
        /// an empty preselection, or restoring the given codes), then moves each color picker or
        /// dropdown to the applied variant. Finally it turns reloading back on and re-tessellates
        /// once. Returns true so it can serve as a button handler.
        /// </summary>
        private bool OnRandomizeSkin(Dictionary<string, string> preselection)
        {
            var player = capi.World.Player.Entity;
            var pinv = FindBehavior("Vintagestory.GameContent.EntityBehaviorPlayerInventory");
            if (pinv != null) SetFieldOrProperty(pinv, "doReloadShapeAndSkin", false);

            if (modSys != null && player != null)
            {
                // Matches randomizeSkin by name and a parameter count of 3 only, then calls it as
                // (entity, preselection, true).
                var m = modSys.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                      .FirstOrDefault(mm => mm.Name == "randomizeSkin" && mm.GetParameters().Length == 3);
                if (m != null) m.Invoke(modSys, new object[] { player, preselection, true });
            }

            var skinnable = player?.GetBehavior<EntityBehaviorExtraSkinnable>();
            // The controls are synced only while the composer exists. On the traits tab the picker
            // and dropdown keys are simply not found.
            if (skinnable != null && Composers.ContainsKey("createcharacter"))
            {
                var composer = Composers["createcharacter"];
                foreach (var skinpart in skinnable.AppliedSkinParts)
                {
                    var partcode = skinpart.PartCode;
                    var availPart = skinnable.AvailableSkinParts.FirstOrDefault(p => p.Code == partcode);
                    if (availPart == null) continue;
                    // FindIndex returns -1 when the applied variant is not among the part's
                    // variants, and Math.Max below maps that to the first entry.
                    int index = Array.FindIndex(availPart.Variants, v => v.Code == skinpart.Code);

                    // This uses the same test ComposeGuis uses to choose between a color picker
                    // and a dropdown, so the control key prefix always matches the control that
                    // was created.
                    if (availPart.Type == EnumSkinnableType.Texture && !availPart.UseDropDown)
                    {
                        composer.ColorListPickerSetValue("picker-" + partcode, Math.Max(0, index));
                    }
                    else
                    {
                        var dd = composer.GetDropDown("dropdown-" + partcode);
                        dd?.SetSelectedIndex(Math.Max(0, index));
                    }
                }
            }

            if (pinv != null) SetFieldOrProperty(pinv, "doReloadShapeAndSkin", true);
            ReTesselate();
            return true;
        }
        /// <summary>
        /// Applies a variant by code with onlyApply set, so the part changes on the entity without
        /// a further selection step. It does nothing if the player has no skinnable behavior.
        /// </summary>
        protected virtual void onToggleSkinPart(string partCode, string variantCode)
        {
            var player = capi.World.Player.Entity;
            var skinnable = player?.GetBehavior<EntityBehaviorExtraSkinnable>();
            if (skinnable == null) return;
            skinnable.selectSkinPart(partCode, variantCode, onlyApply: true, playEquipSound: true);
        }
        /// <summary>
        /// The index overload checks that the part exists and that 0 ≤ index &lt; Variants.Length
        /// before resolving the variant code. Out-of-range indices are ignored.
        /// </summary>
        protected virtual void onToggleSkinPart(string partCode, int index)
        {
            var player = capi.World.Player.Entity;
            var skinnable = player?.GetBehavior<EntityBehaviorExtraSkinnable>();
            if (skinnable == null) return;
            if (!skinnable.AvailableSkinPartsByCode.TryGetValue(partCode, out var part)) return;
            if (index < 0 || index >= part.Variants.Length) return;
            string variantCode = part.Variants[index].Code;
            skinnable.selectSkinPart(partCode, variantCode, onlyApply: true, playEquipSound: true);
        }
        /// <summary>
        /// In skin-only mode the skin is sent to the server and the dialog closes. didSelect is set
        /// before TryClose so close handlers can see that a choice was made. Otherwise it moves to
        /// the traits tab and rebuilds.
        /// </summary>
        protected virtual bool OnNext()
        {
            if (skinOnly)
            {
                DynamicClassesModSystem.ClientSendSkinOnly(capi);
                didSelect = true;
                TryClose();
                return true;
            }

            curTab = 1;
            ComposeGuis();
            return true;
        }
        /// <summary>
        /// In traits-only mode a click on tab 0 is ignored, so the skin page can never be reached.
        /// </summary>
        private void onTabClicked(int tabid) { if (traitsOnly && tabid == 0) return; curTab = tabid; ComposeGuis(); }
        /// <summary>
        /// A negative budget makes this a no-op; the Confirm button is also disabled then by
        /// UpdateConfirmEnabled. Otherwise it sends the chosen codes with the selected class and
        /// gear, applies the class locally through modSys, and closes.
        /// </summary>
        private bool OnConfirmAll()
        {
            if (remainingPoints < 0) { return true; }

            var selected = new System.Collections.Generic.HashSet<string>(chosenTraits.Select(x => x.Code));
            DynamicClassesModSystem.ClientSendSelection(capi, selected, selectedClassCode, selectedGearCode);
            ApplySelectedClassToVanilla();
            didSelect = true;
            TryClose();
            return true;
        }
        /// <summary>
        /// On open: it asks the server for the catalog if the local one is empty, re-applies the
        /// current class (or the fallback class) to the entity, composes the GUI, refreshes the
        /// preview, and opens the character inventory in Guest or Survival mode.
        /// </summary>
        public override void OnGuiOpened()
        {
            if (DynamicClassesModSystem.ReadTraitsClient(capi).Count == 0)
            {
                // The dialog keeps its "Loading traits…" placeholder until the catalog arrives and
                // ReloadTraitsFromCache is called.
                DynamicClassesModSystem.RequestTraitsCatalog(capi);
                Log(capi, "Catalog empty on open; requested from server");
            }

            if (modSys != null)
            {
                string cc = capi.World.Player.Entity?.WatchedAttributes?.GetString("characterClass", null);
                var set = modSys.GetType().GetMethod("setCharacterClass",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (set != null)
                {
                    if (string.IsNullOrEmpty(cc))
                    {
                        var classesObj = GetFieldOrProperty(modSys, "characterClasses") as System.Collections.IEnumerable;
                        cc = (GetFieldOrProperty(classesObj?.Cast<object>()?.FirstOrDefault(), "Code") as string) ?? "noclass";
                    }
                    set.Invoke(modSys, new object[] { capi.World.Player.Entity, cc, true });

                    // The entity's current class becomes the dropdown choice only if it is among
                    // the visible classes. ComposeGuis still resets it to commoner if the chosen
                    // traits don't unlock it.
                    if (!string.IsNullOrEmpty(cc) && GetVisibleClassUnlocks().Any(c => string.Equals(c.Code, cc, StringComparison.OrdinalIgnoreCase)))
                        selectedClassCode = cc;
                }
            }

            ComposeGuis();
            ReTesselate();

            var gm = capi.World.Player.WorldData.CurrentGameMode;
            if ((gm == EnumGameMode.Guest || gm == EnumGameMode.Survival) && characterInv != null)
                characterInv.Open(capi.World.Player);
        }
        /// <summary>
        /// Closes the character inventory and its two slot grids if they were opened, then always
        /// shows clothing again and re-tessellates, so the preview state does not leak into normal
        /// play.
        /// </summary>
        public override void OnGuiClosed()
        {
            if (characterInv != null)
            {
                characterInv.Close(capi.World.Player);
                var composer = Composers?.ContainsKey("createcharacter") == true ? Composers["createcharacter"] : null;
                var leftSlots = composer?.GetSlotGrid("leftSlots");
                leftSlots?.OnGuiClosed(capi);
                var rightSlots = composer?.GetSlotGrid("rightSlots");
                rightSlots?.OnGuiClosed(capi);
            }
            var pinv = FindBehavior("Vintagestory.GameContent.EntityBehaviorPlayerInventory");
            if (pinv != null) SetFieldOrProperty(pinv, "hideClothing", false);
            ReTesselate();
        }
        /// <summary>
        /// Preview zoom on the skin tab, clamped to 0.5–1.0 by the mouse wheel handler.
        /// </summary>
        private float charZoom = 1f;
        /// <summary>
        /// Passed to hideClothing whenever the skin tab is composed, so skin choices are previewed
        /// without clothes by default.
        /// </summary>
        public bool charNaked = true;
        /// <summary>
        /// Copies of the list container bounds, kept so mouse wheel events can be routed to the
        /// list under the cursor.
        /// </summary>
        private ElementBounds posListClipBounds, negListClipBounds, chosenListClipBounds;
        /// <summary>
        /// Guards InitTraitsFromConfig so that ordinary recompositions keep the current choices.
        /// Only ReloadTraitsFromCache clears it.
        /// </summary>
        private bool traitsListsBuilt;
        /// <summary>
        /// Starts at 513 and is replaced in ComposeGuis by Si(513) = Round(769.5) = 770, because
        /// banker's rounding picks the even neighbor.
        /// </summary>
        protected int dlgHeight = 513;

        /// <summary>
        /// On the skin tab, scrolling over the preview changes zoom by deltaPrecise/5 per event.
        /// For example, zoom 1.0 with a delta of -1 gives 0.8, and values are clamped to 0.5–1.0.
        /// On the traits tab the scroll goes to the list under the cursor, otherwise to whichever
        /// list holds a selection.
        /// </summary>
        public override void OnMouseWheel(MouseWheelEventArgs args)
        {
            if (curTab == 0)
            {
                if (insetSlotBounds != null && insetSlotBounds.PointInside(capi.Input.MouseX, capi.Input.MouseY))
                { charZoom = GameMath.Clamp(charZoom + (args.deltaPrecise / 5f), 0.5f, 1f); return; }
                base.OnMouseWheel(args); return;
            }

            if (!Composers.ContainsKey("createcharacter")) return;
            var composer = Composers["createcharacter"];
            var posSB = composer.GetScrollbar("posscroll");
            var negSB = composer.GetScrollbar("negscroll");
            var chSB = composer.GetScrollbar("chscroll");
            int mx = capi.Input.MouseX, my = capi.Input.MouseY;

            if (posListClipBounds != null && posListClipBounds.PointInside(mx, my)) { posSB?.OnMouseWheel(capi, args); return; }
            if (negListClipBounds != null && negListClipBounds.PointInside(mx, my)) { negSB?.OnMouseWheel(capi, args); return; }
            if (chosenListClipBounds != null && chosenListClipBounds.PointInside(mx, my)) { chSB?.OnMouseWheel(capi, args); return; }

            // Fallback when the cursor is over no list: a selection in the positive, negative or
            // chosen list decides which scrollbar receives the event, checked in that order.
            if (selAvailPos >= 0) { posSB?.OnMouseWheel(capi, args); return; }
            if (selAvailNeg >= 0) { negSB?.OnMouseWheel(capi, args); return; }
            if (selChosen >= 0) { chSB?.OnMouseWheel(capi, args); return; }
        }
        public override void OnMouseDown(MouseEvent args)
        {
            base.OnMouseDown(args);
            // Dragging starts only when the press lands inside the preview inset.
            rotateCharacter = insetSlotBounds != null && insetSlotBounds.PointInside(args.X, args.Y);
        }
        public override void OnMouseUp(MouseEvent args)
        {
            base.OnMouseUp(args);
            rotateCharacter = false;
        }
        public override void OnMouseMove(MouseEvent args)
        {
            base.OnMouseMove(args);
            // Yaw changes by DeltaX/100 radians per pixel dragged. For example, a 50-pixel drag to
            // the right turns the model by -0.5 radians.
            if (rotateCharacter) yaw -= args.DeltaX / 100f;
        }
        /// <summary>
        /// Draws the player entity inside the preview inset after the normal GUI. The view is
        /// tilted -14° around X, with a matching light direction and scissoring to the inset, and
        /// the shader light is restored afterwards.
        /// </summary>
        public override void OnRenderGUI(float deltaTime)
        {
            base.OnRenderGUI(deltaTime);

            // Talk animation is ticked here while the game is paused, because the regular tick
            // does not run then.
            if (capi.IsGamePaused)
                capi.World.Player.Entity.talkUtil.OnGameTick(deltaTime);

            capi.Render.GlPushMatrix();
            // When focused, the preview is pushed 150 units forward on Z so it draws above the
            // dialog background.
            if (focused) capi.Render.GlTranslate(0f, 0f, 150f);
            capi.Render.GlRotate(-14f, 1f, 0f, 0f);
            mat.Identity();
            mat.RotateXDeg(-14f);
            // The light vector is rotated by the same -14° as the view, so the lighting stays
            // fixed relative to the tilted model.
            Vec4f lightRot = mat.TransformVector(lighPos);
            double pad = GuiElement.scaled(GuiElementItemSlotGridBase.unscaledSlotPadding * TraitUI.UIScale);

            capi.Render.CurrentActiveShader.Uniform("lightPosition", new Vec3f(lightRot.X, lightRot.Y, lightRot.Z));

            if (insetSlotBounds != null) capi.Render.PushScissor(insetSlotBounds);

            // At zoom 1 the X offset is -scaled(292.5). At zoom 0.5 it is -scaled(146.25) +
            // scaled(86.25) = -scaled(60), which shifts the smaller model right so it stays
            // centered.
            double posX = (insetSlotBounds?.renderX ?? 0) + pad - GuiElement.scaled(TraitUI.S(195)) * charZoom + GuiElement.scaled(TraitUI.S(115) * (1f - charZoom));
            double posY = (insetSlotBounds?.renderY ?? 0) + pad + GuiElement.scaled(TraitUI.S(10) * (1f - charZoom));
            double posZ = GuiElement.scaled(TraitUI.S(230));
            // At zoom 1 the model size is scaled(495), since S(330) = 330 × 1.5. At zoom 0.5 it is
            // scaled(247.5).
            float size = (float)GuiElement.scaled(TraitUI.S(330) * charZoom);

            // The traits tab uses a smaller, fixed-size preview in its narrower inset and ignores
            // zoom.
            if (curTab == 1)
            {
                posX = (insetSlotBounds?.renderX ?? 0) + pad - GuiElement.scaled(TraitUI.S(110));
                posY = (insetSlotBounds?.renderY ?? 0) + pad - GuiElement.scaled(TraitUI.S(15));
                size = (float)GuiElement.scaled(TraitUI.S(205));
            }

            capi.Render.RenderEntityToGui(deltaTime, capi.World.Player.Entity, posX, posY, posZ, yaw, size, -1);

            if (insetSlotBounds != null) capi.Render.PopScissor();

            // Resets the shared shader uniform to a fixed normalized light direction so later GUI
            // rendering is not lit by the rotated preview light.
            capi.Render.CurrentActiveShader.Uniform("lightPosition", new Vec3f(1f, -1f, 0f).Normalize());
            capi.Render.GlPopMatrix();
        }
        /// <summary>
        /// Rebuilds the whole "createcharacter" composer from dialog state and replaces the old
        /// one. It saves the three scroll offsets, refreshes trait lists and group maps, lays out
        /// the active tab, composes, and then on the traits tab restores scroll offsets and
        /// refreshes the labels and buttons.
        /// </summary>
        protected void ComposeGuis()
        {
            // Scroll positions are read from the old composer before it is replaced, so they can
            // be reapplied after Compose. Without this, every click would jump the lists back to
            // the top.
            float oldPosScroll = 0f, oldNegScroll = 0f, oldChoScroll = 0f;
            GuiComposer existing = null;
            if (Composers != null && Composers.ContainsKey("createcharacter"))
            {
                existing = Composers["createcharacter"];
                var posSB0 = existing.GetScrollbar("posscroll"); if (posSB0 != null) oldPosScroll = posSB0.CurrentYPosition;
                var negSB0 = existing.GetScrollbar("negscroll"); if (negSB0 != null) oldNegScroll = negSB0.CurrentYPosition;
                var chSB0 = existing.GetScrollbar("chscroll"); if (chSB0 != null) oldChoScroll = chSB0.CurrentYPosition;
            }

            // InitTraitsFromConfig is a no-op after the first build, whereas the group maps are
            // refreshed on every compose so changed group definitions take effect.
            InitTraitsFromConfig();
            EnsureGroupMapFromCache();

            // With an empty catalog and nothing chosen, only a small "Loading traits…" dialog is
            // shown, and the method returns before any trait layout runs.
            if (curTab == 1 && availPos.Count == 0 && availNeg.Count == 0 && chosenTraits.Count == 0)
            {
                var bgb0 = ElementBounds.FixedSize(TraitUI.S(TraitUI.BaseBackgroundWidth), dlgHeight)
                                        .WithFixedPadding(GuiStyle.ElementToDialogPadding);
                var dlgb0 = ElementBounds.FixedSize(TraitUI.S(TraitUI.BaseDialogWidth), dlgHeight + TraitUI.S(TraitUI.BaseTitleExtraHeight))
                                         .WithAlignment(EnumDialogArea.CenterMiddle)
                                         .WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, 0);
                var comp0 = capi.Gui.CreateCompo("createcharacter", dlgb0)
                    .AddShadedDialogBG(bgb0, true, 5)
                    .AddDialogTitleBar("Select traits", OnTitleBarClose)
                    .BeginChildElements(bgb0)
                    .AddRichtext("Loading traits…", CairoFont.WhiteSmallText(),
                                ElementBounds.Fixed(24, 48, 400, 28))
                    .EndChildElements();

                Composers["createcharacter"] = comp0;
                comp0.Compose();
                return;
            }

            // From here on all sizes use TraitUI scaling at 1.5. For example, elemToDlgPad = S(20)
            // = 30.
            dlgHeight = TraitUI.Si(TraitUI.BaseDlgHeight);
            double elemToDlgPad = TraitUI.S(20);
            double unscaledSlotPadding = GuiElementItemSlotGridBase.unscaledSlotPadding * TraitUI.UIScale;

            // The character inventory is looked up on every compose. OnGuiOpened and OnGuiClosed
            // use it to open and close the inventory.
            characterInv = capi.World.Player.InventoryManager.GetOwnInventory("character");

            // A negative Y places the tab strip just above the dialog background.
            var tabsBounds = ElementBounds.Fixed(0, -TraitUI.Si(25), TraitUI.Si(450), TraitUI.Si(25));
            double insetYBase = elemToDlgPad + unscaledSlotPadding;

            ElementBounds bgb = ElementBounds.FixedSize(TraitUI.S(TraitUI.BaseBackgroundWidth), dlgHeight)
                                             .WithFixedPadding(GuiStyle.ElementToDialogPadding);
            ElementBounds dlgb = ElementBounds.FixedSize(TraitUI.S(TraitUI.BaseDialogWidth), dlgHeight + TraitUI.S(TraitUI.BaseTitleExtraHeight))
                                              .WithAlignment(EnumDialogArea.CenterMiddle)
                                              .WithFixedAlignmentOffset(GuiStyle.DialogToScreenPadding, 0);

            // Skin-only mode shows only the skin tab, traits-only mode only the traits tab, and
            // otherwise both. DataInt carries the curTab value passed to onTabClicked.
            GuiTab[] tabs;
            if (skinOnly) tabs = new[] { new GuiTab { Name = Lang.Get("tab-skinandvoice"), DataInt = 0 } };
            else if (!traitsOnly) tabs = new[] { new GuiTab { Name = Lang.Get("tab-skinandvoice"), DataInt = 0 }, new GuiTab { Name = "Traits", DataInt = 1 } };
            else tabs = new[] { new GuiTab { Name = "Traits", DataInt = 1 } };

            var composer = Composers["createcharacter"] =
                capi.Gui.CreateCompo("createcharacter", dlgb)
                    .AddShadedDialogBG(bgb, true)
                    .AddDialogTitleBar(curTab == 0 ? Lang.Get("Customize Skin") : "Select traits", OnTitleBarClose)
                    .AddHorizontalTabs(tabs, tabsBounds, onTabClicked, CairoFont.WhiteSmallText(), CairoFont.WhiteSmallText(), "tabs")
                    .BeginChildElements(bgb);

            // Skin tab layout: one picker or dropdown per allowed skin part, stacked in columns,
            // with the preview inset between them and Randomize, Last selection and Confirm Skin
            // buttons along the bottom.
            if (!traitsOnly && curTab == 0)
            {
                double insetY = insetYBase;

                var player = capi.World.Player.Entity;
                var skinnable = player?.GetBehavior<EntityBehaviorExtraSkinnable>();

                var pinv = FindBehavior("Vintagestory.GameContent.EntityBehaviorPlayerInventory");
                // Clothing is hidden or shown according to charNaked each time this tab is
                // composed, then the preview is re-tessellated.
                if (pinv != null) SetFieldOrProperty(pinv, "hideClothing", charNaked);
                ReTesselate();

                int pickerScale = TraitUI.Si(TraitUI.ColorIconSize);

                var rowBounds = ElementBounds.Fixed(0, (int)insetY, TraitUI.Si(TraitUI.BaseLeftColWidth), dlgHeight - TraitUI.Si(59))
                                             .FixedGrow(2 * unscaledSlotPadding, 2 * unscaledSlotPadding);
                insetSlotBounds = ElementBounds.Fixed(0, (int)(insetY + TraitUI.S(2)), TraitUI.Si(TraitUI.BaseInsetWidth), (int)(rowBounds.fixedHeight - 2 * unscaledSlotPadding - TraitUI.S(10)))
                                               .FixedRightOf(rowBounds, TraitUI.S(10));
                var rightColBounds = ElementBounds.Fixed(0, (int)insetY, TraitUI.Si(TraitUI.BaseRightColWidth), dlgHeight - TraitUI.Si(59))
                                                  .FixedGrow(2 * unscaledSlotPadding, 2 * unscaledSlotPadding)
                                                  .FixedRightOf(insetSlotBounds, TraitUI.S(10));

                ElementBounds lastBounds = null;
                double nextStartX = 0;

                if (skinnable != null)
                {
                    var availableSkinParts = skinnable.AvailableSkinParts;
                    var appliedSkinParts = skinnable.AppliedSkinParts;
                    var applied = appliedSkinParts?.ToDictionary(p => p.PartCode, p => p.Code) ?? new Dictionary<string, string>();

                    foreach (var skinpart in availableSkinParts)
                    {
                        var partcode = skinpart.Code;
                        if (!AllowedSkinPartSelection(partcode)) continue;

                        // The first control of a column starts at Y = -S(10) = -15. Later controls
                        // start S(8) = 12 below the previous control. A column break resets
                        // lastBounds.fixedY to 0, which restarts at -15.
                        var pressBounds = ElementBounds.Fixed(nextStartX, lastBounds == null || lastBounds.fixedY == 0 ? -TraitUI.S(10) : lastBounds.fixedY + TraitUI.S(8), pickerScale, pickerScale);

                        // Only variants whose category is in variantCategories are offered. With
                        // AllowKeepCurrent, the variant currently applied to that part is offered
                        // too.
                        var variants = skinpart.Variants.Where(v =>
                            variantCategories.Contains(v.Category) ||
                            (AllowKeepCurrent && applied.TryGetValue(partcode, out var cur) && cur == v.Code)
                        ).ToArray();

                        if (skinpart.Type == EnumSkinnableType.Texture && !skinpart.UseDropDown)
                        {
                            var nextVariantColors = variants.Select(v => v.Color).ToArray();
                            int curItemSelectedIndex = 0;
                            composer
                                .AddRichtext(Lang.Get("skinpart-" + partcode), CairoFont.WhiteSmallText(), pressBounds = pressBounds.BelowCopy(0, TraitUI.S(10)).WithFixedSize(TraitUI.S(210), TraitUI.S(22)))
                                .AddColorListPicker(nextVariantColors, index => onToggleSkinPart(partcode, variants[index].Code), pressBounds = pressBounds.BelowCopy().WithFixedSize(pickerScale, pickerScale), 180, "picker-" + partcode);

                            // Defaults to swatch 0 when the applied variant is missing from the
                            // filtered list.
                            var selvar = applied.ContainsKey(partcode) ? applied[partcode] : null;
                            for (int i = 0; i < variants.Length; i++)
                            {
                                if (variants[i].Code == selvar) curItemSelectedIndex = i;
                                // Each swatch has its own element key "picker-<part>-<index>",
                                // which gets a localized color tooltip.
                                var colPicker = composer.GetColorListPicker("picker-" + partcode + "-" + i);
                                if (colPicker != null)
                                {
                                    colPicker.ShowToolTip = true;
                                    colPicker.TooltipText = Lang.Get("color-" + variants[i].Code);
                                }
                            }
                            composer.ColorListPickerSetValue("picker-" + partcode, curItemSelectedIndex);
                        }
                        else
                        {
                            string[] variantKeys = variants.Select(v => Lang.Get("skinpart-" + partcode + "-" + v.Code)).ToArray();
                            string[] values = variants.Select(v => v.Code).ToArray();
                            var appliedCode = applied.ContainsKey(partcode) ? applied[partcode] : null;
                            // Math.Max turns a missing applied variant (FindIndex of -1) into the
                            // first entry.
                            int selectedIndex = Math.Max(0, Array.FindIndex(values, v => v == appliedCode));

                            composer.AddRichtext(Lang.Get("skinpart-" + partcode), CairoFont.WhiteSmallText(), pressBounds = pressBounds.BelowCopy(0, TraitUI.S(10)).WithFixedSize(TraitUI.S(210), TraitUI.S(22)));
                            var langitemkey = Lang.GetIfExists("skinpartdesc-" + partcode);
                            if (langitemkey != null)
                                composer.AddHoverText(langitemkey, CairoFont.WhiteSmallText(), 300, pressBounds.FlatCopy());

                            composer.AddDropDown(values, variantKeys, selectedIndex, (variantcode, selected) =>
                            {
                                if (selected) onToggleSkinPart(partcode, variantcode);
                            }, pressBounds = pressBounds.BelowCopy(0, 0).WithFixedSize(TraitUI.S(200), TraitUI.S(25)), "dropdown-" + partcode);
                        }

                        lastBounds = pressBounds.FlatCopy();
                        // A part flagged Colbreak moves the following controls to a new column
                        // S(22) = 33 right of the preview inset and restarts them at the top.
                        if (skinpart.Colbreak && insetSlotBounds != null)
                        {
                            nextStartX = insetSlotBounds.fixedX + insetSlotBounds.fixedWidth + TraitUI.S(22);
                            lastBounds.fixedY = 0;
                        }
                    }
                }

                // Randomize calls OnRandomizeSkin with an empty preselection. "Last selection"
                // appears only when modSys exists and a "lastSkinSelection" client setting is
                // stored. Confirm Skin calls OnNext.
                composer
                    .AddInset(insetSlotBounds, 2, 0.85f)
                    .AddIf(modSys != null)
                    .AddButton("Randomize", () => OnRandomizeSkin(new Dictionary<string, string>()),
                               ElementBounds.Fixed(TraitUI.Si(280), dlgHeight - TraitUI.Si(25)).WithAlignment(EnumDialogArea.LeftFixed).WithFixedPadding(8, 6),
                               CairoFont.WhiteSmallText(), EnumButtonStyle.Small)
                    .EndIf()

                    .AddIf(modSys != null && capi.Settings.String.Exists("lastSkinSelection"))
                    .AddButton("Last selection", () => OnRandomizeSkin(InvokeGetPreviousSelection()),
                               ElementBounds.Fixed(TraitUI.Si(380), dlgHeight - TraitUI.Si(25)).WithAlignment(EnumDialogArea.LeftFixed).WithFixedPadding(8, 6),
                               CairoFont.WhiteSmallText(), EnumButtonStyle.Small)
                    .EndIf()

                    .AddSmallButton("Confirm Skin", OnNext, ElementBounds.Fixed(0, dlgHeight - TraitUI.Si(25)).WithAlignment(EnumDialogArea.RightFixed).WithFixedPadding(12, 6), EnumButtonStyle.Normal);
            }

            // Traits tab layout: class and gear dropdowns, preview inset, remaining-points label,
            // sort and group buttons, the positive and negative panels, the loadout controls, the
            // chosen panel, the description panel and the add, remove and confirm buttons.
            if (curTab == 1)
            {
                ReTesselate();

                double insetYBase2 = insetYBase + TraitUI.TabYOffset;

                // Case-insensitive, so unlock requirements match chosen codes regardless of letter
                // case.
                var ownedTraitCodes = new System.Collections.Generic.HashSet<string>(
                    chosenTraits.Select(t => t.Code), StringComparer.OrdinalIgnoreCase);

                // Only classes that are both visible and unlocked by the currently chosen traits
                // are offered in the dropdowns.
                var unlockedDefs = GetVisibleClassUnlocks()
                    .Where(c => IsClassUnlocked(c, ownedTraitCodes))
                    .ToList();

                // Commoner has no requirements and no mod flags, so it is always visible and
                // unlocked, which makes it a fallback that is always present in the list.
                if (!unlockedDefs.Any(c => string.Equals(c.Code, selectedClassCode, StringComparison.OrdinalIgnoreCase)))
                    selectedClassCode = "commoner";

                // Gear that is no longer unlocked falls back to the random sentinel. Random is
                // always accepted.
                if (!string.Equals(selectedGearCode, RandomGearCode, StringComparison.OrdinalIgnoreCase)
                    && !unlockedDefs.Any(c => string.Equals(c.Code, selectedGearCode, StringComparison.OrdinalIgnoreCase)))
                    selectedGearCode = RandomGearCode;

                string[] classValues = unlockedDefs.Select(c => c.Code).ToArray();
                string[] classNames = unlockedDefs.Select(c => ResolveClassTitle(c)).ToArray();

                // Gear options are Random followed by the same classes. For example, unlocked
                // [commoner, hunter] gives [__random__, commoner, hunter].
                string[] gearValues = new[] { RandomGearCode }.Concat(classValues).ToArray();
                string[] gearNames = new[] { "Random" }.Concat(classNames).ToArray();

                // Math.Max maps a missing match to index 0, so the dropdown always shows some
                // entry.
                int classIndex = Math.Max(0, Array.FindIndex(classValues,
                    c => string.Equals(c, selectedClassCode, StringComparison.OrdinalIgnoreCase)));
                int gearIndex = Math.Max(0, Array.FindIndex(gearValues,
                    c => string.Equals(c, selectedGearCode, StringComparison.OrdinalIgnoreCase)));

                double classRowY = insetYBase2;

                composer.AddRichtext("Class title", CairoFont.WhiteSmallText(),
                    ElementBounds.Fixed(TraitUI.HeaderPosTraitsX, classRowY, 110, 20));
                composer.AddDropDown(classValues, classNames, classIndex, OnClassDropdownChanged,
                    ElementBounds.Fixed(TraitUI.HeaderPosTraitsX + 95, classRowY - 2, 200, 25), "dropdown-classtitle");

                composer.AddRichtext("Starting gear", CairoFont.WhiteSmallText(),
                    ElementBounds.Fixed(TraitUI.HeaderPosTraitsX + 305, classRowY, 130, 20));
                composer.AddDropDown(gearValues, gearNames, gearIndex, OnGearDropdownChanged,
                    ElementBounds.Fixed(TraitUI.HeaderPosTraitsX + 415, classRowY - 2, 200, 25), "dropdown-startinggear");

                // Moves everything below the class row down by 32 units, unscaled.
                insetYBase2 += 32;

                var rowBounds = ElementBounds.Fixed(0, (int)insetYBase2, 0, dlgHeight - TraitUI.Si(47)).FixedGrow(2 * unscaledSlotPadding, 2 * unscaledSlotPadding);
                insetSlotBounds = ElementBounds.Fixed(0, (int)(insetYBase2 + TraitUI.S(2)), TraitUI.Si(210), (int)(rowBounds.fixedHeight - 2 * unscaledSlotPadding + TraitUI.S(10)));
                composer.AddInset(insetSlotBounds, TraitUI.InsetBorderThickness, 0.85f);

                // A dynamic text element, so UpdateRemainingPointsLabel can change the number
                // without a rebuild.
                composer.AddDynamicText("Remaining: " + remainingPoints, TraitUI.RemainingFont,
                    ElementBounds.Fixed(TraitUI.RemLabelX, (int)(insetYBase2 + TraitUI.RemLabelYAdjust), TraitUI.RemLabelWidth, TraitUI.RemLabelHeight),
                    "remain");

                composer.AddRichtext("Positive traits", TraitUI.HeaderFont,
                    ElementBounds.Fixed(TraitUI.HeaderPosTraitsX, (int)(insetYBase2 + TraitUI.HeaderYAdjust), 200, 20));
                composer.AddRichtext("Negative traits", TraitUI.HeaderFont,
                    ElementBounds.Fixed(TraitUI.HeaderNegTraitsX, (int)(insetYBase2 + TraitUI.HeaderYAdjust), 200, 20));

                // Placed flush with the right edge of the negative panel: 710 + 350 - 160 = 900 at
                // the default values.
                var btnSortBounds = ElementBounds.Fixed(TraitUI.NegPanelX + TraitUI.PanelWidth - 160, (int)(insetYBase2 + TraitUI.HeaderYAdjust - 2), 160, 22);
                composer.AddButton(SortModeLabel(), () => { return OnToggleSort(); }, btnSortBounds, CairoFont.WhiteSmallText(), EnumButtonStyle.Small, "btnSort");

                // Sits just left of the negative panel at 710 - 130 = 580. Toggling grouping
                // rebuilds immediately, and BuildItemsFor reads groupsEnabled.
                var btnGroupsBounds = ElementBounds.Fixed(TraitUI.NegPanelX - 130, (int)(insetYBase2 + TraitUI.HeaderYAdjust - 2), 130, 22);
                composer.AddButton("Groups: " + (groupsEnabled ? "On" : "Off"), () =>
                {
                    groupsEnabled = !groupsEnabled;
                    ComposeGuis();
                    return true;
                }, btnGroupsBounds, CairoFont.WhiteSmallText(), EnumButtonStyle.Small, "btnGroups");

                int panelsY = (int)(insetYBase2 + TraitUI.PanelsYExtra);
                // Panel X, Y and sizes come from TraitUI as given and are not passed through S,
                // unlike the dialog frame.
                var posPanel = ElementBounds.Fixed(TraitUI.PosPanelX, panelsY, TraitUI.PanelWidth, TraitUI.PanelHeight);
                var negPanel = ElementBounds.Fixed(TraitUI.NegPanelX, panelsY, TraitUI.PanelWidth, TraitUI.PanelHeight);
                composer.AddInset(posPanel, TraitUI.InsetBorderThickness, TraitUI.InsetShade);
                composer.AddInset(negPanel, TraitUI.InsetBorderThickness, TraitUI.InsetShade);
                // The inner list area is inset by ListInnerPad on each side. A 350×300 panel gives
                // a 346×296 list starting at +2,+2.
                var posList = posPanel.FlatCopy().WithFixedSize(posPanel.fixedWidth - 2 * TraitUI.ListInnerPad, posPanel.fixedHeight - 2 * TraitUI.ListInnerPad);
                posList.fixedX += TraitUI.ListInnerPad; posList.fixedY += TraitUI.ListInnerPad;
                var posListContainer = posList.FlatCopy();
                var negList = negPanel.FlatCopy().WithFixedSize(negPanel.fixedWidth - 2 * TraitUI.ListInnerPad, negPanel.fixedHeight - 2 * TraitUI.ListInnerPad);
                negList.fixedX += TraitUI.ListInnerPad; negList.fixedY += TraitUI.ListInnerPad;
                var negListContainer = negList.FlatCopy();
                // Each scrollbar sits 7 units to the right of its panel and matches its height.
                // For the negative panel that is X = 710 + 350 + 7 = 1067.
                var posSB = ElementBounds.Fixed((int)(posPanel.fixedX + posPanel.fixedWidth + 7), (int)posPanel.fixedY, TraitUI.ListScrollbarWidth, (int)posPanel.fixedHeight);
                var negSB = ElementBounds.Fixed((int)(negPanel.fixedX + negPanel.fixedWidth + 7), (int)negPanel.fixedY, TraitUI.ListScrollbarWidth, (int)negPanel.fixedHeight);

                // The chosen panel starts ChosenPanelTopGap below the lower of the two upper
                // panels, which is panelsY + 300 + 26 at the default values.
                int chosenPanelTop = (int)Math.Max(posPanel.fixedY + posPanel.fixedHeight, negPanel.fixedY + negPanel.fixedHeight) + TraitUI.ChosenPanelTopGap;
                double chosenHeaderY = chosenPanelTop + TraitUI.ChosenHeaderYAdjust - 3;
                double chosenPanelX = TraitUI.ChosenPanelX;

                composer.AddRichtext("Loadout:", CairoFont.WhiteSmallText(),
                    ElementBounds.Fixed(chosenPanelX + 230, chosenHeaderY + 4, 65, 20));

                composer.AddTextInput(ElementBounds.Fixed(chosenPanelX + 295, chosenHeaderY, 130, 25),
                    OnLoadoutNameChanged, CairoFont.WhiteSmallText(), "loadoutname");
                composer.GetTextInput("loadoutname")?.SetValue(loadoutNameInput ?? "", true);

                composer.AddSmallButton("Save", OnSaveLoadoutClicked,
                    ElementBounds.Fixed(chosenPanelX + 430, chosenHeaderY, 50, 25),
                    EnumButtonStyle.Small, "btnSaveLoadout");

                // Saved loadout names with blanks dropped. If none exist, a single empty entry
                // keeps the dropdown valid, and a stale selectedLoadoutName snaps to the first
                // name.
                string[] liveNames = GetLoadouts().Select(l => l.Name).Where(n => !string.IsNullOrWhiteSpace(n)).ToArray();
                if (liveNames.Length == 0) liveNames = new[] { "" };
                if (string.IsNullOrWhiteSpace(selectedLoadoutName) || !liveNames.Contains(selectedLoadoutName, StringComparer.OrdinalIgnoreCase))
                    selectedLoadoutName = liveNames[0];
                int liveNameIdx = Math.Max(0, Array.FindIndex(liveNames,
                    n => string.Equals(n, selectedLoadoutName, StringComparison.OrdinalIgnoreCase)));

                composer.AddDropDown(liveNames, liveNames, liveNameIdx,
                    OnLoadoutDropdownChanged,
                    ElementBounds.Fixed(chosenPanelX + 485, chosenHeaderY, 170, 25), "dropdown-loadout");

                composer.AddSmallButton("Load", OnLoadLoadoutClicked,
                    ElementBounds.Fixed(chosenPanelX + 660, chosenHeaderY, 60, 25),
                    EnumButtonStyle.Small, "btnLoadLoadout");

                // BuildItemsFor replaces the render-order lists and header maps that the click
                // handlers index into, so these calls must stay in step with the flat lists they
                // feed.
                var posItems = BuildItemsFor(availPos, ref posRenderOrder, isPos: true, posHeaderIndexToTitle);
                var negItems = BuildItemsFor(availNeg, ref negRenderOrder, isPos: false, negHeaderIndexToTitle);

                // Each list is clipped to its inner area, and its scrollbar moves the list's
                // inside bounds through the OnNewScrollbarvalue handlers.
                composer.BeginClip(posList)
                        .AddFlatList(posListContainer, idx => OnAvailablePosClicked(idx), posItems, "poslist")
                        .EndClip()
                        .AddVerticalScrollbar((v) => OnNewScrollbarvaluePos(v), posSB, "posscroll");

                composer.BeginClip(negList)
                        .AddFlatList(negListContainer, idx => OnAvailableNegClicked(idx), negItems, "neglist")
                        .EndClip()
                        .AddVerticalScrollbar((v) => OnNewScrollbarvalueNeg(v), negSB, "negscroll");

                composer.AddRichtext("Chosen traits", TraitUI.HeaderFont,
                    ElementBounds.Fixed(TraitUI.ChosenHeaderX, chosenPanelTop + TraitUI.ChosenHeaderYAdjust, 200, 20));
                var chosenPanel = ElementBounds.Fixed(TraitUI.ChosenPanelX, chosenPanelTop, TraitUI.ChosenPanelWidth, TraitUI.ChosenPanelHeight);
                composer.AddInset(chosenPanel, TraitUI.InsetBorderThickness, TraitUI.InsetShade);
                var chosenSB = ElementBounds.Fixed((int)(chosenPanel.fixedX + chosenPanel.fixedWidth + 7), (int)chosenPanel.fixedY, TraitUI.ListScrollbarWidth, (int)chosenPanel.fixedHeight);
                var chosenList = chosenPanel.FlatCopy().WithFixedSize(chosenPanel.fixedWidth - 2 * TraitUI.ListInnerPad, chosenPanel.fixedHeight - 2 * TraitUI.ListInnerPad);
                chosenList.fixedX += TraitUI.ListInnerPad; chosenList.fixedY += TraitUI.ListInnerPad;
                var chosenListContainer = chosenList.FlatCopy();

                var chosenItems = new List<IFlatListItem>();
                // The clip copies get their world bounds only after Compose, further down, because
                // scaled positions are not known before then.
                posListClipBounds = posListContainer.FlatCopy();
                negListClipBounds = negListContainer.FlatCopy();
                chosenListClipBounds = chosenListContainer.FlatCopy();
                // Chosen rows are never drawn as disabled. The highlighted row is selChosen, and
                // each row carries the class-unlock badge for its trait.
                for (int i = 0; i < chosenTraits.Count; i++)
                    chosenItems.Add(new TraitListItem(capi, chosenTraits[i].Code, chosenTraits[i].Title, chosenTraits[i].Points, i == selChosen, false, (int)GetBadgeFor(chosenTraits[i].Code)));

                composer.BeginClip(chosenList)
                        .AddFlatList(chosenListContainer, idx => OnChosenClicked(idx), chosenItems, "chlist")
                        .EndClip()
                        .AddVerticalScrollbar((v) => OnNewScrollbarvalueChosen(v), chosenSB, "chscroll");

                // The description panel sits DescPanelTopGap below the chosen panel. Its
                // "traitDesc" rich text is filled by UpdateSelectedDescription.
                int chosenBottomY = (int)(chosenPanel.fixedY + chosenPanel.fixedHeight + TraitUI.DescPanelTopGap);
                var descPanel = ElementBounds.Fixed(TraitUI.ChosenPanelX, chosenBottomY, TraitUI.ChosenPanelWidth, TraitUI.DescPanelHeight);
                composer.AddInset(descPanel, TraitUI.InsetBorderThickness, TraitUI.InsetShade);
                composer.AddRichtext("", TraitUI.DescFont,
                    descPanel.FlatCopy().WithFixedPadding(8, 6),
                    "traitDesc");

                // Both label texts are empty by default, so these labels appear only if the
                // TraitUI values are changed.
                if (!string.IsNullOrEmpty(TraitUI.AddLabelText))
                    composer.AddRichtext(TraitUI.AddLabelText, TraitUI.HeaderFont, ElementBounds.Fixed(TraitUI.AddLabelX, TraitUI.AddLabelY, 200, 18));
                if (!string.IsNullOrEmpty(TraitUI.RemoveLabelText))
                    composer.AddRichtext(TraitUI.RemoveLabelText, TraitUI.HeaderFont, ElementBounds.Fixed(TraitUI.RemoveLabelX, TraitUI.RemoveLabelY, 200, 18));

                // The add and remove buttons are enabled and disabled after compose by
                // UpdateAddRemoveButtonsEnabled.
                composer.AddButton(TraitUI.AddButtonText, () => AddSelectedTrait(), ElementBounds.Fixed(TraitUI.AddButtonX, TraitUI.AddButtonY).WithAlignment(EnumDialogArea.LeftFixed).WithFixedPadding(TraitUI.BtnPadX, TraitUI.BtnPadY), CairoFont.WhiteSmallText(), EnumButtonStyle.Small, "btnAdd");
                composer.AddButton(TraitUI.RemoveButtonText, () => RemoveSelectedTrait(), ElementBounds.Fixed(TraitUI.RemoveButtonX, TraitUI.RemoveButtonY).WithAlignment(EnumDialogArea.LeftFixed).WithFixedPadding(TraitUI.BtnPadX, TraitUI.BtnPadY), CairoFont.WhiteSmallText(), EnumButtonStyle.Small, "btnRemove");

                composer.AddSmallButton("Confirm", () => OnConfirmAll(), ElementBounds.Fixed(TraitUI.BtnConfirmRightOffset, dlgHeight - TraitUI.BtnBottomOffset).WithAlignment(EnumDialogArea.RightFixed).WithFixedPadding(TraitUI.BtnPadX, TraitUI.BtnPadY), EnumButtonStyle.Normal, "btnConfirm");
            }

            // In traits-only mode the Traits tab is the only tab, so its index is 0 even though
            // curTab is 1.
            var tabsElem = composer.GetHorizontalTabs("tabs");
            if (tabsElem != null)
            {
                tabsElem.unscaledTabSpacing = 20;
                tabsElem.unscaledTabPadding = 10;
                tabsElem.activeElement = traitsOnly ? 0 : curTab;
            }

            composer.EndChildElements();
            composer.Compose();

            // After Compose: compute the clip bounds in world space, size each scrollbar from the
            // list's total height, and on a rebuild restore the saved offset. TriggerChanged
            // pushes that offset into the list's inside bounds.
            if (curTab == 1)
            {
                posListClipBounds?.CalcWorldBounds();
                negListClipBounds?.CalcWorldBounds();
                chosenListClipBounds?.CalcWorldBounds();

                var posFlat = composer.GetFlatList("poslist");
                if (posFlat != null)
                {
                    posFlat.CalcTotalHeight();
                    var posSB = composer.GetScrollbar("posscroll");
                    if (posSB != null) { posSB.SetHeights((float)posFlat.Bounds.fixedHeight, (float)posFlat.insideBounds.fixedHeight); if (existing != null) { posSB.CurrentYPosition = oldPosScroll; posSB.TriggerChanged(); } }
                }

                var negFlat = composer.GetFlatList("neglist");
                if (negFlat != null)
                {
                    negFlat.CalcTotalHeight();
                    var negSB = composer.GetScrollbar("negscroll");
                    if (negSB != null) { negSB.SetHeights((float)negFlat.Bounds.fixedHeight, (float)negFlat.insideBounds.fixedHeight); if (existing != null) { negSB.CurrentYPosition = oldNegScroll; negSB.TriggerChanged(); } }
                }

                var chFlat = composer.GetFlatList("chlist");
                if (chFlat != null)
                {
                    chFlat.CalcTotalHeight();
                    var chSB = composer.GetScrollbar("chscroll");
                    if (chSB != null) { chSB.SetHeights((float)chFlat.Bounds.fixedHeight, (float)chFlat.insideBounds.fixedHeight); if (existing != null) { chSB.CurrentYPosition = oldChoScroll; chSB.TriggerChanged(); } }
                }

                // These refresh text and button state from current fields. They run after Compose
                // because they look up elements that only exist once it has run.
                UpdateRemainingPointsLabel();
                UpdateSelectedDescription();
                UpdateAddRemoveButtonsEnabled();
                UpdateConfirmEnabled();
            }
        }
        /// <summary>
        /// Confirm is enabled exactly when the budget is not negative, matching the guard in
        /// OnConfirmAll.
        /// </summary>
        private void UpdateConfirmEnabled()
        {
            if (!Composers.ContainsKey("createcharacter")) return;
            var btn = Composers["createcharacter"].GetButton("btnConfirm");
            if (btn != null) btn.Enabled = (remainingPoints >= 0);
        }
        private void UpdateRemainingPointsLabel()
        {
            var composer = Composers.ContainsKey("createcharacter") ? Composers["createcharacter"] : null;
            var txt = composer?.GetDynamicText("remain");
            if (txt != null) txt.SetNewText("Remaining: " + remainingPoints, false, false, false);
            UpdateConfirmEnabled();
        }
        /// <summary>
        /// Add needs a highlighted available trait that IsTraitDisabled allows. Remove needs
        /// selChosen to be a valid index into chosenTraits.
        /// </summary>
        private void UpdateAddRemoveButtonsEnabled()
        {
            if (!Composers.ContainsKey("createcharacter")) return;
            var composer = Composers["createcharacter"];
            var add = composer.GetButton("btnAdd");
            var rem = composer.GetButton("btnRemove");

            string selCode = selectedAvailPosCode ?? selectedAvailNegCode;
            bool canAdd = !string.IsNullOrEmpty(selCode) && !IsTraitDisabled(selCode);
            bool canRemove = (selChosen >= 0 && selChosen < chosenTraits.Count);
            if (add != null) add.Enabled = canAdd;
            if (rem != null) rem.Enabled = canRemove;
        }
        /// <summary>
        /// An out-of-range index clears the positive selection. A header row toggles that group's
        /// collapse state. A trait row either selects it or, when it is the same code clicked again
        /// within 300 ms, adds it.
        /// </summary>
        private void OnAvailablePosClicked(int index)
        {
            if (index < 0 || index >= posRenderOrder.Count)
            {
                selectedAvailPosCode = null;
                selAvailPos = -1;
                ComposeGuis();
                return;
            }

            // Header rows are checked first; their render-order entry is null and would otherwise
            // fall through.
            if (posHeaderIndexToTitle.TryGetValue(index, out var groupTitle))
            {
                bool curr = false;
                collapsedPosGroups.TryGetValue(groupTitle, out curr);
                collapsedPosGroups[groupTitle] = !curr;
                selAvailPos = -1;
                ComposeGuis();
                return;
            }

            var code = posRenderOrder[index];
            if (code == null) return;

            const int DoubleClickMs = 300;
            long now = Environment.TickCount64;
            // Double click example: a click at tick 1000 selects, and a click at tick 1250 on the
            // same code is within 300 ms, so the trait is added. A click at 1400 instead is 400 ms
            // later and just reselects, starting a new window.
            if (code == selectedAvailPosCode && (now - lastClickPosMs) <= DoubleClickMs)
            {
                // Resetting the timestamp means a third quick click counts as a fresh first click
                // rather than another double click.
                lastClickPosMs = 0;
                if (!IsTraitDisabled(code)) AddSelectedTrait();
                return;
            }
            lastClickPosMs = now;

            // The row index in the rendered list, including header rows, is stored here. Selecting
            // a positive trait clears the negative and chosen selections.
            selAvailPos = index;
            selectedAvailPosCode = code;
            selectedAvailNegCode = null;
            selChosen = -1;
            UpdateSelectedDescription();
            ComposeGuis();
        }
        /// <summary>
        /// Mirrors OnAvailablePosClicked for the negative panel, using negRenderOrder,
        /// collapsedNegGroups and its own click timestamp.
        /// </summary>
        private void OnAvailableNegClicked(int index)
        {
            if (index < 0 || index >= negRenderOrder.Count)
            {
                selectedAvailNegCode = null;
                selAvailNeg = -1;
                ComposeGuis();
                return;
            }

            if (negHeaderIndexToTitle.TryGetValue(index, out var groupTitle))
            {
                bool curr = false;
                collapsedNegGroups.TryGetValue(groupTitle, out curr);
                collapsedNegGroups[groupTitle] = !curr;
                selAvailNeg = -1;
                ComposeGuis();
                return;
            }

            var code = negRenderOrder[index];
            if (code == null) return;

            const int DoubleClickMs = 300;
            long now = Environment.TickCount64;
            if (code == selectedAvailNegCode && (now - lastClickNegMs) <= DoubleClickMs)
            {
                lastClickNegMs = 0;
                if (!IsTraitDisabled(code)) AddSelectedTrait();
                return;
            }
            lastClickNegMs = now;

            selAvailNeg = index;
            selectedAvailNegCode = code;
            selectedAvailPosCode = null;
            selChosen = -1;
            UpdateSelectedDescription();
            ComposeGuis();
        }
        /// <summary>
        /// A second click on the same chosen row within 300 ms removes that trait. Otherwise the
        /// row is selected and both available selections are cleared.
        /// </summary>
        private void OnChosenClicked(int index)
        {
            const int DoubleClickMs = 300;
            long now = Environment.TickCount64;
            if (index == selChosen && (now - lastClickChosenMs) <= DoubleClickMs)
            {
                lastClickChosenMs = 0;
                RemoveSelectedTrait();
                return;
            }
            lastClickChosenMs = now;

            // Clamped to the list. With an empty chosen list, Clamp(index, -1, -1) gives -1, which
            // means no selection.
            selChosen = GameMath.Clamp(index, -1, chosenTraits.Count - 1);
            selAvailPos = -1; selAvailNeg = -1;
            selectedAvailPosCode = null; selectedAvailNegCode = null;
            UpdateSelectedDescription();
            ComposeGuis();
        }
        /// <summary>
        /// Offsets the list's inner content by the scrollbar value, with a 3-unit top margin. A
        /// value of 120 gives fixedY = -117.
        /// </summary>
        private void OnNewScrollbarvaluePos(float value)
        {
            var composer = Composers["createcharacter"];
            var list = composer?.GetFlatList("poslist");
            if (list == null) return;
            list.insideBounds.fixedY = 3 - value;
            list.insideBounds.CalcWorldBounds();
        }
        private void OnNewScrollbarvalueNeg(float value)
        {
            var composer = Composers["createcharacter"];
            var list = composer?.GetFlatList("neglist");
            if (list == null) return;
            list.insideBounds.fixedY = 3 - value;
            list.insideBounds.CalcWorldBounds();
        }
        private void OnNewScrollbarvalueChosen(float value)
        {
            var composer = Composers["createcharacter"];
            var list = composer?.GetFlatList("chlist");
            if (list == null) return;
            list.insideBounds.fixedY = 3 - value;
            list.insideBounds.CalcWorldBounds();
        }
        /// <summary>
        /// Adds the highlighted available trait when it passes the group limit, the conflict check
        /// and the budget check, then selects it in the chosen list and rebuilds. Always returns
        /// true so button clicks count as handled.
        /// </summary>
        private bool AddSelectedTrait()
        {
            string code = selectedAvailPosCode ?? selectedAvailNegCode;
            if (string.IsNullOrEmpty(code)) return true;

            // Positive is searched before negative, the same order as the code choice above.
            var entry = availPos.FirstOrDefault(e => e.Code == code) ?? availNeg.FirstOrDefault(e => e.Code == code);
            if (entry == null) return true;

            if (WouldViolateGroupRules(entry.Code)) return true;

            if (TraitConflictsWithChosen(entry.Code)) return true;

            // Budget check example: remaining 5 and effective -3 leaves 2, so the trait is
            // accepted. Effective -6 would leave -1, so nothing happens.
            int effective = EffectivePointsForAdding(entry);
            if (remainingPoints + effective < 0) return true;

            // Clears only the code of the list the entry came from. That list's index selection is
            // recomputed by ResortAvailLists below.
            if (availPos.Remove(entry)) selectedAvailPosCode = null;
            else if (availNeg.Remove(entry)) selectedAvailNegCode = null;

            chosenTraits.Add(entry);
            // The newly added trait becomes the chosen selection, so a following Remove press
            // undoes it.
            selChosen = chosenTraits.Count - 1;

            RecalculateRemainingPoints();
            ResortAvailLists();
            ComposeGuis();
            UpdateRemainingPointsLabel();
            UpdateConfirmEnabled();
            return true;
        }
        /// <summary>
        /// Entries return to the list InitTraitsFromConfig placed them in, using TypeOrd from the
        /// catalog.
        /// </summary>
        private void ReturnToAvailList(TraitEntry e, Dictionary<string, TraitInfo> traits)
        {
            // A cost trait (negative Points) or a catalog TypeOrd above 0 goes back to the
            // positive list. A code missing from the catalog with zero or positive points goes to
            // the negative list.
            if (e.Points < 0 || (traits.TryGetValue(e.Code, out var info) && info != null && info.TypeOrd > 0)) availPos.Add(e);
            else availNeg.Add(e);
        }

        /// <summary>
        /// Removes the selected chosen trait, puts it back into its available list, clears the
        /// chosen selection and recomputes the budget, because later traits in the same group may
        /// now cost less.
        /// </summary>
        private bool RemoveSelectedTrait()
        {
            if (selChosen < 0 || selChosen >= chosenTraits.Count) return true;
            var entry = chosenTraits[selChosen];
            chosenTraits.RemoveAt(selChosen);

            ReturnToAvailList(entry, DynamicClassesModSystem.ReadTraitsClient(capi));

            selChosen = -1;
            RecalculateRemainingPoints();
            ResortAvailLists();
            ComposeGuis();
            UpdateRemainingPointsLabel();
            UpdateConfirmEnabled();
            return true;
        }
        /// <summary>
        /// Cycles the sort mode and rebuilds. BuildItemsFor also sorts within groups using the same
        /// mode.
        /// </summary>
        private bool OnToggleSort()
        {
            sortMode = NextMode(sortMode);
            ResortAvailLists();
            ComposeGuis();
            return true;
        }
        /// <summary>
        /// Public entry point for when the catalog or groups change. It forces InitTraitsFromConfig
        /// to rebuild, which also clears chosen traits and resets the budget and selections.
        /// </summary>
        public void ReloadTraitsFromCache()
        {
            // Clearing the flag means the next InitTraitsFromConfig call also resets the chosen
            // list.
            traitsListsBuilt = false;

            traitToGroup.Clear();
            var groups = DynamicClassesModSystem.ReadGroupsClient();
            foreach (var g in groups)
            {
                if (g?.Codes == null || string.IsNullOrEmpty(g.Title)) continue;
                foreach (var c in g.Codes)
                {
                    if (!string.IsNullOrWhiteSpace(c))
                        traitToGroup[c] = g.Title;
                }
            }

            InitTraitsFromConfig(force: true);
            ComposeGuis();
        }
        /// <summary>
        /// A candidate conflicts when either side lists the other in its Incompat set. If
        /// ClientBlockOppositeOnSameAttr is on, it also conflicts when it pushes a normalized stat
        /// in the opposite direction to a chosen trait. For example, candidate walkspeed +0.1
        /// against chosen walkspeed -0.05 conflicts. A candidate missing from the catalog never
        /// conflicts.
        /// </summary>
        private bool TraitConflictsWithChosen(string candidateCode)
        {
            EnsureGroupMapFromCache();

            var traits = DynamicClassesModSystem.ReadTraitsClient(capi);
            if (!traits.TryGetValue(candidateCode, out var cand) || cand == null) return false;

            foreach (var chosenEntry in chosenTraits)
            {
                string chCode = chosenEntry.Code;

                if (cand.Incompat.Contains(chCode))
                    return true;

                if (traits.TryGetValue(chCode, out var ch) && ch != null)
                {
                    if (ch.Incompat.Contains(candidateCode))
                        return true;
                }
            }

            if (DynamicClassesModSystem.ClientBlockOppositeOnSameAttr)
            {
                // Attribute values of zero are dropped, since Math.Sign(0) has no direction to
                // oppose.
                var candidatePolarity = cand.Attrs
                    .Select(kv => (Key: DynamicClassesModSystem.NormalizeStatKey(kv.Key), Sign: Math.Sign(kv.Value)))
                    .Where(p => p.Sign != 0)
                    .ToList();

                foreach (var chosenEntry in chosenTraits)
                {
                    if (!traits.TryGetValue(chosenEntry.Code, out var ch) || ch == null) continue;

                    foreach (var kv in ch.Attrs)
                    {
                        string otherKey = DynamicClassesModSystem.NormalizeStatKey(kv.Key);
                        int bSign = Math.Sign(kv.Value);
                        if (bSign == 0) continue;

                        for (int i = 0; i < candidatePolarity.Count; i++)
                        {
                            var p = candidatePolarity[i];
                            // Keys are compared after NormalizeStatKey and ignoring case, so
                            // differently written keys for the same stat still clash.
                            if (!p.Key.Equals(otherKey, StringComparison.OrdinalIgnoreCase)) continue;
                            if (p.Sign != bSign)
                                return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// One place for every blocking rule, used to grey rows and gate the add button: group
        /// limit, incompatibility, and (only for entries still in an available list) the budget.
        /// Empty or null codes are never disabled.
        /// </summary>
        private bool IsTraitDisabled(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            if (WouldViolateGroupRules(code)) return true;

            if (TraitConflictsWithChosen(code))
                return true;

            var entry = availPos.FirstOrDefault(e => e.Code == code) ?? availNeg.FirstOrDefault(e => e.Code == code);
            if (entry != null)
            {
                int effective = EffectivePointsForAdding(entry);
                if (remainingPoints + effective < 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Fills the two available lists from the catalog. Unless forced it runs only once per
        /// dialog, and each run also empties the chosen list and resets the budget and selections.
        /// </summary>
        private void InitTraitsFromConfig(bool force = false)
        {
            if (traitsListsBuilt && !force) return;

            availPos.Clear();
            availNeg.Clear();

            if (!traitsListsBuilt || force)
            {
                chosenTraits.Clear();
                remainingPoints = DynamicClassesModSystem.ClientStartingPoints;
                selAvailPos = selAvailNeg = selChosen = -1;
            }

            // The initial TypeOrd-then-title order is replaced right away by the sort mode in
            // ResortAvailLists.
            foreach (var v in DynamicClassesModSystem.ReadTraitsClient(capi).Values.OrderBy(x => x.TypeOrd).ThenBy(x => x.Title))
            {
                // A blank title falls back to the code, and a null description becomes empty, so
                // rendering and description text never see null.
                var te = new TraitEntry { Code = v.Code, Title = string.IsNullOrWhiteSpace(v.Title) ? v.Code : v.Title, Description = v.Description ?? "", Points = v.Points };
                // Catalog traits with TypeOrd above 0 or negative Points go to the positive panel;
                // every other trait, including zero-point ones with TypeOrd ≤ 0, goes to the
                // negative panel.
                if (v.TypeOrd > 0 || v.Points < 0) availPos.Add(te); else availNeg.Add(te);
            }

            ResortAvailLists(preserveSelection: false);
            traitsListsBuilt = true;
        }
        /// <summary>
        /// A non-selectable row for a group title. The label text is rendered to a texture once, on
        /// first draw, with "&gt;" when collapsed and "▼" when expanded, and the texture is
        /// released in Dispose.
        /// </summary>
        private class GroupHeaderItem : IFlatListItem
        {
            private readonly ICoreClientAPI capi;
            private readonly string title;
            private readonly bool collapsed;
            private LoadedTexture tex;

            /// <summary>
            /// Header rows are scaled(40) tall, which leaves room for a second line when the label
            /// contains a description.
            /// </summary>
            public float RenderHeight => (float)GuiElement.scaled(40);
            public bool Visible => true;

            public GroupHeaderItem(ICoreClientAPI capi, string title, bool collapsed)
            {
                this.capi = capi;
                this.title = title ?? "";
                this.collapsed = collapsed;
            }

            public void RenderListEntryTo(ICoreClientAPI capi, float dt, double x, double y, double cellWidth, double cellHeight)
            {
                if (tex == null)
                {
                    var font = CairoFont.WhiteSmallText().Clone().WithFontSize(12).WithColor(new double[] { 0.7, 0.7, 0.7, 1 });
                    string arrow = collapsed ? ">" : "▼";
                    string t = $"{arrow} {title}";
                    tex = new TextTextureUtil(capi).GenTextTexture(t, font);
                }
                capi.Render.Render2DTexturePremultipliedAlpha(tex.TextureId,
                    (float)(x + 4), (float)(y + (cellHeight - tex.Height) / 2),
                    tex.Width, tex.Height, 50f, null);
            }

            public void Dispose()
            {
                tex?.Dispose();
                tex = null;
            }
        }

        /// <summary>
        /// Clones the font with an emoji-capable family chosen by OS: Apple Color Emoji on macOS,
        /// Noto Color Emoji on Linux, Segoe UI Emoji otherwise.
        /// </summary>
        private static CairoFont EmojiCapable(CairoFont baseFont)
        {
            string emojiFamily = "Segoe UI Emoji";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) emojiFamily = "Apple Color Emoji";
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) emojiFamily = "Noto Color Emoji";
            return baseFont.Clone().WithFont(emojiFamily);
        }

        /// <summary>
        /// One trait row: optional icon, title, optional star badge and right-aligned points. Title
        /// and points textures are generated once on first draw with the colors fixed at that time,
        /// so a change in the disabled state needs a new item, which ComposeGuis provides.
        /// </summary>
        private class TraitListItem : IFlatListItem
        {
            private readonly ICoreClientAPI capi;
            public string Code, Title;
            public int Points;
            public bool Selected;
            public bool Disabled;
            private LoadedTexture titleTex, ptsTex;
            public int Badge;

            public bool Visible => true;

            public TraitListItem(ICoreClientAPI capi, string code, string title, int points, bool selected, bool disabled, int badge = 0)
            {
                this.capi = capi; Code = code; Title = title; Points = points; Selected = selected; Disabled = disabled; Badge = badge;
            }

            /// <summary>
            /// Row height is scaled(max(26, 40 + 6)) = scaled(46), so icons fit.
            /// </summary>
            public float RenderHeight => (float)GuiElement.scaled(Math.Max(TraitUI.ItemRowHeight, TraitUI.IconSize + 6));

            public void RenderListEntryTo(ICoreClientAPI capi, float dt, double x, double y, double cellWidth, double cellHeight)
            {
                if (titleTex == null || ptsTex == null)
                {
                    var font = CairoFont.WhiteSmallText().Clone().WithFontSize(TraitUI.ListFontSize);
                    var titleFont = Disabled ? font.Clone().WithColor(new double[] { 0.65, 0.65, 0.65, 0.7 }) : font;
                    titleTex = new TextTextureUtil(capi).GenTextTexture(Title, titleFont);
                    // Disabled rows draw points in the same dimmed grey as the title. Otherwise
                    // zero or positive points are green and negative points red.
                    CairoFont ptsFont; if (Disabled) ptsFont = font.Clone().WithColor(new double[] { 0.65, 0.65, 0.65, 0.7 });
                    else ptsFont = Points >= 0 ? font.Clone().WithColor(new double[] { 0.3, 1, 0.3, 1 }) : font.Clone().WithColor(new double[] { 1, 0.3, 0.3, 1 });
                    // Non-negative values get a plus sign: 3 shows "+3", 0 shows "+0" and -2 shows
                    // "-2".
                    ptsTex = new TextTextureUtil(capi).GenTextTexture((Points >= 0 ? "+" : "") + Points, ptsFont);
                }

                // Badges above 0 share one static star texture per color, so rows never create or
                // dispose stars themselves.
                var starTex = (Badge > 0)
                    ? GuiDialogDynamicTraitsCreate.GetSharedStar(capi, Badge)
                    : null;

                float pad = (float)GuiElement.scaled(TraitUI.IconTextPad);
                float iconSize = (float)GuiElement.scaled(TraitUI.IconSize);
                float tx = (float)(x + pad);

                // The selection highlight is drawn first, so the icon and text render on top of
                // it.
                if (Selected)
                    capi.Render.RenderRectangle((float)x, (float)y, 50f, (float)cellWidth, (float)cellHeight, ColorUtil.ToRgba(60, 255, 255, 255));

                var tex = GuiDialogDynamicTraitsCreate.GetTraitIcon(capi, Code);
                // Icon, title, star and points are all moved up by 7 pixels from the vertical
                // center of the cell.
                float yNudge = -7f;
                // The icon slot is only consumed when a texture was loaded, so rows without icons
                // start the title at the left padding.
                if (tex != null && tex.TextureId != 0)
                {
                    float iy = (float)(y + yNudge + (cellHeight - iconSize) / 2);
                    capi.Render.Render2DTexturePremultipliedAlpha(tex.TextureId, tx, iy, iconSize, iconSize, 50f, null);
                    tx += iconSize + pad;
                }

                // Points are right-aligned to the cell width minus padding, independent of the
                // title length.
                float ptsX = (float)(x + cellWidth - pad - ptsTex.Width);
                capi.Render.Render2DTexturePremultipliedAlpha(titleTex.TextureId,
                    tx, (float)(y + yNudge + (cellHeight - titleTex.Height) / 2),
                    titleTex.Width, titleTex.Height, 50f, null);

                if (starTex != null)
                {
                    float starX = tx + titleTex.Width + 4;
                    capi.Render.Render2DTexturePremultipliedAlpha(starTex.TextureId,
                        starX, (float)(y + yNudge + (cellHeight - starTex.Height) / 2),
                        starTex.Width, starTex.Height, 50f, null);
                }

                capi.Render.Render2DTexturePremultipliedAlpha(ptsTex.TextureId,
                    ptsX, (float)(y + yNudge + (cellHeight - ptsTex.Height) / 2),
                    ptsTex.Width, ptsTex.Height, 50f, null);
            }

            public void Dispose()
            {
                titleTex?.Dispose(); titleTex = null;
                ptsTex?.Dispose(); ptsTex = null;
            }
        }
        /// <summary>
        /// Static, so icons load once per process and are shared by every dialog instance. A null
        /// value marks a code whose icon failed to load.
        /// </summary>
        private static readonly Dictionary<string, LoadedTexture> TraitIconCache = new(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> MissingTraitIcons = new(StringComparer.OrdinalIgnoreCase);
        private const string TraitIconFolder = "textures/gui/traits";
        private const bool TraceIcons = false;

        /// <summary>
        /// Tries a Cairo upload method on the GUI API first, then on the render API, and succeeds
        /// on the first one that yields a nonzero texture id.
        /// </summary>
        private static bool TryLoadTextureFromCairo(ICoreClientAPI capi, ImageSurface surf, ref LoadedTexture tex)
        {
            return TryUploadCairoViaTarget(capi, capi.Gui, "Gui", surf, ref tex)
                || TryUploadCairoViaTarget(capi, capi.Render, "Render", surf, ref tex);
        }

        /// <summary>
        /// Looks for any method whose name contains both "Load" and "Cairo", with 2 to 5
        /// parameters, one of them an ImageSurface and one a LoadedTexture (by value or by ref).
        /// For example, a (surface, bool, ref LoadedTexture) overload matches.
        /// </summary>
        private static bool TryUploadCairoViaTarget(ICoreClientAPI capi, object target, string label,
                                                    ImageSurface surf, ref LoadedTexture tex)
        {
            if (target == null) return false;
            var t = target.GetType();
            var surfT = typeof(ImageSurface);
            var ltT = typeof(LoadedTexture);
            var ltByRef = ltT.MakeByRefType();

            var m = t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(mi =>
                {
                    if (!mi.Name.Contains("Load", StringComparison.OrdinalIgnoreCase)) return false;
                    if (!mi.Name.Contains("Cairo", StringComparison.OrdinalIgnoreCase)) return false;
                    var ps = mi.GetParameters();
                    if (ps.Length < 2 || ps.Length > 5) return false;
                    bool hasSurf = ps.Any(p => p.ParameterType == surfT);
                    bool hasOutTex = ps.Any(p => p.ParameterType == ltT || (p.ParameterType.IsByRef && p.ParameterType.GetElementType() == ltT));
                    return hasSurf && hasOutTex;
                });

            if (m == null) return false;

            // Arguments are filled by type: the surface, the current texture, true for every bool
            // and a fixed label for every string. Other parameters get their declared default or a
            // zero or null value.
            var ps = m.GetParameters();
            var args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                var pt = ps[i].ParameterType;
                if (pt == surfT) args[i] = surf;
                else if (pt == ltT || (pt.IsByRef && pt.GetElementType() == ltT)) args[i] = tex;
                else if (pt == typeof(bool)) args[i] = true;
                else if (pt == typeof(string)) args[i] = "DynamicTraits-Icon";
                else args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (pt.IsValueType ? Activator.CreateInstance(pt) : null);
            }

            m.Invoke(target, args);

            // Reflection writes ref and out results back into the args array, so the texture is
            // read from there after the call.
            for (int i = 0; i < ps.Length; i++)
            {
                var pt = ps[i].ParameterType;
                if (pt == ltT || (pt.IsByRef && pt.GetElementType() == ltT))
                {
                    if (args[i] is LoadedTexture outTex) tex = outTex;
                    break;
                }
            }

            // Success is judged only by a nonzero texture id.
            return tex.TextureId != 0;
        }
        /// <summary>
        /// The bitmap path tries the render API before the GUI API, the reverse of the Cairo path.
        /// </summary>
        private static bool TryLoadTextureFromBitmap(ICoreClientAPI capi, BitmapRef bmp, ref LoadedTexture tex)
        {
            return TryUploadViaTarget(capi, capi.Render, "Render", bmp, ref tex)
                || TryUploadViaTarget(capi, capi.Gui, "Gui", bmp, ref tex);
        }
        /// <summary>
        /// Tries four upload routes in order: exact LoadTextureFromBitmap or
        /// LoadOrUpdateTextureFromBitmap with a ref texture, the same with a by-value texture, any
        /// two-parameter method with "Load" and "Texture" in its name, and finally creating a
        /// texture id and filling it through UpdateTextureFromBitmap.
        /// </summary>
        private static bool TryUploadViaTarget(ICoreClientAPI capi, object target, string label, BitmapRef bmp, ref LoadedTexture tex)
        {
            if (target == null) return false;
            var t = target.GetType();
            var bmpT = typeof(BitmapRef);
            var ltT = typeof(LoadedTexture);
            var ltByRef = ltT.MakeByRefType();

            var loadByRef = t.GetMethod("LoadTextureFromBitmap", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { bmpT, ltByRef }, null)
                 ?? t.GetMethod("LoadOrUpdateTextureFromBitmap", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { bmpT, ltByRef }, null);
            if (loadByRef != null)
            {
                var args = new object[] { bmp, tex };
                loadByRef.Invoke(target, args);
                // With the by-ref overload the method may replace the texture object, so the
                // caller's reference is updated from the args array.
                if (args[1] is LoadedTexture outTex) tex = outTex;
                return tex.TextureId != 0;
            }

            var loadByValue = t.GetMethod("LoadTextureFromBitmap", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { bmpT, ltT }, null)
                  ?? t.GetMethod("LoadOrUpdateTextureFromBitmap", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { bmpT, ltT }, null);
            if (loadByValue != null)
            {
                loadByValue.Invoke(target, new object[] { bmp, tex });
                return tex.TextureId != 0;
            }

            var anyLoad = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(mi => {
                    if (!mi.Name.Contains("Texture", StringComparison.OrdinalIgnoreCase)) return false;
                    var ps = mi.GetParameters();
                    if (ps.Length != 2) return false;
                    bool hasBmp = ps.Any(p => p.ParameterType == bmpT);
                    bool hasTex = ps.Any(p => p.ParameterType == ltT || p.ParameterType == ltByRef);
                    return mi.Name.IndexOf("Load", StringComparison.OrdinalIgnoreCase) >= 0 && hasBmp && hasTex;
                });
            if (anyLoad != null)
            {
                bool byRef = anyLoad.GetParameters()[1].ParameterType.IsByRef;
                // In both branches the second argument ends up as the current texture. Only the
                // by-ref case reads a replacement back.
                object[] args = byRef ? new object[] { bmp, null } : new object[] { bmp, tex };
                args[1] = tex;
                anyLoad.Invoke(target, args);
                if (byRef && args[1] is LoadedTexture outTex) tex = outTex;
                if (tex.TextureId != 0) return true;
            }

            // Last route: a method that creates a bare texture and returns an int id, or void. It
            // is used only when the texture has no id yet.
            var createTexture = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(mi =>
                    (mi.Name.IndexOf("CreateTexture", StringComparison.OrdinalIgnoreCase) >= 0 ||
                     mi.Name.IndexOf("CreateTexture2D", StringComparison.OrdinalIgnoreCase) >= 0 ||
                     mi.Name.IndexOf("GenTexture", StringComparison.OrdinalIgnoreCase) >= 0) &&
                    (mi.ReturnType == typeof(int) || mi.ReturnType == typeof(void)));

            var updateByRef = t.GetMethod("UpdateTextureFromBitmap", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { bmpT, typeof(int).MakeByRefType() }, null);
            var updateByValue = t.GetMethod("UpdateTextureFromBitmap", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { bmpT, typeof(int) }, null);

            try
            {
                int id = tex.TextureId;
                if (id == 0 && createTexture != null)
                {
                    var ps = createTexture.GetParameters();
                    object ret;
                    // Arguments are guessed from the parameter count: width and height for two,
                    // width, height and two zeros for four, and defaults or 0 otherwise.
                    if (ps.Length == 2) ret = createTexture.Invoke(target, new object[] { bmp.Width, bmp.Height });
                    else if (ps.Length == 4) ret = createTexture.Invoke(target, new object[] { bmp.Width, bmp.Height, 0, 0 });
                    else ret = createTexture.Invoke(target, ps.Select(p => p.HasDefaultValue ? p.DefaultValue : 0).ToArray());
                    if (ret is int rid) id = rid;
                }

                // Without a valid id nothing is written into the texture, so the final check
                // reports failure.
                if (id != 0)
                {
                    if (updateByRef != null)
                    {
                        var args = new object[] { bmp, id };
                        updateByRef.Invoke(target, args);
                        id = (int)args[1];
                    }
                    else if (updateByValue != null)
                    {
                        updateByValue.Invoke(target, new object[] { bmp, id });
                    }

                    tex.TextureId = id;
                    tex.Width = bmp.Width;
                    tex.Height = bmp.Height;

                    // Marks the texture as owning its GL id through reflection, so disposing it
                    // frees the id.
                    var own = typeof(LoadedTexture).GetProperty("OwnsTexture", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    own?.SetValue(tex, true);
                }
            }
            catch (Exception ex)
            {
                // Only this last route logs its exception. Failures in the earlier reflective
                // routes propagate to the caller instead.
                capi.Logger.Warning($"[DynamicTraits] Texture upload fallback via {label} failed: {ex}");
            }

            return tex.TextureId != 0;
        }
        /// <summary>
        /// Decodes PNG bytes into a bitmap and converts it to a Cairo surface. The intermediate
        /// bitmap is disposed, and the caller owns the returned surface.
        /// </summary>
        private static Cairo.ImageSurface PngToCairoSurface(ICoreClientAPI capi, byte[] pngBytes)
        {
            using (var bmpExt = capi.Render.BitmapCreateFromPng(pngBytes))
            {
                return GuiElement.getImageSurfaceFromAsset(bmpExt);
            }
        }

        /// <summary>
        /// Resolves a trait icon in this order: cache, known-missing set, three file-name
        /// candidates in the mod's trait icon folder (each tried through Cairo, then bitmap), then
        /// default.png. If everything fails the code is recorded as missing. The returned texture
        /// is shared and must not be disposed by callers.
        /// </summary>
        internal static LoadedTexture GetTraitIcon(ICoreClientAPI capi, string code)
        {
            // For one fixed player name the butcher code is swapped for another icon code before
            // lookup, so caching and fallback use the swapped code.
            if (string.Equals(capi.World?.Player?.PlayerName, "ExamplePlayer", StringComparison.OrdinalIgnoreCase)
                && string.Equals(code, "butcher", StringComparison.OrdinalIgnoreCase))
            {
                code = "baybutcher";
            }

            if (string.IsNullOrWhiteSpace(code)) return null;

            if (TraitIconCache.TryGetValue(code, out var cached)) return cached;
            if (MissingTraitIcons.Contains(code)) return null;

            // Example candidates for "Iron Will": "Iron Will.png", "iron will.png",
            // "ironwill.png". Duplicates are possible and simply retried.
            var candidates = new[] {
                code + ".png",
                code.ToLowerInvariant() + ".png",
                SanitizeForPath(code.ToLowerInvariant()) + ".png"
            };

            foreach (var fileName in candidates)
            {
                var loc = new AssetLocation(ModDomain + ":" + TraitIconFolder + "/" + fileName);
                var asset = capi.Assets.TryGet(loc);
                if (asset == null) continue;

                var tex = new LoadedTexture(capi);
                try
                {
                    using (var surf = PngToCairoSurface(capi, asset.Data))
                    {
                        if (TryLoadTextureFromCairo(capi, surf, ref tex) && tex.TextureId != 0)
                        {
                            // The texture is cached under the requested code, so later rows with
                            // the same code skip loading.
                            TraitIconCache[code] = tex;
                            return tex;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // If the Cairo route throws or yields no id, the same asset is retried through the
                // bitmap route with the same texture object.
                using (var bmp = asset.ToBitmap(capi))
                {
                    if (TryLoadTextureFromBitmap(capi, bmp, ref tex) && tex.TextureId != 0)
                    {
                        TraitIconCache[code] = tex;
                        return tex;
                    }
                }

                capi.Logger.Warning($"[DynamicTraits] Failed to upload trait icon: {asset.Location}");
                // The texture of a failed candidate is disposed before the next file name is
                // tried.
                tex.Dispose();
            }

            var fallbackLoc = new AssetLocation(ModDomain + ":" + TraitIconFolder + "/default.png");
            var fb = capi.Assets.TryGet(fallbackLoc);
            if (fb != null)
            {
                var tex = new LoadedTexture(capi);
                try
                {
                    using (var surf = PngToCairoSurface(capi, fb.Data))
                    {
                        if (TryLoadTextureFromCairo(capi, surf, ref tex) && tex.TextureId != 0)
                        {
                            // The default icon is cached under the trait's own code, so each code
                            // that falls back gets its own entry.
                            TraitIconCache[code] = tex;
                            return tex;
                        }
                    }
                }
                catch (Exception)
                {
                }

                using (var bmp = fb.ToBitmap(capi))
                {
                    if (TryLoadTextureFromBitmap(capi, bmp, ref tex) && tex.TextureId != 0)
                    {
                        TraitIconCache[code] = tex;
                        return tex;
                    }
                }

                tex.Dispose();
                capi.Logger.Warning($"[DynamicTraits] Failed to upload fallback icon: {fb.Location}");
            }

            // A failed code goes into both the missing set and the cache as null, so later calls
            // return null without touching assets.
            MissingTraitIcons.Add(code);
            TraitIconCache[code] = null;
            return null;
        }
        /// <summary>
        /// Picks the entry to describe, in priority order positive selection, negative selection,
        /// chosen selection. It writes "Title: Description" plus any notes about effective cost,
        /// group limit, incompatibility, budget and unlocked classes, then refreshes the add and
        /// remove buttons.
        /// </summary>
        private void UpdateSelectedDescription()
        {
            TraitEntry entry = null;
            if (!string.IsNullOrEmpty(selectedAvailPosCode)) entry = availPos.FirstOrDefault(e => e.Code == selectedAvailPosCode);
            else if (!string.IsNullOrEmpty(selectedAvailNegCode)) entry = availNeg.FirstOrDefault(e => e.Code == selectedAvailNegCode);
            else if (selChosen >= 0 && selChosen < chosenTraits.Count) entry = chosenTraits[selChosen];

            string flavor = "";
            if (entry != null)
            {
                bool isChosen = chosenTraits.Contains(entry);
                // Group and budget notes only apply to traits not yet chosen. A chosen trait is
                // already counted in its own group and budget.
                bool groupBlocked = !isChosen && WouldViolateGroupRules(entry.Code);
                bool incompatBlocked = TraitConflictsWithChosen(entry.Code);
                // For an available entry IndexOf gives -1, so every chosen trait in its group
                // counts. For a chosen entry only the traits before it count, matching
                // RecalculateRemainingPoints.
                int effective = EffectivePointsForAdding(entry, chosenTraits.IndexOf(entry));
                bool notEnoughPts = !isChosen && (remainingPoints + effective) < 0;
                flavor = entry.Title + ": " + entry.Description;
                // The effective value is shown only when a group penalty changed it. For example,
                // Points -3 with one earlier group member and a penalty of 1 shows "(effective
                // -4)".
                if (effective != entry.Points) flavor += $"  (effective {(effective >= 0 ? "+" : "")}{effective})";
                if (groupBlocked) flavor += "  (group limit)";
                if (incompatBlocked) flavor += "  (incompatible)";
                if (notEnoughPts) flavor += "  (not enough points)";

                string unlockTip = GetUnlockTooltipFor(entry.Code);
                if (!string.IsNullOrEmpty(unlockTip))
                    flavor += "\n" + unlockTip;
            }
            var composer = Composers.ContainsKey("createcharacter") ? Composers["createcharacter"] : null;
            composer?.GetRichtext("traitDesc")?.SetNewText(flavor, CairoFont.WhiteDetailText());
            UpdateAddRemoveButtonsEnabled();
        }
        /// <summary>
        /// Extra depth reserved for the dialog, so the 3D preview drawn in front of it is not
        /// clipped.
        /// </summary>
        public override float ZSize => (float)GuiElement.scaled(280.0);

        /// <summary>
        /// Skin variants must be in one of these categories to be offered on the skin tab.
        /// </summary>
        public string[] variantCategories = new[] { "standard" };

        protected bool rotateCharacter = false;
        protected float yaw = -1.2707963f;

        Vec4f lighPos = new Vec4f(-1, -1, 0, 0).NormalizeXYZ();

        Matrixf mat = new Matrixf();
        /// <summary>
        /// Sorts both available lists by the current mode, ordering by the size of Points and
        /// breaking ties by title, ignoring case. When preserving selection, the index selections
        /// are recomputed as positions of the previously selected codes in availPos and availNeg,
        /// or -1 if the code is gone.
        /// </summary>
        private void ResortAvailLists(bool preserveSelection = true)
        {
            string selPosCode = preserveSelection ? selectedAvailPosCode : null;
            string selNegCode = preserveSelection ? selectedAvailNegCode : null;

            Comparison<TraitEntry> cmp = sortMode switch
            {
                TraitSortMode.PointsDesc => (a, b) =>
                {
                    // Ordering uses the absolute value, so costs and gains interleave. Under
                    // PointsDesc, points -5, 3, -1 sort to -5, 3, -1.
                    int res = Math.Abs(b.Points).CompareTo(Math.Abs(a.Points));
                    return res != 0 ? res : StringComparer.OrdinalIgnoreCase.Compare(a.Title, b.Title);
                },
                TraitSortMode.PointsAsc => (a, b) =>
                {
                    int res = Math.Abs(a.Points).CompareTo(Math.Abs(b.Points));
                    return res != 0 ? res : StringComparer.OrdinalIgnoreCase.Compare(a.Title, b.Title);
                },
                TraitSortMode.TitleAsc => (a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Title, b.Title),
                _ => (a, b) => StringComparer.OrdinalIgnoreCase.Compare(b.Title, a.Title)
            };

            availPos.Sort(cmp);
            availNeg.Sort(cmp);

            if (preserveSelection)
            {
                selAvailPos = selPosCode == null ? -1 : availPos.FindIndex(t => t.Code == selPosCode);
                selAvailNeg = selNegCode == null ? -1 : availNeg.FindIndex(t => t.Code == selNegCode);
            }
        }
        /// <summary>
        /// Builds the flat-list rows for one panel. When grouping is on, each group in
        /// ReadGroupsClient order gets a header followed by its members unless collapsed, and
        /// ungrouped traits come last. renderOrder runs parallel to the rows, with null for
        /// headers, and headerIndexMap records which row is which header.
        /// </summary>
        private List<IFlatListItem> BuildItemsFor(List<TraitEntry> srcList, ref List<string> renderOrder, bool isPos, Dictionary<int, string> headerIndexMap)
        {
            renderOrder = new List<string>();
            headerIndexMap.Clear();

            var items = new List<IFlatListItem>();

            var grouped = new Dictionary<string, List<TraitEntry>>(StringComparer.OrdinalIgnoreCase);
            var ungrouped = new List<TraitEntry>();

            foreach (var t in srcList)
            {
                // With grouping off, every trait takes the ungrouped path, so the list is a flat
                // sorted list with no headers.
                if (groupsEnabled && traitToGroup.TryGetValue(t.Code, out var gtitle) && !string.IsNullOrWhiteSpace(gtitle))
                {
                    if (!grouped.TryGetValue(gtitle, out var bucket)) grouped[gtitle] = bucket = new List<TraitEntry>();
                    bucket.Add(t);
                }
                else
                {
                    ungrouped.Add(t);
                }
            }

            var groupNames = DynamicClassesModSystem.ReadGroupsClient()
                .Select(g => g.Title)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            var collapsedMap = isPos ? collapsedPosGroups : collapsedNegGroups;

            foreach (var gname in groupNames)
            {
                // Groups with no members in this panel get no header, so a group can appear in one
                // panel and not the other.
                if (!grouped.TryGetValue(gname, out var arr) || arr.Count == 0) continue;

                bool collapsed = false;
                if (collapsedMap.TryGetValue(gname, out var c)) collapsed = c;

                string groupDesc = groupDescByTitle.TryGetValue(gname, out var d) ? d : "";
                int maxForGroup = groupMaxChoicesByTitle.TryGetValue(gname, out var m) ? m : 0;

                string desc = "";
                if (!string.IsNullOrWhiteSpace(groupDesc)) desc = groupDesc;
                if (maxForGroup > 0)
                {
                    // Header second line examples: "Melee — Limit 2" with a description, or "Limit
                    // 2" without one. A group with no description and limit 0 shows just its
                    // title.
                    string limitSuffix = !string.IsNullOrWhiteSpace(desc) ? $"{desc} — Limit {maxForGroup}" : $"Limit {maxForGroup}";
                    desc = limitSuffix;
                }

                var headerLabel = string.IsNullOrWhiteSpace(desc) ? gname : gname + "\n" + desc;

                // The header's row index is taken before it is added, so it matches the index the
                // flat list reports on click.
                int headerIndex = items.Count;
                items.Add(new GroupHeaderItem(capi, headerLabel, collapsed));
                renderOrder.Add(null);
                headerIndexMap[headerIndex] = gname;

                if (!collapsed)
                {
                    var sorted = arr.ToList();
                    // Within groups and in the ungrouped tail, sorting uses the same
                    // size-of-points or title rule as ResortAvailLists, but without a title
                    // tie-break.
                    sorted.Sort((a, b) =>
                    {
                        switch (sortMode)
                        {
                            case TraitSortMode.PointsAsc: return Math.Abs(a.Points).CompareTo(Math.Abs(b.Points));
                            case TraitSortMode.TitleAsc: return StringComparer.OrdinalIgnoreCase.Compare(a.Title, b.Title);
                            case TraitSortMode.TitleDesc: return StringComparer.OrdinalIgnoreCase.Compare(b.Title, a.Title);
                            default: return Math.Abs(b.Points).CompareTo(Math.Abs(a.Points));
                        }
                    });

                    foreach (var t in sorted)
                    {
                        // Each row's disabled state is computed at build time against current
                        // choices and budget, which is why every add or remove triggers a full
                        // rebuild.
                        bool dis = IsTraitDisabled(t.Code);
                        bool selLocal = (t.Code == selectedAvailPosCode) || (t.Code == selectedAvailNegCode);
                        items.Add(new TraitListItem(capi, t.Code, t.Title, t.Points, selLocal, dis, (int)GetBadgeFor(t.Code)));
                        renderOrder.Add(t.Code);
                    }
                }
            }

            if (ungrouped.Count > 0)
            {
                var sorted = ungrouped.ToList();
                sorted.Sort((a, b) =>
                {
                    switch (sortMode)
                    {
                        case TraitSortMode.PointsAsc: return Math.Abs(a.Points).CompareTo(Math.Abs(b.Points));
                        case TraitSortMode.TitleAsc: return StringComparer.OrdinalIgnoreCase.Compare(a.Title, b.Title);
                        case TraitSortMode.TitleDesc: return StringComparer.OrdinalIgnoreCase.Compare(b.Title, a.Title);
                        default: return Math.Abs(b.Points).CompareTo(Math.Abs(a.Points));
                    }
                });

                foreach (var t in sorted)
                {
                    bool dis = IsTraitDisabled(t.Code);
                    bool selLocal = (t.Code == selectedAvailPosCode) || (t.Code == selectedAvailNegCode);
                    items.Add(new TraitListItem(capi, t.Code, t.Title, t.Points, selLocal, dis, (int)GetBadgeFor(t.Code)));
                    renderOrder.Add(t.Code);
                }
            }

            return items;
        }

        /// <summary>
        /// Returns the points a trait would contribute, lowered by a per-member penalty for traits
        /// of the same group already counted. Negative-point traits use the positive-side penalty
        /// and positive-point traits the negative-side one. Example: Points -3, penalty 1, two
        /// earlier group members → -3 - 2 = -5. Points +4, penalty 1, one member → +3.
        /// </summary>
        private int EffectivePointsForAdding(TraitEntry t, int before = -1)
        {
            string groupTitle = null;
            if (!string.IsNullOrEmpty(t.Code)) traitToGroup.TryGetValue(t.Code, out groupTitle);

            int countGroup = 0;
            if (!string.IsNullOrWhiteSpace(groupTitle))
            {
                // A chosen trait counts only the traits chosen before it, as RecalculateRemainingPoints does.
                for (int i = 0; i < (before < 0 ? chosenTraits.Count : before); i++)
                {
                    if (traitToGroup.TryGetValue(chosenTraits[i].Code, out var ct) && string.Equals(ct, groupTitle, StringComparison.OrdinalIgnoreCase))
                        countGroup++;
                }
            }

            // Subtracting the penalty makes costs larger and gains smaller as a group fills up.
            if (t.Points < 0) return t.Points - clientSameGroupPosPenalty * countGroup;
            if (t.Points > 0) return t.Points - clientSameGroupNegPenalty * countGroup;

            // A zero-point trait picks the penalty by catalog TypeOrd. Either way the result is
            // just -penalty × count, for example -2 with two group members and a penalty of 1. A
            // code missing from the catalog uses the negative-side penalty.
            var traits = DynamicClassesModSystem.ReadTraitsClient(capi);
            if (traits.TryGetValue(t.Code, out var info) && info != null)
                return info.TypeOrd > 0
                    ? t.Points - clientSameGroupPosPenalty * countGroup
                    : t.Points - clientSameGroupNegPenalty * countGroup;

            return t.Points - clientSameGroupNegPenalty * countGroup;
        }

        /// <summary>
        /// Ungrouped traits never break group rules. A group with MaxChoices above 0 blocks once
        /// that many of its traits are chosen, for example a limit of 2 with two chosen. With no
        /// limit, a second member is blocked only when ClientBlockSameGroup is on.
        /// </summary>
        private bool WouldViolateGroupRules(string code)
        {
            if (!traitToGroup.TryGetValue(code, out var gTitle) || string.IsNullOrWhiteSpace(gTitle))
                return false;

            int max = groupMaxChoicesByTitle.TryGetValue(gTitle, out var m) ? m : 0;

            int count = 0;
            for (int i = 0; i < chosenTraits.Count; i++)
            {
                var t = chosenTraits[i];
                if (traitToGroup.TryGetValue(t.Code, out var tg) && string.Equals(tg, gTitle, StringComparison.OrdinalIgnoreCase))
                    count++;
            }

            if (max > 0) return count >= max;

            return DynamicClassesModSystem.ClientBlockSameGroup && count >= 1;
        }
        /// <summary>
        /// Recomputes the budget from the starting points by walking chosenTraits in order,
        /// charging each trait its points minus the penalty times the number of same-group traits
        /// before it. Example: start 10, two group-A traits at -3 with penalty 1 → 10 - 3 - 4 = 3.
        /// Order matters, so the list order must not be changed without recalculating.
        /// </summary>
        private void RecalculateRemainingPoints()
        {
            int pts = DynamicClassesModSystem.ClientStartingPoints;
            var counted = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < chosenTraits.Count; i++)
            {
                var t = chosenTraits[i];
                string gTitle = null;
                if (!string.IsNullOrEmpty(t.Code)) traitToGroup.TryGetValue(t.Code, out gTitle);

                int existing = 0;
                if (!string.IsNullOrWhiteSpace(gTitle)) counted.TryGetValue(gTitle, out existing);

                int effective;
                if (t.Points < 0) effective = t.Points - clientSameGroupPosPenalty * existing;
                else if (t.Points > 0) effective = t.Points - clientSameGroupNegPenalty * existing;
                else
                {
                    var traits = DynamicClassesModSystem.ReadTraitsClient(capi);
                    if (traits.TryGetValue(t.Code, out var info) && info != null && info.TypeOrd > 0)
                        effective = t.Points - clientSameGroupPosPenalty * existing;
                    else
                        effective = t.Points - clientSameGroupNegPenalty * existing;
                }
                pts += effective;
                // The group counter goes up only after the trait is charged, so the first member
                // of a group never pays a penalty.
                if (!string.IsNullOrWhiteSpace(gTitle))
                    counted[gTitle] = existing + 1;
            }

            remainingPoints = pts;
        }
        /// <summary>
        /// Set just before closing after a successful confirm, so the close path can tell a
        /// completed choice from a cancel.
        /// </summary>
        protected bool didSelect;

        private const int DoubleClickMs = 300;
        /// <summary>
        /// Timestamps from Environment.TickCount64 for double-click detection per list. 0 means no
        /// pending first click.
        /// </summary>
        private long lastClickPosMs = 0, lastClickNegMs = 0, lastClickChosenMs = 0;

        /// <summary>
        /// Opened on dialog open in Guest or Survival mode and closed, along with its slot grids,
        /// on dialog close.
        /// </summary>
        protected IInventory characterInv = null;
        protected ElementBounds insetSlotBounds;

        /// <summary>
        /// Ordered so a plain greater-than comparison keeps the stronger badge when a trait unlocks
        /// several classes.
        /// </summary>
        private enum ClassBadge { None = 0, Silver = 1, Gold = 2 }

        /// <summary>
        /// Static star textures created on first use at 18 pixels and kept for the whole process.
        /// </summary>
        private static LoadedTexture _sharedGoldStar;
        private static LoadedTexture _sharedSilverStar;
        /// <summary>
        /// Gold for badge 2. Every other value, including silver, gets the silver star.
        /// </summary>
        private static LoadedTexture GetSharedStar(ICoreClientAPI capi, int badge)
        {
            if (badge == (int)ClassBadge.Gold)
            {
                _sharedGoldStar ??= CreateStarTexture(capi, 18, new double[] { 1.00, 0.83, 0.00, 1 });
                return _sharedGoldStar;
            }
            _sharedSilverStar ??= CreateStarTexture(capi, 18, new double[] { 0.78, 0.78, 0.82, 1 });
            return _sharedSilverStar;
        }
        /// <summary>
        /// Draws a five-pointed star into a transparent Cairo surface and uploads it as a GUI
        /// texture. The context and surface are disposed in finally after the upload, and the
        /// texture is returned to the caller.
        /// </summary>
        private static LoadedTexture CreateStarTexture(ICoreClientAPI capi, int size, double[] color)
        {
            var surf = new ImageSurface(Format.Argb32, size, size);
            var ctx = new Cairo.Context(surf);
            try
            {
                // Source operator with a transparent color replaces every pixel, clearing the
                // surface before drawing with Over.
                ctx.Operator = Operator.Source;
                ctx.SetSourceRGBA(0, 0, 0, 0);
                ctx.Paint();

                ctx.Operator = Operator.Over;
                ctx.SetSourceRGBA(color[0], color[1], color[2], color[3]);

                double cx = size / 2.0, cy = size / 2.0;
                // For size 18 the outer radius is 8 and the inner radius 3.36, which gives the
                // star its shape.
                double outer = size / 2.0 - 1;
                double inner = outer * 0.42;

                // Ten vertices alternate between outer and inner radius every 36°, starting at
                // -90° so the first point faces up.
                for (int i = 0; i < 10; i++)
                {
                    double angle = -Math.PI / 2 + i * Math.PI / 5.0;
                    double r = i % 2 == 0 ? outer : inner;
                    double x = cx + Math.Cos(angle) * r;
                    double y = cy + Math.Sin(angle) * r;
                    if (i == 0) ctx.MoveTo(x, y);
                    else ctx.LineTo(x, y);
                }
                ctx.ClosePath();
                ctx.Fill();

                // The same outline is stroked with a thin, 60% black line so the star stays
                // visible on light rows.
                ctx.SetSourceRGBA(0, 0, 0, 0.6);
                ctx.LineWidth = 0.8;
                for (int i = 0; i < 10; i++)
                {
                    double angle = -Math.PI / 2 + i * Math.PI / 5.0;
                    double r = i % 2 == 0 ? outer : inner;
                    double x = cx + Math.Cos(angle) * r;
                    double y = cy + Math.Sin(angle) * r;
                    if (i == 0) ctx.MoveTo(x, y);
                    else ctx.LineTo(x, y);
                }
                ctx.ClosePath();
                ctx.Stroke();

                var tex = new LoadedTexture(capi);
                capi.Gui.LoadOrUpdateCairoTexture(surf, true, ref tex);
                return tex;
            }
            finally
            {
                ctx.Dispose();
                surf.Dispose();
            }
        }
        /// <summary>
        /// Loads saved loadouts on first use and caches them. Saving clears the cache so the
        /// dropdown shows the new entry on the next compose.
        /// </summary>
        private List<TraitLoadout> GetLoadouts()
        {
            return loadoutCache ?? (loadoutCache = LoadoutStore.Load(capi).Loadouts ?? new List<TraitLoadout>());
        }

        private List<TraitLoadout> loadoutCache;
        /// <summary>
        /// Collects the "code" of every entry in the characterclasses config under the aldiclasses
        /// asset domain. Any read or parse error, or a missing asset, leaves the set empty. The
        /// result is cached in a static field, so the config is read once per process.
        /// </summary>
        private HashSet<string> GetAldiEnabledClassCodes()
        {
            if (_aldiClassCodes != null) return _aldiClassCodes;

            var enabled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var loc = new AssetLocation("aldiclasses", "config/characterclasses.json");
                var asset = capi.Assets.TryGet(loc);
                if (asset != null)
                {
                    var arr = asset.ToObject<JArray>();
                    if (arr != null)
                    {
                        foreach (var item in arr)
                        {
                            string code = item?["code"]?.ToString();
                            if (!string.IsNullOrWhiteSpace(code))
                                enabled.Add(code.Trim());
                        }
                    }
                }
            }
            catch
            {
            }

            _aldiClassCodes = enabled;
            return _aldiClassCodes;
        }
        private static HashSet<string> _aldiClassCodes;
        /// <summary>
        /// Prefers the localized "characterclass-&lt;code&gt;" string and falls back to the
        /// built-in display title when there is none.
        /// </summary>
        private string ResolveClassTitle(ClassUnlockDef def)
        {
            string translated = Lang.GetIfExists("characterclass-" + def.Code);
            return string.IsNullOrWhiteSpace(translated) ? def.DisplayTitle : translated;
        }
        /// <summary>
        /// Aldi classes are shown only when that mod's class config lists their code. Valnetix
        /// Magic classes are shown only when that mod is present.
        /// </summary>
        private List<ClassUnlockDef> GetVisibleClassUnlocks()
        {
            var aldiEnabled = GetAldiEnabledClassCodes();
            bool rbm = DynamicClassesModSystem.HasDravoLor();

            var result = new List<ClassUnlockDef>(ClassUnlocks.Length);
            foreach (var d in ClassUnlocks)
            {
                // An empty set hides every class flagged IsAldi.
                if (d.IsAldi && (aldiEnabled.Count == 0 || !aldiEnabled.Contains(d.Code))) continue;
                if (d.IsRbm && !rbm) continue;
                result.Add(d);
            }
            return result;
        }
        /// <summary>
        /// Fixed unlock table. The third argument lists the any-of traits and the fourth the all-of
        /// traits. Visibility flags are checked in GetVisibleClassUnlocks and thresholds in
        /// IsClassUnlocked.
        /// </summary>
        private static readonly ClassUnlockDef[] ClassUnlocks = new[]
{
    new ClassUnlockDef("commoner", "Commoner", Array.Empty<string>(), Array.Empty<string>(), isAldi: false, isRbm: false),
    new ClassUnlockDef("hunter", "Hunter", new[] { "focused", "resourceful", "bowyer" }, Array.Empty<string>(), isAldi: false, isRbm: false),
    new ClassUnlockDef("malefactor", "Malefactor", new[] { "pilferer", "furtive", "improviser" }, Array.Empty<string>(), isAldi: false, isRbm: false),
    new ClassUnlockDef("clockmaker", "Clockmaker", new[] { "precise", "technical", "tinkerer" }, Array.Empty<string>(), isAldi: false, isRbm: false),
    new ClassUnlockDef("blackguard", "Blackguard", new[] { "soldier", "merciless", "hardy" }, Array.Empty<string>(), isAldi: false, isRbm: false),
    new ClassUnlockDef("tailor", "Tailor", new[] { "clothier", "mender" }, Array.Empty<string>(), isAldi: false, isRbm: false),

    new ClassUnlockDef("miner", "Miner", new[] { "miner" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("farmer", "Farmer", new[] { "farmer" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("lumberjack", "Lumberjack", new[] { "lumberjack" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("blacksmith", "Blacksmith", new[] { "smith" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("potter", "Potter", new[] { "potter" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("carpenter", "Carpenter", new[] { "carpenter" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("wanderer", "Wanderer", Array.Empty<string>(), new[] { "gatherer", "backpacker" }, isAldi: true),
    new ClassUnlockDef("innkeeper", "Innkeeper", Array.Empty<string>(), new[] { "butcher", "culinary" }, isAldi: true),
    new ClassUnlockDef("handwright", "Handwright", new[] { "handwright" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("druid", "Druid", new[] { "druid" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("squire", "Squire", new[] { "versatile" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("wildrunner", "Wildrunner", new[] { "ranger" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("mercenary", "Mercenary", new[] { "unstoppable" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("entropic", "Entropic", new[] { "entropy" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("threadweaver", "Threadweaver", new[] { "threadweaver" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("mason", "Mason", new[] { "mason" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("earthshaper", "Earthshaper", Array.Empty<string>(), new[] { "potter", "mason" }, isAldi: true),
    new ClassUnlockDef("deepforger", "Deepforger", Array.Empty<string>(), new[] { "smith", "miner" }, isAldi: true),
    new ClassUnlockDef("shadowstrider", "Shadowstrider", new[] { "freeaswind" }, Array.Empty<string>(), isAldi: true),
    new ClassUnlockDef("timberborn", "Timberborn", new[] { "timberborn" }, Array.Empty<string>(), isAldi: true),

    new ClassUnlockDef(
        "rustmage",
        "Rust Mage",
        any: new[] { "fractured", "rusttouch" },
        all: new[] { "enlightenment" },
        isAldi: false,
        isRbm: true)
};

        /// <summary>
        /// Immutable record of one class's unlock rule. default(ClassUnlockDef) has a null Code,
        /// which the dropdown handlers use to detect an unknown code from FirstOrDefault.
        /// </summary>
        private readonly struct ClassUnlockDef
        {
            public readonly string Code;
            public readonly string DisplayTitle;
            public readonly string[] RequiredAny;
            public readonly string[] RequiredAll;
            public readonly bool IsAldi;
            public readonly bool IsRbm;

            public ClassUnlockDef(string code, string title, string[] any, string[] all, bool isAldi = false, bool isRbm = false)
            {
                Code = code;
                DisplayTitle = title;
                RequiredAny = any ?? Array.Empty<string>();
                RequiredAll = all ?? Array.Empty<string>();
                IsAldi = isAldi;
                IsRbm = isRbm;
            }
        }

        /// <summary>
        /// No requirements means unlocked. Every all-of trait must be owned. Aldi classes need 1 of
        /// their any-of list, other classes need min(2, list length). Examples: hunter needs 2 of
        /// focused, resourceful and bowyer; tailor needs both of its two; miner needs miner;
        /// rustmage needs enlightenment plus both fractured and rusttouch.
        /// </summary>
        private bool IsClassUnlocked(ClassUnlockDef def, HashSet<string> owned)
        {
            if ((def.RequiredAny == null || def.RequiredAny.Length == 0) &&
                (def.RequiredAll == null || def.RequiredAll.Length == 0))
                return true;

            if (def.RequiredAll != null)
            {
                foreach (var t in def.RequiredAll)
                    if (!owned.Contains(t)) return false;
            }

            if (def.RequiredAny == null || def.RequiredAny.Length == 0)
                return true;

            int anyThreshold;
            if (def.IsAldi)
            {
                anyThreshold = 1;
            }
            else
            {
                anyThreshold = Math.Min(2, def.RequiredAny.Length);
            }

            int have = 0;
            foreach (var t in def.RequiredAny)
            {
                if (!owned.Contains(t)) continue;
                have++;
                if (have >= anyThreshold) return true;
            }
            return false;
        }
        /// <summary>
        /// Builds static maps from trait code to badge and to tooltip lines from the visible
        /// classes. Aldi any-of traits get Gold with "(alone)", other any-of traits get Silver with
        /// "(combo)", and all-of traits get Silver with "(with …)". Built once on first use, so
        /// visibility changes afterwards are not reflected.
        /// </summary>
        private void BuildBadgeIndex()
        {
            var codeToBadge = new Dictionary<string, ClassBadge>(StringComparer.OrdinalIgnoreCase);
            var codeToTooltips = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            var visible = GetVisibleClassUnlocks();

            foreach (var def in visible)
            {
                string title = ResolveClassTitle(def);

                bool aloneOnly = def.IsAldi && def.RequiredAny != null && def.RequiredAny.Length > 0;

                if (def.RequiredAny != null && def.RequiredAny.Length > 0)
                {
                    foreach (var trait in def.RequiredAny)
                    {
                        var badge = aloneOnly ? ClassBadge.Gold : ClassBadge.Silver;
                        // The stronger badge wins. For example, potter is Gold from the Potter
                        // class and would be Silver from Earthshaper, so it stays Gold.
                        if (!codeToBadge.TryGetValue(trait, out var existing) || badge > existing)
                            codeToBadge[trait] = badge;

                        AddTip(codeToTooltips, trait, aloneOnly
                            ? $"{title} (alone)"
                            : $"{title} (combo)");
                    }
                }

                if (def.RequiredAll != null && def.RequiredAll.Length > 0)
                {
                    foreach (var trait in def.RequiredAll)
                    {
                        if (!codeToBadge.TryGetValue(trait, out var existing) || ClassBadge.Silver > existing)
                            codeToBadge[trait] = ClassBadge.Silver;

                        // Names the other required traits. For earthshaper, potter's line reads
                        // "Earthshaper (with mason)".
                        string others = string.Join(" + ", def.RequiredAll.Where(t => !string.Equals(t, trait, StringComparison.OrdinalIgnoreCase)));
                        AddTip(codeToTooltips, trait,
                            $"{title} (with {others})");
                    }
                }
            }

            _badgeByTraitCode = codeToBadge;
            _unlockTooltipByTraitCode = codeToTooltips;
        }

        /// <summary>
        /// Adds a tooltip line for a code, creating its list on first use and skipping duplicates.
        /// </summary>
        private static void AddTip(Dictionary<string, List<string>> tips, string code, string line)
        {
            if (!tips.TryGetValue(code, out var list)) tips[code] = list = new List<string>();
            if (!list.Contains(line)) list.Add(line);
        }

        /// <summary>
        /// Builds the index lazily on first use. A null code is looked up as "" and gets None.
        /// </summary>
        private ClassBadge GetBadgeFor(string traitCode)
        {
            if (_badgeByTraitCode == null) BuildBadgeIndex();
            return (_badgeByTraitCode != null && _badgeByTraitCode.TryGetValue(traitCode ?? "", out var b))
                ? b : ClassBadge.None;
        }
        /// <summary>
        /// Joins all lines for a trait. For example, potter gives "Unlocks: Potter (alone);
        /// Earthshaper (with mason)". Returns null when the trait unlocks nothing.
        /// </summary>
        private string GetUnlockTooltipFor(string traitCode)
        {
            if (_unlockTooltipByTraitCode == null) BuildBadgeIndex();
            if (_unlockTooltipByTraitCode == null) return null;
            if (!_unlockTooltipByTraitCode.TryGetValue(traitCode ?? "", out var list) || list == null || list.Count == 0)
                return null;

            return "Unlocks: " + string.Join("; ", list);
        }
        private static Dictionary<string, ClassBadge> _badgeByTraitCode;
        private static Dictionary<string, List<string>> _unlockTooltipByTraitCode;
        /// <summary>
        /// Sentinel gear value meaning random starting gear. The double underscores keep it
        /// distinct from real class codes.
        /// </summary>
        private const string RandomGearCode = "__random__";

        /// <summary>
        /// Rejects a locked class by snapping the dropdown back to the previous value. A code not
        /// found in the table is accepted as is.
        /// </summary>
        private void OnClassDropdownChanged(string code, bool selected)
        {
            if (!selected || string.IsNullOrEmpty(code)) return;

            var owned = new HashSet<string>(chosenTraits.Select(t => t.Code), StringComparer.OrdinalIgnoreCase);
            var def = ClassUnlocks.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
            if (def.Code != null && !IsClassUnlocked(def, owned))
            {
                if (Composers != null && Composers.ContainsKey("createcharacter"))
                    Composers["createcharacter"].GetDropDown("dropdown-classtitle")?.SetSelectedValue(selectedClassCode);
                return;
            }

            selectedClassCode = code;
        }

        /// <summary>
        /// Same rule as the class dropdown, except the random sentinel is always accepted.
        /// </summary>
        private void OnGearDropdownChanged(string code, bool selected)
        {
            if (!selected || string.IsNullOrEmpty(code)) return;

            if (string.Equals(code, RandomGearCode, StringComparison.OrdinalIgnoreCase))
            {
                selectedGearCode = RandomGearCode;
                return;
            }

            var owned = new HashSet<string>(chosenTraits.Select(t => t.Code), StringComparer.OrdinalIgnoreCase);
            var def = ClassUnlocks.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));
            if (def.Code != null && !IsClassUnlocked(def, owned))
            {
                if (Composers != null && Composers.ContainsKey("createcharacter"))
                    Composers["createcharacter"].GetDropDown("dropdown-startinggear")?.SetSelectedValue(selectedGearCode);
                return;
            }

            selectedGearCode = code;
        }

        private void OnLoadoutNameChanged(string text)
        {
            loadoutNameInput = text ?? "";
        }

        /// <summary>
        /// Saves the chosen trait codes with the current class and gear under the trimmed name,
        /// which replaces a loadout of the same name. A blank name does nothing.
        /// </summary>
        private bool OnSaveLoadoutClicked()
        {
            string name = (loadoutNameInput ?? "").Trim();
            if (string.IsNullOrEmpty(name)) return true;

            var entry = new TraitLoadout
            {
                Name = name,
                TraitCodes = chosenTraits.Select(t => t.Code).ToList(),
                ClassCode = selectedClassCode ?? "commoner",
                GearCode = selectedGearCode ?? RandomGearCode
            };

            LoadoutStore.Upsert(capi, entry);
            loadoutCache = null;
            selectedLoadoutName = name;
            ComposeGuis();
            return true;
        }

        /// <summary>
        /// Only records the chosen name. Loading waits for the Load button.
        /// </summary>
        private void OnLoadoutDropdownChanged(string code, bool selected)
        {
            capi.Logger.Notification($"[DynamicTraits] Dropdown changed, code='{code}', selected={selected}");
            if (!selected || string.IsNullOrEmpty(code)) return;
            selectedLoadoutName = code;
        }

        /// <summary>
        /// Prefers the dropdown's current value over the remembered name, then finds the loadout by
        /// name ignoring case. A missing or blank name does nothing.
        /// </summary>
        private bool OnLoadLoadoutClicked()
        {
            if (!Composers.ContainsKey("createcharacter")) return true;

            var dd = Composers["createcharacter"].GetDropDown("dropdown-loadout");
            string name = dd?.SelectedValue ?? selectedLoadoutName;
            if (string.IsNullOrWhiteSpace(name)) return true;

            var entry = GetLoadouts().FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null) return true;

            selectedLoadoutName = name;
            ApplyLoadout(entry);
            return true;
        }

        /// <summary>
        /// Returns every chosen trait, then re-adds the saved codes in order, with the same group,
        /// conflict and budget checks as a manual add. Codes that are unavailable or fail a check
        /// are skipped silently. Because the budget is recalculated after each add, an earlier
        /// trait can make a later one unaffordable.
        /// </summary>
        private void ApplyLoadout(TraitLoadout entry)
        {
            var traits = DynamicClassesModSystem.ReadTraitsClient(capi);
            foreach (var t in chosenTraits.ToList()) ReturnToAvailList(t, traits);
            chosenTraits.Clear();
            RecalculateRemainingPoints();

            foreach (var code in entry.TraitCodes ?? new List<string>())
            {
                var candidate =
                    availPos.FirstOrDefault(e => string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase)) ??
                    availNeg.FirstOrDefault(e => string.Equals(e.Code, code, StringComparison.OrdinalIgnoreCase));
                if (candidate == null) continue;

                if (WouldViolateGroupRules(candidate.Code)) continue;
                if (TraitConflictsWithChosen(candidate.Code)) continue;

                int effective = EffectivePointsForAdding(candidate);
                if (remainingPoints + effective < 0) continue;

                // The entry is moved only if it was still in one of the available lists, so a code
                // saved twice is added once.
                if (availPos.Remove(candidate) || availNeg.Remove(candidate))
                {
                    chosenTraits.Add(candidate);
                    RecalculateRemainingPoints();
                }
            }

            selChosen = -1;
            selAvailPos = -1;
            selAvailNeg = -1;
            selectedAvailPosCode = null;
            selectedAvailNegCode = null;

            // Class and gear are taken from the loadout without checking unlocks. The ComposeGuis
            // call below resets them to commoner or random if the restored traits don't unlock
            // them.
            if (!string.IsNullOrWhiteSpace(entry.ClassCode)) selectedClassCode = entry.ClassCode;
            if (!string.IsNullOrWhiteSpace(entry.GearCode)) selectedGearCode = entry.GearCode;

            RecalculateRemainingPoints();
            ResortAvailLists();
            ComposeGuis();
        }

        /// <summary>
        /// Pushes the selected class onto the player entity through modSys.setCharacterClass.
        /// Exceptions are swallowed, so confirming still completes if the call fails.
        /// </summary>
        private void ApplySelectedClassToVanilla()
        {
            if (modSys == null) return;
            if (string.IsNullOrEmpty(selectedClassCode)) return;

            try
            {
                var set = modSys.GetType().GetMethod("setCharacterClass",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (set != null)
                    set.Invoke(modSys, new object[] { capi.World.Player.Entity, selectedClassCode, true });
            }
            catch { }
        }
        /// <summary>
        /// Layout constants. S and Si multiply by UIScale, for example S(20) = 30 and Si(25) =
        /// Round(37.5) = 38 by banker's rounding. Many positions, such as panel coordinates and
        /// button offsets, are used as given without S.
        /// </summary>
        private static class TraitUI
        {
            public static double S(double v) => v * UIScale;
            public static int Si(double v) => (int)Math.Round(v * UIScale);
            public static float UIScale = 1.5f;

            /// <summary>
            /// Icon size in unscaled units. It also sets the minimum row height to 46 through
            /// TraitListItem.RenderHeight.
            /// </summary>
            public static double IconSize = 40.0;
            public static double IconTextPad = 8.0;

            public static int BaseDlgHeight = 513;
            public static int BaseDialogWidth = 757;
            public static int BaseBackgroundWidth = 717;
            public static int BaseTitleExtraHeight = 40;

            public static int BaseLeftColWidth = 204;
            public static int BaseInsetWidth = 265;
            public static int BaseRightColWidth = 54;

            public static int ColorIconSize = 22;

            public static float ListFontSize = 12f;

            public static int AddButtonX = 365;
            public static int AddButtonY = 700;
            public static int RemoveButtonX = 335;
            public static int RemoveButtonY = 700;
            public static string AddButtonText = "+";
            public static string RemoveButtonText = "-";
            public static string AddLabelText = "";
            public static int AddLabelX = 550, AddLabelY = 430;
            public static string RemoveLabelText = "";
            public static int RemoveLabelX = 530, RemoveLabelY = 430;

            public static int TabYOffset = -20;

            public static int HeaderPosTraitsX = 335;
            public static int HeaderNegTraitsX = 710;
            public static int HeaderYAdjust = 0;

            public static int PosPanelX = 335;
            public static int NegPanelX = 710;
            public static int PanelsYExtra = 22;
            public static int PanelWidth = 350;
            public static int PanelHeight = 300;

            public static int ChosenPanelX = 335;
            public static int ChosenPanelWidth = 722;
            public static int ChosenPanelHeight = 170;
            public static int ChosenPanelTopGap = 26;
            public static int ChosenHeaderX = 335, ChosenHeaderYAdjust = -22;

            public static int DescPanelWidth = 480;
            public static int DescPanelHeight = 130;
            public static int DescPanelTopGap = 8;

            public static int InsetBorderThickness = 2;
            public static float InsetShade = 0.7f;
            public static double ListInnerPad = 2.0;
            public static int ListScrollbarWidth = 10;

            public static int RemLabelX = 950;
            public static int RemLabelYAdjust = 682;
            public static int RemLabelWidth = 180, RemLabelHeight = 24;

            public static int BtnConfirmRightOffset = 0;
            public static int BtnRemoveRightOffset = -90;
            public static int BtnAddRightOffset = -180;
            public static int BtnBottomOffset = 25;
            public static int BtnPadX = 12, BtnPadY = 6;

            public static CairoFont HeaderFont = CairoFont.WhiteSmallText();
            public static CairoFont RemainingFont = CairoFont.WhiteSmallText();
            public static CairoFont DescFont = CairoFont.WhiteDetailText();
            public static CairoFont ItemTitleFont = CairoFont.WhiteSmallText();
            public static CairoFont ItemPtsFontPos = CairoFont.WhiteSmallText().Clone().WithColor(new double[] { 0.3, 1, 0.3, 1 });
            public static CairoFont ItemPtsFontNeg = CairoFont.WhiteSmallText().Clone().WithColor(new double[] { 1, 0.3, 0.3, 1 });
            public static double ItemRowHeight = 26.0;
        }
        /// <summary>
        /// Compared by reference in Remove, Contains and IndexOf, since no equality override is
        /// declared. The same instance must move between lists rather than a copy.
        /// </summary>
        private class TraitEntry
        {
            public string Code = "", Title = "", Description = "";
            public int Points;
        }

        /// <summary>
        /// Per-row trait codes for each panel, with null for group headers, rebuilt by
        /// BuildItemsFor. Click handlers map a flat-list index to a code through these.
        /// </summary>
        private List<string> posRenderOrder = new List<string>();
        private List<string> negRenderOrder = new List<string>();
    }
}
