/*
 * Holds the render tuning for the produce bin: per-category scale multipliers, a separation
 * multiplier, and per-item scale and separation overrides keyed by item code. EnsureDefaults
 * resets each category multiplier that is zero or below to 1 and replaces null dictionaries. It
 * then seeds built-in per-item overrides only for codes that are missing or set to zero or below,
 * so any positive user value is kept.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace AlteVik.Shared.Config
{
    public sealed class ProduceBinRenderConfig
    {
        /// <summary>
        /// The case-insensitive comparer covers only these built-in tables; the configured
        /// dictionaries are created with the default comparer, and ApplyDefaults looks keys up with
        /// that comparer.
        /// </summary>
        private static readonly Dictionary<string, float> DefaultItemScaleOverrides = new(StringComparer.OrdinalIgnoreCase)
        {
            ["game:vegetable-cabbage"] = 2.5f,
            ["game:vegetable-fennel"] = 2.0f,
            ["game:pumpkin-fruit-4"] = 1.5f
        };

        private static readonly Dictionary<string, float> DefaultItemSeparationOverrides = new(StringComparer.OrdinalIgnoreCase)
        {
            ["game:vegetable-cabbage"] = 1.5f,
            ["game:vegetable-fennel"] = 1.2f,
            ["game:pumpkin-fruit-4"] = 1.5f
        };

        public float GlobalScaleMultiplier { get; set; } = 1f;
        public float FruitScaleMultiplier { get; set; } = 1f;
        public float VegetableScaleMultiplier { get; set; } = 1f;
        public float MushroomScaleMultiplier { get; set; } = 1f;
        public float SeparationMultiplier { get; set; } = 1f;
        public Dictionary<string, float> ItemScaleMultipliers { get; set; } = new();
        public Dictionary<string, float> ItemSeparationMultipliers { get; set; } = new();

        public void EnsureDefaults()
        {
            if (GlobalScaleMultiplier <= 0f)
            {
                GlobalScaleMultiplier = 1f;
            }

            if (FruitScaleMultiplier <= 0f)
            {
                FruitScaleMultiplier = 1f;
            }

            if (VegetableScaleMultiplier <= 0f)
            {
                VegetableScaleMultiplier = 1f;
            }

            if (MushroomScaleMultiplier <= 0f)
            {
                MushroomScaleMultiplier = 1f;
            }

            if (SeparationMultiplier <= 0f)
            {
                SeparationMultiplier = 1f;
            }

            // Null dictionaries are replaced first because ApplyDefaults writes into them.
            ItemScaleMultipliers ??= new Dictionary<string, float>();
            ItemSeparationMultipliers ??= new Dictionary<string, float>();

            ApplyDefaults(ItemScaleMultipliers, DefaultItemScaleOverrides);
            ApplyDefaults(ItemSeparationMultipliers, DefaultItemSeparationOverrides);
        }

        /// <summary>
        /// Example: a configured cabbage of 3 is kept, a cabbage of 0 becomes 2.5, and a missing
        /// fennel is added as 2.0. Keys not in defaults are never touched or removed.
        /// </summary>
        private static void ApplyDefaults(Dictionary<string, float> target, Dictionary<string, float> defaults)
        {
            foreach (var (key, value) in defaults)
            {
                if (!target.TryGetValue(key, out var configured) || configured <= 0f)
                {
                    target[key] = value;
                }
            }
        }
    }
}
