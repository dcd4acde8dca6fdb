/*
 * Holds static state that every part of the partial RMHelpers class shares, with no instance
 * needed.
 */
using System.Collections.Generic;
using dravolor.src.system.effects;

namespace dravolor.src.system
{
    public partial class RMHelpers
    {
        /// <summary>
        /// Keys match case-sensitively under the default string comparer.
        /// </summary>
        static Dictionary<string, float> dic = new();
        /// <summary>
        /// Created once when the type initializes, then shared by all callers.
        /// </summary>
        private static readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();
    }
}
