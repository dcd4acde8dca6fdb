/*
 * Applies every Harmony-attributed patch in this assembly under one id. A static flag limits this
 * to once per process, however many times it is called.
 */
using HarmonyLib;
using System.Reflection;

namespace TemporalCall
{
    public static class TemporalCallHarmonyBootstrap
    {
        private static bool _isPatched;

        public static void EnsurePatched()
        {
            if (_isPatched) return;

            var harmony = new Harmony("lansatia.temporalcall");
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            _isPatched = true;
        }
    }
}
