// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Client
{
    /// <summary>The client's perception effects by code; a triggered effect runs at the given intensity.</summary>
    public class PerceptionEffects
    {
        public Dictionary<string, PerceptionEffect> RegisteredEffects { get; } = new Dictionary<string, PerceptionEffect>();

        public void RegisterPerceptionEffect(PerceptionEffect effect, string code)
        {
            effect.Code = code;
            effect.PerceptionEffectId = RegisteredEffects.Count + 1;
            RegisteredEffects[code] = effect;
        }

        /// <summary>Runs the effect of that code at the intensity; on = false stops it (intensity 0).</summary>
        public void TriggerEffect(string effectCode, float intensity, bool? on = null)
        {
            if (RegisteredEffects.TryGetValue(effectCode, out var effect)) effect.NowActive(on == false ? 0 : intensity);
        }
    }
}
