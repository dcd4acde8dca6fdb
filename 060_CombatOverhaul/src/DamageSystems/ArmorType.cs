using System;
using System.Linq;
using CombatOverhaul.Armor;
using Vintagestory.API.Config;

namespace CombatOverhaul.DamageSystems
{
    /// <summary>The layers and zones one armour piece covers.</summary>
    public readonly struct ArmorType
    {
        public readonly ArmorLayers Layers;
        public readonly DamageZone Slots;
        public static readonly ArmorType Empty = new(ArmorLayers.None, DamageZone.None);

        public ArmorType(ArmorLayers layers, DamageZone slots)
        {
            Layers = layers;
            Slots = slots;
        }

        /// <summary>True when the two share at least one layer and at least one zone.</summary>
        public bool Intersect(ArmorType other) => (Layers & other.Layers) != 0 && (Slots & other.Slots) != 0;

        /// <summary>The covered layers, each by its translation "combatoverhaul:armor-layer-{name}", comma separated.</summary>
        public string LayersToTranslatedString() => Translate(Layers, "combatoverhaul:armor-layer-");

        /// <summary>The covered zones, each by its translation "combatoverhaul:damage-zone-{name}", comma separated.</summary>
        public string ZonesToTranslatedString() => Translate(Slots, "combatoverhaul:damage-zone-");

        static string Translate<T>(T flags, string prefix) where T : struct, Enum
            => string.Join(", ", Enum.GetValues<T>().Where(f => Convert.ToInt32(f) != 0 && flags.HasFlag(f)).Select(f => Lang.Get(prefix + f.ToString().ToLowerInvariant())));
    }
}
