/*
 * Applies all Harmony patches in the executing assembly when the mod starts and removes them under
 * the same id on dispose; its constants give the attacker key prefix and timer length.
 */
using HarmonyLib;
using System.Reflection;
using Vintagestory.API.Common;

namespace cooperativecombatrework
{
    public class CooperativeCombatSystem : ModSystem
    {
        public const string ActivityId = "cc-";
        /// <summary>
        /// Milliseconds, passed as the duration to SetActivityRunning.
        /// </summary>
        public const int InvulTime = 500;

        private const string HarmonyId = "cooperativecombatrework";
        private Harmony harmony;

        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            harmony = new Harmony(HarmonyId);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }

        public override void Dispose()
        {
            harmony?.UnpatchAll(HarmonyId);
            harmony = null;
            base.Dispose();
        }
    }
}
