/*
 * Reads an armour piece's covered layers, zones and resists from its behaviour properties once, in
 * Initialize, and keeps them for ArmorSlot and ArmorInventory, which find this behaviour on a
 * collectible that is not itself IArmor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CombatOverhaul.Armor;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace CombatOverhaul.DamageSystems
{
    /// <summary>The behaviour that makes a collectible wearable armour. Properties: "layers" and "zones" (names of ArmorLayers and DamageZone) and "resists" (damage type name to protection).</summary>
    public class ArmorBehavior : CollectibleBehavior, IArmor
    {
        public ArmorType ArmorType { get; private set; } = ArmorType.Empty;
        public DamageResistData Resists { get; private set; } = DamageResistData.Empty;

        public ArmorBehavior(CollectibleObject collObj) : base(collObj) { }

        public override void Initialize(JsonObject properties)
        {
            base.Initialize(properties);
            // Each name is parsed ignoring case and OR-ed in, so ["outer","Middle"] gives Middle |
            // Outer (6); a missing list gives None, and an unknown name makes Enum.Parse throw.
            ArmorLayers layers = (properties["layers"].AsArray<string>() ?? Array.Empty<string>())
                .Aggregate(ArmorLayers.None, (all, name) => all | Enum.Parse<ArmorLayers>(name, true));
            DamageZone zones = (properties["zones"].AsArray<string>() ?? Array.Empty<string>())
                .Aggregate(DamageZone.None, (all, name) => all | Enum.Parse<DamageZone>(name, true));
            ArmorType = new ArmorType(layers, zones);
            Dictionary<string, float> resists = properties["resists"].AsObject<Dictionary<string, float>>();
            // Only the fractional resists come from the properties, with damage type names parsed
            // ignoring case; flat reductions start empty, and without a "resists" object the
            // shared Empty is kept.
            Resists = resists == null
                ? DamageResistData.Empty
                : new DamageResistData(resists.ToDictionary(entry => Enum.Parse<EnumDamageType>(entry.Key, true), entry => entry.Value), new Dictionary<EnumDamageType, float>());
        }
    }
}
