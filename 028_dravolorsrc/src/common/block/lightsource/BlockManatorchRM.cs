/*
 * Defines a mana torch that attaches to the ground or a side. Its tooltip lists the burn time or
 * the need to be lit, plus the ritual tiers it fuels, and its map color depends on the colorblind
 * setting. OnLoaded reads optional attachment areas from the block attributes and turns them into
 * integer boxes per face.
 */
using System.Collections.Generic;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

using dravolor.src.system;

namespace dravolor.src.common.block.lightsource
{
    public class BlockManatorchRM : BlockGroundAndSideAttachable
	{
		Dictionary<string, Cuboidi> attachmentAreas;

		public BlockManatorchRM() : base()
		{

		}

		public override void OnLoaded(ICoreAPI api)
		{
			base.OnLoaded(api);

			HeldPriorityInteract = true;

			// Each cube is rotated about (8, 8, 8), the centre on the 16-unit block grid, before
			// conversion. Without attributes the dictionary stays null.
			var areas = Attributes?["attachmentAreas"].AsObject<Dictionary<string, RotatableCube>>();
			if (areas != null)
			{
				attachmentAreas = new Dictionary<string, Cuboidi>();

				foreach (var face in areas)
				{
					face.Value.Origin.Set(8, 8, 8);
					attachmentAreas[face.Key] = face.Value.RotatedCopy().ConvertToCuboidi();
				}
			}
		}

		public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
		{
			// Uses the third code part: a match on "lit" shows burn hours from transientProps, and
			// anything else shows the needs-to-be-lit line.
			string intensity = inSlot.Itemstack.Collectible.FirstCodePart(2);

			if (Attributes != null && intensity.Contains("lit"))
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manatorch-burnsfor", Attributes["transientProps"]["inGameHours"].AsFloat()));
				dsc.AppendLine(" ");
			}
			else
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manatorch-needstobelit"));
				dsc.AppendLine(" ");
			}

			// Light, neutral and dark variants share the tier 2 line.
			if (inSlot.Itemstack.Collectible.Code.Path.Contains("-light-") || inSlot.Itemstack.Collectible.Code.Path.Contains("-neutral-") || inSlot.Itemstack.Collectible.Code.Path.Contains("-dark-"))
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manatorch-usedasfuelfortier2rituals"));
				dsc.AppendLine(" ");
			}

			// Rustic torches get both the tier 1 fuel line and the catalyst line.
			if (inSlot.Itemstack.Collectible.Code.Path.Contains("-rustic-"))
			{
				dsc.AppendLine(Lang.Get("dravolor:tooltip-block-manatorch-usedasfuelfortier1rituals"));
				dsc.AppendLine(" ");
			}

			if (inSlot.Itemstack.Collectible.Code.Path.Contains("-rustic-"))
			{
				dsc.AppendLine(Lang.Get("dravolor:collectibleinfo-catalyst"));
				dsc.AppendLine(" ");
			}

			base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
		}

		public override int GetColor(ICoreClientAPI capi, BlockPos pos)
		{
			int color = 34559;

			if (DravoLor.config.COLORBLIND_MODE)
			{
				color = 24831;
			}

			return color;
		}

		public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
		{
			// Returning null suppresses the held idle animation while startfire plays.
			if (forEntity.AnimManager.IsAnimationActive("startfire"))
			{
				return null;
			}

			return base.GetHeldTpIdleAnimation(activeHotbarSlot, forEntity, hand);
		}

	}
}
