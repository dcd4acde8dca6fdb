/*
 * Lowers the durability cost of wool-mod needles for players who have the Needlewise ability. It
 * does this with a prefix on CollectibleObject.DamageItem that rewrites the ref amount before the
 * original method uses it.
 */
using HarmonyLib;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace XSkillsTailoring
{
	public static class WoolNeedleDurabilityPatch
	{
		[HarmonyPrefix]
		public static void Apply(Harmony harmony, ICoreAPI api)
		{
			var target  = typeof(CollectibleObject).GetMethod("DamageItem");
			var patchMethod = typeof(WoolNeedleDurabilityPatch).GetMethod(nameof(Prefix));
			harmony.Patch(target, prefix: new HarmonyMethod(patchMethod));
		}

		public static void Prefix(IWorldAccessor world, Entity byEntity, ItemSlot itemSlot, ref int amount)
		{
			if (byEntity?.Api?.Side != EnumAppSide.Server) return;

			// A missing stack, item or code falls back to an empty string, which never passes the
			// needle check.
			string domain = itemSlot?.Itemstack?.Collectible?.Code?.Domain ?? "";
			string code = itemSlot?.Itemstack?.Collectible?.Code?.Path ?? "";
			if (!TailoringXp.IsWoolNeedle(domain, code)) return;

			Tailoring skill = XSkillsTailoringModSystem.Tailoring;
			if (skill == null || skill.NeedlewiseId < 0) return;

			var player = (byEntity as EntityPlayer)?.Player;
			if (player == null) return;

			XLib.XLeveling.PlayerSkill playerSkill = TailoringXp.GetSkill(player);
			if (playerSkill == null) return;

			XLib.XLeveling.PlayerAbility needlewise = playerSkill[skill.NeedlewiseId];
			if (needlewise == null || needlewise.Tier <= 0) return;

			float chance = needlewise.FValue(0);
			// The result is truncated toward zero but never falls below 1. With chance 0.3, an
			// amount of 10 becomes (int)7.0 = 7. With chance 0.5, an amount of 1 becomes (int)0.5
			// = 0, which is then raised to 1.
			int reduced = Math.Max(1, (int)(amount * (1f - chance)));

			byEntity.Api.Logger.Debug("[XSkillsTailoring] Needlewise (wool kneedle): durability {0} -> {1} for {2}",
				amount, reduced, player.PlayerName);

			amount = reduced;
		}
	}
}
