/*
 * Adds extra sections to an item's handbook page. Companion vessels get a list of links to their
 * appearance variants and nothing else. Any other item is matched to a tablet item by name, and if
 * one exists, a "Created by" heading and localized text naming that tablet are added. Items with
 * no code, or that match neither case, get no extra section.
 */
using dravolor.src.common.entity.companion;
using dravolor.src.system.enums.companions;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace dravolor.src.common.collectiblebehavior
{
	public class CollectibleBehaviorHandbookExtraInfoRM : CollectibleBehavior, ICustomHandbookPageContent
	{
		public static string NAME { get; } = "CollectibleBehaviorHandbookExtraInfoRM";
		public CollectibleBehaviorHandbookExtraInfoRM(CollectibleObject collObj) : base(collObj)
		{
		}
		public void OnHandbookPageComposed(List<RichTextComponentBase> components, ItemSlot inSlot, ICoreClientAPI capi, ItemStack[] allStacks, ActionConsumable<string> openDetailPageFor)
		{
			ItemStack stack = inSlot?.Itemstack;
			if (stack?.Collectible?.Code == null)
			{
				return;
			}
			ECompanionFormRM companionForm = CompanionManagerRM.GetCompanionFormFromVessel(stack);
			// A vessel returns here, so a vessel never also gets the tablet section.
			if (companionForm != ECompanionFormRM.None)
			{
				AddCompanionVesselVariantInfo(components, stack, capi, companionForm);
				return;
			}
			if (!TryGetRelatedTablet(stack, capi, out string tabletPageCode, out ItemStack tabletStack))
			{
				return;
			}
			components.Add(new ClearFloatTextComponent(capi, 14));
			bool first = false;
			CollectibleBehaviorHandbookTextAndExtraInfo.AddHeading(
					components,
					capi,
					Lang.Get("game:Created by"),
					ref first
			);
			// The tablet's class name, code and display name are passed as format arguments to the
			// localized text.
			var text =
			Lang.Get(
				"dravolor:handbook-createdbythaumicfoundryusingaspecifictablet-text",
				tabletStack.Class.Name(),
				tabletStack.Collectible.Code,
				tabletStack.GetName()
			);
			var richText = VtmlUtil.Richtextify(
				capi,
				text,
				CairoFont.WhiteSmallText()
			);
			components.AddRange(richText);
		}
		private bool TryGetRelatedTablet(
		ItemStack stack,
		ICoreClientAPI capi,
		out string tabletPageCode,
		out ItemStack tabletStack)
		{
			tabletPageCode = null;
			tabletStack = null;
			if (stack?.Collectible == null || stack.Collectible.Code == null)
			{
				return false;
			}
			// Hyphens are removed from the item path and each prefix is tried in order; the first
			// that names an existing dravolor item wins. For a path a-b-c, the first
			// candidate is tooltabletflint-abc, then tooltabletenchantedstone-abc, and so on.
			string vesselPath = stack.Collectible.Code.Path.Replace("-", string.Empty);
			string[] tabletPrefixes =
			{
				"tooltabletflint-",
				"tooltabletenchantedstone-",
				"tooltabletastralith-",
				"tooltabletnetherite-",
				"tooltableteldrathium-"
			};
			foreach (string prefix in tabletPrefixes)
			{
				string candidateCode = prefix + vesselPath;

				Item tabletItem = capi.World.GetItem(
					new AssetLocation("dravolor", candidateCode)
				);

				if (tabletItem != null)
				{
					tabletPageCode = candidateCode;
					tabletStack = new ItemStack(tabletItem, 1);

					return true;
				}
			}
			return false;
		}
		private void AddCompanionVesselVariantInfo(
			List<RichTextComponentBase> components,
			ItemStack stack,
			ICoreClientAPI capi,
			ECompanionFormRM companionForm
		)
		{
			var variants = CompanionManagerRM.GetCompanionVariantItems(companionForm);
			if (variants.Count == 0)
			{
				return;
			}
			var itemLinks = new List<string>();
			foreach (var variant in variants)
			{
				// Each key is resolved as an item first and then as a block; keys that resolve to
				// neither are skipped.
				var assetLocation = new AssetLocation(variant.Key);
				CollectibleObject resolvedCollectible = capi.World.GetItem(assetLocation);
				if (resolvedCollectible == null)
				{
					resolvedCollectible = capi.World.GetBlock(assetLocation);
				}
				if (resolvedCollectible == null)
				{
					continue;
				}
				var itemStack = new ItemStack(resolvedCollectible, 1);
				string domainPrefix = "";
				if (!resolvedCollectible.Code.Domain.Equals("game"))
				{
					domainPrefix = resolvedCollectible.Code.Domain + ":";
				}
				string hrefType = resolvedCollectible is Block ? "block" : "item";
				itemLinks.Add(
					$"<a href=\"handbook://{hrefType}-{domainPrefix}{resolvedCollectible.Code.Path}\">{itemStack.GetName()}</a>"
				);
			}
			// If no key resolved, neither the heading nor the text is added.
			if (itemLinks.Count == 0)
			{
				return;
			}
			components.Add(new ClearFloatTextComponent(capi, 14));
			bool first = false;
			CollectibleBehaviorHandbookTextAndExtraInfo.AddHeading(
				components,
				capi,
				Lang.Get("Companion Variants"),
				ref first
			);
			string text = "Vessel appearance modifiers: " + string.Join(", ", itemLinks) + ".";
			components.AddRange(
				VtmlUtil.Richtextify(capi, text, CairoFont.WhiteSmallText())
			);
		}
	}
}
