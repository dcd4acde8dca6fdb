/*
 * Hooks a postfix onto the non-public instance method SpinInput of a block entity type that is
 * handed in at runtime. After each call, the postfix reads the entity from the MountedBy field
 * and, on the server only, gives that player spinning-wheel XP. If the player also holds the
 * FibercraftMaster ability, it rolls for one extra copy of whatever is in the output slot. All
 * member access goes through reflection, so the wheel type needs no compile-time reference.
 */
using HarmonyLib;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace XSkillsTailoring
{
	public static class SpinningWheelPatch
	{
		public static void Apply(Harmony harmony, Type blockEntityType)
		{
			var target = blockEntityType.GetMethod("SpinInput", 
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			
			// If SpinInput cannot be found, nothing is patched and spinning gives no XP.
			if (target == null) return;

			var spinPostfix = typeof(SpinningWheelPatch).GetMethod("SpinInputPostfix",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			
			harmony.Patch(target, postfix: new HarmonyMethod(spinPostfix));
		}

		// Grants XP after each spin step — only for the player actively spinning
		private static void SpinInputPostfix(object __instance)
		{
			var type = __instance.GetType();
			var mountedByField = type.GetField("MountedBy",
				System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			var entityAgent = mountedByField?.GetValue(__instance) as EntityAgent;
			// A null mount, entity or API also compares unequal to Server, so client-side calls
			// and unmounted wheels return here.
			if (entityAgent?.Api?.Side != EnumAppSide.Server) return;
			var player = (entityAgent as EntityPlayer)?.Player;
			if (player == null) return;

			XLib.XLeveling.PlayerSkill playerSkill = TailoringXp.GetSkill(player);
			if (playerSkill == null) return;

			playerSkill.AddExperience(TailoringXp.SpinningWheel, true);
			entityAgent.Api.Logger.Debug("[XSkillsTailoring] Spinning wheel XP: +{0} to {1}",
				TailoringXp.SpinningWheel, player.PlayerName);

			// FibercraftMaster roll
			Tailoring skill = XSkillsTailoringModSystem.Tailoring;
			// FibercraftMasterId is -1 when the spinningwheel mod was not enabled while the skill
			// was being built.
			if (skill == null || skill.FibercraftMasterId < 0) return;

			XLib.XLeveling.PlayerAbility ability = playerSkill[skill.FibercraftMasterId];
			if (ability == null || ability.Tier <= 0) return;

			double roll = entityAgent.World.Rand.NextDouble();
			float chance = (float)ability.SkillDependentFValue(0);

			// NextDouble gives a value in [0, 1), so a chance of 0.1 succeeds whenever the roll is
			// below 0.1, about one spin in ten.
			if (roll < chance)
			{
				var outputSlotProp = type.GetProperty("OutputSlot",
					System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
				if (outputSlotProp == null) return; 

				var outputSlot = outputSlotProp.GetValue(__instance) as ItemSlot;

				if (outputSlot?.Itemstack != null)
				{
					// Only a one-item copy is given out, and the output slot itself is left
					// untouched. If the player's inventory cannot take the copy, it is dropped at
					// the player's position.
					ItemStack copy = outputSlot.Itemstack.Clone();
					copy.StackSize = 1;
					if (!player.InventoryManager.TryGiveItemstack(copy))
						entityAgent.World.SpawnItemEntity(copy, player.Entity.Pos.XYZ);

					entityAgent.Api.Logger.Debug("[XSkillsTailoring] FibercraftMaster (spinning wheel) triggered (roll {0:F3} < chance {1:F3}) for {2}",
						roll, chance, player.PlayerName);
				}
			}
			else
			{
				entityAgent.Api.Logger.Debug("[XSkillsTailoring] FibercraftMaster (spinning wheel) missed (roll {0:F3} >= chance {1:F3}) for {2}",
					roll, chance, player.PlayerName);
			}
		}
	}
}
