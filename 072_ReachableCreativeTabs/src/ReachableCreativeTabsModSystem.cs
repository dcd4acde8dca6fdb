/*
 * Splits the creative inventory's right-hand tab column into pages of 16 and adds "<<" and ">>"
 * navigation tabs. A postfix on AddVerticalTabs replaces the element's tab array with the current
 * page and remembers which dialog owns the element. A prefix on SetValue intercepts clicks on the
 * navigation tabs: it shifts the page and recomposes the dialog. It also remaps silent selections
 * to positions within the page. A transpiler rewrites the dialog's click handler so that its fixed
 * offset of 16 includes the page start. That keeps clicked page positions pointing at the right
 * logical tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace ReachableCreativeTabs;

internal static class CreativeTabPaging
{
	private const int VanillaLeftTabCount = 16;
	private const int RightPageSize = 16;
	/// <summary>
	/// Real tabs are treated as having DataInt &gt;= 0, so these negative sentinels let the
	/// navigation tabs be told apart from them.
	/// </summary>
	private const int PreviousPageDataInt = -620001;
	private const int NextPageDataInt = -620002;
	private const double MinEstimatedTabWidth = 126;
	private const double MaxEstimatedTabWidth = 260;

	/// <summary>
	/// Each reflection handle may be null when the target is not found, and every use is
	/// null-guarded so paging quietly turns off.
	/// </summary>
	private static readonly FieldInfo? VerticalTabsField = AccessTools.Field(typeof(GuiElementVerticalTabs), "tabs");
	private static readonly FieldInfo? DisplayClassDialogField = FindField(
		"Vintagestory.Client.NoObf.GuiDialogInventory+<>c__DisplayClass16_0",
		"<>4__this");
	private static readonly FieldInfo? CurrentTabIndexField = FindField(
		"Vintagestory.Client.NoObf.GuiDialogInventory",
		"currentTabIndex");
	private static readonly MethodInfo? ComposeGuiMethod = FindMethod(
		"Vintagestory.Client.NoObf.GuiDialogInventory",
		"ComposeGui",
		typeof(bool));
	/// <summary>
	/// Weak tables tie paging state to the lifetime of the dialog or element without keeping either
	/// alive.
	/// </summary>
	private static readonly ConditionalWeakTable<object, DialogPagingState> DialogStates = new();
	private static readonly ConditionalWeakTable<GuiElementVerticalTabs, TabElementState> TabElementStates = new();

	public static void PageRightTabs(GuiComposer composer, GuiTab[] tabs, Action<int, GuiTab> onTabClicked, string key)
	{
		if (key != "verticalTabsR" || tabs.Length <= VanillaLeftTabCount || VerticalTabsField == null)
		{
			return;
		}

		// The click delegate's target object holds the dialog in this field, which is how a tab
		// element is linked back to its owning dialog.
		object? dialog = DisplayClassDialogField?.GetValue(onTabClicked.Target);
		if (dialog == null)
		{
			return;
		}

		GuiElementVerticalTabs? tabElement = composer.GetVerticalTab(key);
		if (tabElement == null)
		{
			return;
		}

		DialogPagingState state = DialogStates.GetValue(dialog, static _ => new DialogPagingState());
		state.RightTabCount = tabs.Length;
		// The page follows the currently selected tab until the user pages by hand, after which
		// recompositions keep the user's chosen page.
		if (!state.UserSelectedPage)
		{
			state.RightPageStart = GetPageStartForCurrentTab(dialog, tabs);
		}

		state.RightPageStart = ClampPageStart(state.RightPageStart, tabs.Length);
		GuiTab[] page = BuildRightPage(tabs, state.RightPageStart);
		WidenRightTabBounds(tabElement, page);
		VerticalTabsField.SetValue(tabElement, page);
		// ConditionalWeakTable.Add throws if the key already exists, so a recomposed element is
		// removed first and then registered again.
		TabElementStates.Remove(tabElement);
		TabElementStates.Add(tabElement, new TabElementState(dialog, tabs.Length));
	}

	/// <summary>
	/// As a Harmony prefix, returning true lets the original SetValue run, possibly with a remapped
	/// index, and returning false skips it.
	/// </summary>
	public static bool BeforeSetValue(GuiElementVerticalTabs __instance, ref int index, bool triggerHandler)
	{
		if (VerticalTabsField?.GetValue(__instance) is not GuiTab[] tabs || index < 0 || index >= tabs.Length)
		{
			return TryMapSilentSelection(__instance, ref index, triggerHandler);
		}

		int dataInt = tabs[index].DataInt;
		if (dataInt != PreviousPageDataInt && dataInt != NextPageDataInt)
		{
			// A normal tab clicked with the handler runs unchanged. A silent selection on a
			// tracked element only proceeds if its index maps onto the current page.
			return triggerHandler || !TabElementStates.TryGetValue(__instance, out _) || TryMapSilentSelection(__instance, ref index, triggerHandler);
		}

		if (!triggerHandler)
		{
			return TryMapSilentSelection(__instance, ref index, triggerHandler);
		}

		if (!TabElementStates.TryGetValue(__instance, out TabElementState state))
		{
			return false;
		}

		DialogPagingState pagingState = DialogStates.GetValue(state.Dialog, static _ => new DialogPagingState());
		pagingState.RightTabCount = state.RightTabCount;
		pagingState.UserSelectedPage = true;
		// With 40 tabs on page start 16, ">>" gives 32 and "<<" gives 0. ClampPageStart keeps the
		// result in range.
		int delta = dataInt == PreviousPageDataInt ? -RightPageSize : RightPageSize;
		pagingState.RightPageStart = ClampPageStart(pagingState.RightPageStart + delta, state.RightTabCount);
		// The dialog is rebuilt, which runs the AddVerticalTabs postfix again with the new
		// RightPageStart.
		ComposeGuiMethod?.Invoke(state.Dialog, [false]);
		return false;
	}

	/// <summary>
	/// Replaces the constant 16 in the right-tab click handler. For page start 32, a click maps
	/// from base 48 instead of 16.
	/// </summary>
	public static int RightBaseOffset(object displayClass)
	{
		object? dialog = DisplayClassDialogField?.GetValue(displayClass);
		return dialog != null && DialogStates.TryGetValue(dialog, out DialogPagingState state)
			? VanillaLeftTabCount + state.RightPageStart
			: VanillaLeftTabCount;
	}

	private static GuiTab[] BuildRightPage(GuiTab[] rightTabs, int pageStart)
	{
		// Two extra slots leave room for both navigation tabs.
		List<GuiTab> page = new(RightPageSize + 2);
		int pageEnd = Math.Min(pageStart + RightPageSize, rightTabs.Length);
		for (int i = pageStart; i < pageEnd; i++)
		{
			page.Add(rightTabs[i]);
		}

		if (pageStart > 0)
		{
			page.Add(CreateNavigationTab("<<", PreviousPageDataInt));
		}
		if (pageEnd < rightTabs.Length)
		{
			page.Add(CreateNavigationTab(">>", NextPageDataInt));
		}

		return [.. page];
	}

	private static bool TryMapSilentSelection(GuiElementVerticalTabs element, ref int index, bool triggerHandler)
	{
		if (triggerHandler || !TabElementStates.TryGetValue(element, out TabElementState state))
		{
			return false;
		}

		DialogPagingState pagingState = DialogStates.GetValue(state.Dialog, static _ => new DialogPagingState());
		// Example: page start 16 and an incoming index of 20 give position 4 on the displayed
		// page. The result must land on a real tab of the page, not a navigation tab.
		int logicalLeftIndex = index - pagingState.RightPageStart;
		if (logicalLeftIndex is < 0 or >= VanillaLeftTabCount)
		{
			return false;
		}

		if (VerticalTabsField?.GetValue(element) is not GuiTab[] tabs || logicalLeftIndex >= tabs.Length || tabs[logicalLeftIndex].DataInt < 0)
		{
			return false;
		}

		index = logicalLeftIndex;
		return true;
	}

	private static void WidenRightTabBounds(GuiElementVerticalTabs element, GuiTab[] tabs)
	{
		int longestTabName = tabs
			.Where(tab => tab.DataInt >= 0 && !string.IsNullOrEmpty(tab.Name))
			.Select(tab => tab.Name.Length)
			.DefaultIfEmpty()
			.Max();
		// Zero means no real tab had a name, so the width stays as it is.
		if (longestTabName <= 0)
		{
			return;
		}

		// Example: a 14-character name gives 20 + 119 = 139. A 30-character name gives 275, which
		// is clamped to 260. The width only ever grows.
		double estimatedWidth = Math.Clamp(20 + longestTabName * 8.5, MinEstimatedTabWidth, MaxEstimatedTabWidth);
		if (estimatedWidth <= element.Bounds.fixedWidth)
		{
			return;
		}

		element.Bounds.fixedWidth = estimatedWidth;
		element.Bounds.MarkDirtyRecursive();
	}

	private static GuiTab CreateNavigationTab(string name, int dataInt)
	{
		return new GuiTab
		{
			Name = name,
			DataInt = dataInt,
			PaddingTop = 5,
			Active = false
		};
	}

	private static int GetPageStartForCurrentTab(object dialog, GuiTab[] rightTabs)
	{
		object? currentTab = CurrentTabIndexField?.GetValue(dialog);
		if (currentTab is not int currentTabIndex)
		{
			return 0;
		}

		// The page start is rounded down to a multiple of 16. Example: the current tab at position
		// 37 gives page start 32. An unknown current tab falls back to the first page.
		int index = Array.FindIndex(rightTabs, tab => tab.DataInt == currentTabIndex);
		return index < 0 ? 0 : ClampPageStart(index / RightPageSize * RightPageSize, rightTabs.Length);
	}

	private static int ClampPageStart(int pageStart, int rightTabCount)
	{
		if (rightTabCount <= RightPageSize)
		{
			return 0;
		}

		// This is the start of the last non-empty page. With 40 tabs it is 39 / 16 * 16 = 32, and
		// with 32 tabs it is 16.
		int maxPageStart = (rightTabCount - 1) / RightPageSize * RightPageSize;
		return Math.Clamp(pageStart, 0, maxPageStart);
	}

	private static FieldInfo? FindField(string typeName, string fieldName)
	{
		Type? type = FindType(typeName);
		return type == null ? null : AccessTools.Field(type, fieldName);
	}

	private static MethodInfo? FindMethod(string typeName, string methodName, params Type[] parameters)
	{
		Type? type = FindType(typeName);
		return type == null ? null : AccessTools.Method(type, methodName, parameters);
	}

	internal static Type? FindType(string fullName)
	{
		Type? type = AccessTools.TypeByName(fullName);
		// Nested types can be named with either '+' or '/', so the other separator is tried when
		// the first lookup fails.
		return type ?? AccessTools.TypeByName(fullName.Contains('+')
			? fullName.Replace('+', '/')
			: fullName.Replace('/', '+'));
	}

	private sealed class DialogPagingState
	{
		public int RightPageStart;
		public int RightTabCount;
		public bool UserSelectedPage;
	}

	private sealed record TabElementState(object Dialog, int RightTabCount);
}

[HarmonyPatch(typeof(GuiComposerHelpers), nameof(GuiComposerHelpers.AddVerticalTabs))]
internal static class AddVerticalTabsPatch
{
	private static void Postfix(GuiComposer composer, GuiTab[] tabs, Action<int, GuiTab> onTabClicked, string key)
	{
		CreativeTabPaging.PageRightTabs(composer, tabs, onTabClicked, key);
	}
}

[HarmonyPatch(typeof(GuiElementVerticalTabs), nameof(GuiElementVerticalTabs.SetValue), [typeof(int)])]
internal static class VerticalTabsSetValuePatch
{
	/// <summary>
	/// The parameter is not passed by ref, so no remapping reaches the original here. With
	/// triggerHandler true, remapping is never attempted anyway.
	/// </summary>
	private static bool Prefix(GuiElementVerticalTabs __instance, int index)
	{
		return CreativeTabPaging.BeforeSetValue(__instance, ref index, true);
	}
}

[HarmonyPatch(typeof(GuiElementVerticalTabs), nameof(GuiElementVerticalTabs.SetValue), [typeof(int), typeof(bool)])]
internal static class VerticalTabsSetValueWithTriggerPatch
{
	private static bool Prefix(GuiElementVerticalTabs __instance, ref int index, bool triggerHandler)
	{
		return CreativeTabPaging.BeforeSetValue(__instance, ref index, triggerHandler);
	}
}

[HarmonyPatch]
internal static class RightVerticalTabsHandlerPatch
{
	/// <summary>
	/// Returning null makes Harmony skip this patch when the handler type or method is not found.
	/// </summary>
	private static MethodBase? TargetMethod()
	{
		Type? displayClass = CreativeTabPaging.FindType("Vintagestory.Client.NoObf.GuiDialogInventory+<>c__DisplayClass16_0");
		return displayClass == null
			? null
			: AccessTools.Method(displayClass, "<ComposeCreativeInvDialog>b__0");
	}

	private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
	{
		MethodInfo? replacement = AccessTools.Method(typeof(CreativeTabPaging), nameof(CreativeTabPaging.RightBaseOffset));
		foreach (CodeInstruction instruction in instructions)
		{
			// Each short-form load of 16 is replaced with a call to RightBaseOffset. It takes the
			// handler's own instance, loaded by ldarg.0, so the offset comes from that dialog's
			// paging state.
			if (instruction.opcode == OpCodes.Ldc_I4_S && instruction.operand is sbyte offset && offset == 16)
			{
				yield return new CodeInstruction(OpCodes.Ldarg_0);
				yield return new CodeInstruction(OpCodes.Call, replacement);
				continue;
			}

			yield return instruction;
		}
	}
}

public sealed class ReachableCreativeTabsModSystem : ModSystem
{
	private Harmony? harmony;

	public override bool ShouldLoad(EnumAppSide forSide)
	{
		// Only the client needs the patches, because the tabs are purely GUI.
		return forSide == EnumAppSide.Client;
	}

	public override void StartClientSide(ICoreClientAPI api)
	{
		harmony = new Harmony("velrinex.reachablecreativetabs");
		harmony.PatchAll(Assembly.GetExecutingAssembly());
		api.Logger.Notification("[ReachableCreativeTabs] Creative tab paging patch loaded.");
	}

	public override void Dispose()
	{
		// The same Harmony id as in StartClientSide, so only this mod's patches are removed.
		harmony?.UnpatchAll("velrinex.reachablecreativetabs");
		harmony = null;
	}
}
