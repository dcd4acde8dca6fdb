/*
 * Holds the suit settings as public fields with defaults, and a constructor that copies all of
 * them from another instance. Durability, protection, stat changes, charge capacity and light
 * colour are each set per suit kind or as one value. A field added here has to be copied in the
 * second constructor too, or a copy keeps its default instead.
 */
namespace HazmatSuit.Config
{
    /// <summary>
    /// Settings stored in ModConfig/hazmatsuitconfig.json; Current is the copy in use on this side.
    /// </summary>
    public class HazmatSuitConfig
    {
        public static HazmatSuitConfig Current = new HazmatSuitConfig();

        /// <summary>
        /// Durability per piece: the hazmat head, body and legs default to 800, 2600 and 1700, and
        /// each enhanced piece defaults higher.
        /// </summary>
        public float HazmatSuitheadDurability = 800;
        public float HazmatSuitbodyDurability = 2600;
        public float HazmatSuitlegsDurability = 1700;
        public float EnhancedSuitheadDurability = 1100;
        public float EnhancedSuitbodyDurability = 3000;
        public float EnhancedSuitlegsDurability = 2000;
        /// <summary>
        /// Relative and flat protection per suit, with separate head values; hazmat defaults to 0.5
        /// and 0.5, enhanced to 0.7 and 1.
        /// </summary>
        public float HazmatSuitRelativeProtection = 0.5f;
        public float HazmatSuitFlatDamageReduction = 0.5f;
        public float HazmatSuitHEADRelativeProtection = 0.5f;
        public float HazmatSuitHEADFlatDamageReduction = 0.5f;
        public float EnhancedSuitRelativeProtection = 0.7f;
        public float EnhancedSuitFlatDamageReduction = 1f;
        public float EnhancedSuitHEADRelativeProtection = 0.7f;
        public float EnhancedSuitHEADFlatDamageReduction = 1f;
        /// <summary>
        /// Ranged accuracy, ranged speed, walk speed and healing default to negative values and
        /// hunger rate to a positive one.
        /// </summary>
        public float HazmatRangedWeaponAccuracy = -0.3f;
        public float HazmatSuitRangedWeaponSpeed = -0.2f;
        public float HazmatSuitWalkSpeed = -0.3f;
        public float HazmatSuitHealingEffectivness = -0.5f;
        public float HazmatSuitHungerRate = 0.5f;
        public float HazmatSuitShortoutChance = 0.05f;
        /// <summary>
        /// Ints: the enhanced set's default charge capacity, 96, is twice the hazmat set's 48.
        /// </summary>
        public int HazmatSuitSetChargeCapacity = 48;
        public int EnhancedSuitSetChargeCapacity = 96;
        /// <summary>
        /// Hue and saturation of the suit light, as ints.
        /// </summary>
        public int HazmatSuitLightHsvHue = 22;
        public int HazmatSuitLightHsvSaturation = 4;

        /// <summary>
        /// Leaves every field at its initializer value.
        /// </summary>
        public HazmatSuitConfig() { }

        /// <summary>Copies every setting from previous; null gives the defaults.</summary>
        public HazmatSuitConfig(HazmatSuitConfig previous)
        {
            // A null previous returns before any copy, so every field keeps its default.
            if (previous == null) return;
            // Each field is copied on its own, so the order of these assignments does not matter.
            HazmatSuitheadDurability = previous.HazmatSuitheadDurability;
            HazmatSuitbodyDurability = previous.HazmatSuitbodyDurability;
            HazmatSuitlegsDurability = previous.HazmatSuitlegsDurability;
            EnhancedSuitheadDurability = previous.EnhancedSuitheadDurability;
            EnhancedSuitbodyDurability = previous.EnhancedSuitbodyDurability;
            EnhancedSuitlegsDurability = previous.EnhancedSuitlegsDurability;
            HazmatSuitRelativeProtection = previous.HazmatSuitRelativeProtection;
            HazmatSuitFlatDamageReduction = previous.HazmatSuitFlatDamageReduction;
            HazmatSuitHEADRelativeProtection = previous.HazmatSuitHEADRelativeProtection;
            HazmatSuitHEADFlatDamageReduction = previous.HazmatSuitHEADFlatDamageReduction;
            EnhancedSuitRelativeProtection = previous.EnhancedSuitRelativeProtection;
            EnhancedSuitFlatDamageReduction = previous.EnhancedSuitFlatDamageReduction;
            EnhancedSuitHEADRelativeProtection = previous.EnhancedSuitHEADRelativeProtection;
            EnhancedSuitHEADFlatDamageReduction = previous.EnhancedSuitHEADFlatDamageReduction;
            HazmatRangedWeaponAccuracy = previous.HazmatRangedWeaponAccuracy;
            HazmatSuitRangedWeaponSpeed = previous.HazmatSuitRangedWeaponSpeed;
            HazmatSuitWalkSpeed = previous.HazmatSuitWalkSpeed;
            HazmatSuitHealingEffectivness = previous.HazmatSuitHealingEffectivness;
            HazmatSuitHungerRate = previous.HazmatSuitHungerRate;
            HazmatSuitShortoutChance = previous.HazmatSuitShortoutChance;
            HazmatSuitSetChargeCapacity = previous.HazmatSuitSetChargeCapacity;
            EnhancedSuitSetChargeCapacity = previous.EnhancedSuitSetChargeCapacity;
            HazmatSuitLightHsvHue = previous.HazmatSuitLightHsvHue;
            HazmatSuitLightHsvSaturation = previous.HazmatSuitLightHsvSaturation;
        }
    }
}
