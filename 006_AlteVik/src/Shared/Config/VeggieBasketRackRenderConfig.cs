/*
 * Holds the render tuning for the veggie basket rack and repairs it in the same way as the produce
 * bin config, with different defaults. Fruit and mushroom scale default to 1.08 and vegetables to
 * 8. EnsureDefaults resets each category multiplier that is zero or below to the same value its
 * property starts with, and replaces null dictionaries. It then seeds per-item overrides only for
 * codes that are missing or hold zero or below. The two per-item tables do not share the same
 * keys: turnip and liver mushroom have only a scale default, and fennel has only a separation
 * default.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace AlteVik.Shared.Config
{
    public sealed class VeggieBasketRackRenderConfig
    {
        /// <summary>
        /// Keys are full item codes including variant parts such as "-normal" and "-north", so
        /// another variant of the same item gets no built-in override from this table.
        /// </summary>
        private static readonly Dictionary<string, float> DefaultItemScaleOverrides = new(StringComparer.OrdinalIgnoreCase)
        {
            ["game:fruit-blueberry"] = 2.0f,
            ["game:fruit-breadfruit"] = 2.0f,
            ["game:fruit-pear"] = 2.0f,
            ["game:fruit-pineapple"] = 2.0f,
            ["game:fruit-pinkapple"] = 2.5f,
            ["game:fruit-pomegranate"] = 2.0f,
            ["game:fruit-redapple"] = 2.0f,
            ["game:fruit-saguaro"] = 2.0f,
            ["game:mushroom-blacktrumpet-normal"] = 2.0f,
            ["game:mushroom-chickenofthewoods-normal-north"] = 2.0f,
            ["game:mushroom-deerear-normal-north"] = 2.0f,
            ["game:mushroom-devilbolete-normal"] = 2.0f,
            ["game:mushroom-devilstooth-normal"] = 1.5f,
            ["game:mushroom-dryadsaddle-normal-north"] = 2.0f,
            ["game:mushroom-fieldmushroom-normal"] = 2.0f,
            ["game:mushroom-flyagaric-normal"] = 2.0f,
            ["game:mushroom-funeralbell-normal-north"] = 2.0f,
            ["game:mushroom-livermushroom-normal-north"] = 2.0f,
            ["game:mushroom-paddystraw-normal"] = 2.0f,
            ["game:mushroom-pinkbonnet-normal-north"] = 2.0f,
            ["game:mushroom-pinkoyster-normal-north"] = 2.0f,
            ["game:mushroom-puffball-normal"] = 1.5f,
            ["game:mushroom-reishi-normal-north"] = 2.0f,
            ["game:mushroom-shiitake-normal-north"] = 2.0f,
            ["game:mushroom-tinderhoof-normal-north"] = 2.0f,
            ["game:mushroom-whiteoyster-normal-north"] = 2.0f,
            ["game:vegetable-carrot"] = 8f,
            ["game:vegetable-cookedcattailroot"] = 1.5f,
            ["game:vegetable-onion"] = 8f,
            ["game:vegetable-parsnip"] = 8f,
            ["game:vegetable-turnip"] = 5f
        };

        /// <summary>
        /// The entries are not in the same order as the scale table; the set of codes differs too,
        /// so each table is checked separately.
        /// </summary>
        private static readonly Dictionary<string, float> DefaultItemSeparationOverrides = new(StringComparer.OrdinalIgnoreCase)
        {
            ["game:fruit-blueberry"] = 0.8f,
            ["game:fruit-breadfruit"] = 1.5f,
            ["game:fruit-pear"] = 1.5f,
            ["game:fruit-pineapple"] = 0.8f,
            ["game:fruit-pomegranate"] = 1.5f,
            ["game:fruit-redapple"] = 1.5f,
            ["game:fruit-saguaro"] = 1.5f,
            ["game:mushroom-devilbolete-normal"] = 1.5f,
            ["game:mushroom-devilstooth-normal"] = 1.5f,
            ["game:mushroom-fieldmushroom-normal"] = 1.0f,
            ["game:mushroom-flyagaric-normal"] = 1.5f,
            ["game:mushroom-funeralbell-normal-north"] = 1.5f,
            ["game:mushroom-paddystraw-normal"] = 1.5f,
            ["game:mushroom-pinkbonnet-normal-north"] = 1.5f,
            ["game:mushroom-pinkoyster-normal-north"] = 1.5f,
            ["game:mushroom-puffball-normal"] = 1.5f,
            ["game:mushroom-shiitake-normal-north"] = 1.5f,
            ["game:mushroom-whiteoyster-normal-north"] = 1.5f,
            ["game:vegetable-carrot"] = 1.5f,
            ["game:vegetable-cookedcattailroot"] = 1.2f,
            ["game:vegetable-fennel"] = 2.5f,
            ["game:vegetable-onion"] = 2.0f,
            ["game:vegetable-parsnip"] = 1.5f,
            ["game:fruit-pinkapple"] = 2.0f
        };

        /// <summary>
        /// The fallbacks here (1, 1.08, 8, 1.08, 1) equal the property initializers, so a repaired
        /// value matches a freshly created instance.
        /// </summary>
        public void EnsureDefaults()
        {
            if (GlobalScaleMultiplier <= 0f)
            {
                GlobalScaleMultiplier = 1f;
            }

            if (FruitScaleMultiplier <= 0f)
            {
                // Example: a FruitScaleMultiplier of -1 or 0 becomes 1.08, while 0.5 is kept.
                FruitScaleMultiplier = 1.08f;
            }

            if (VegetableScaleMultiplier <= 0f)
            {
                VegetableScaleMultiplier = 8f;
            }

            if (MushroomScaleMultiplier <= 0f)
            {
                MushroomScaleMultiplier = 1.08f;
            }

            if (SeparationMultiplier <= 0f)
            {
                SeparationMultiplier = 1f;
            }

            // Replaced before seeding because ApplyDefaults writes into these dictionaries.
            ItemScaleMultipliers ??= new Dictionary<string, float>();
            ItemSeparationMultipliers ??= new Dictionary<string, float>();

            ApplyDefaults(ItemScaleMultipliers, DefaultItemScaleOverrides);
            ApplyDefaults(ItemSeparationMultipliers, DefaultItemSeparationOverrides);
        }

        /// <summary>
        /// Example: a configured carrot scale of 4 is kept, a carrot of 0 becomes 8, and a missing
        /// turnip is added as 5; user keys absent from defaults stay as they are.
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

        /// <summary>
        /// These initial values must match the fallbacks in EnsureDefaults; changing only one side
        /// makes new instances differ from repaired ones.
        /// </summary>
        public float GlobalScaleMultiplier { get; set; } = 1f;
        public float FruitScaleMultiplier { get; set; } = 1.08f;
        public float VegetableScaleMultiplier { get; set; } = 8f;
        public float MushroomScaleMultiplier { get; set; } = 1.08f;
        public float SeparationMultiplier { get; set; } = 1f;
        public Dictionary<string, float> ItemScaleMultipliers { get; set; } = new();
        public Dictionary<string, float> ItemSeparationMultipliers { get; set; } = new();
    }
}
