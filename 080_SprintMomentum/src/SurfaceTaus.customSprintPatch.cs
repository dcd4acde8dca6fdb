/*
 * Changes the easing of walk and sprint animations for player entities on the client by editing
 * the animation metadata just before AnimationManager starts the animation.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace SprintMomentum
{

  [HarmonyPatch(typeof(AnimationManager), "StartAnimation", new Type[] { typeof(AnimationMetaData) })]
  public static class WalkSprintEaseOverridePatch
  {
    // Read by reflection; if the field is not found, this stays null and the prefix returns
    // without changing anything.
    static readonly FieldInfo EntityField = AccessTools.Field(typeof(AnimationManager), "entity");

    static void Prefix(object __instance, AnimationMetaData animdata)
    {
      if (animdata == null) return;

      // read-only probe of the animation code/name
      string code = animdata.Animation ?? animdata.Code;   // either may be null; I handle both

      if (code == null) return;
      if (!code.Equals("walk", StringComparison.OrdinalIgnoreCase)
      && !code.Equals("sprint", StringComparison.OrdinalIgnoreCase)) return;

      var ent = EntityField?.GetValue(__instance) as Entity;
      if (!(ent is EntityPlayer)) return;

      // apply only on CLIENT
      if (ent.World == null || ent.World.Side != EnumAppSide.Client) return;

      // Both values are written into the passed metadata object itself, before StartAnimation
      // reads it.
      animdata.EaseInSpeed = .5f;
      animdata.EaseOutSpeed = 3f;
    }
  }
}
