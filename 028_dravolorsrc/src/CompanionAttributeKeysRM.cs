/*
 * String constants naming the attribute entries where companion data is stored, so every reader
 * and writer spells a key the same way. Most keys come in two groups: live ones for a summoned
 * companion and SAVED_ ones for the idle or dormant snapshot, with matching pairs such as
 * COMPANION_TIER and SAVED_COMPANION_TIER. Changing a string changes where a value is stored, so
 * data written under the old string would no longer be found. The two prefixes and the int limit
 * at the end are not complete keys.
 */
namespace dravolor.src
{
    public static class CompanionAttributeKeysRM
    {
        // Ownership
        public const string OWNER_PLAYER_UID = "companionownerplayeruid_rm";
        public const string COMPANION_UID = "companionuid_rm";
        public const string COMPANION_NAME = "companionname_rm";

        // Identity / appearance
        public const string COMPANION_FORM = "companionform_rm";
        public const string COMPANION_CALLING = "companioncalling_rm";
        public const string COMPANION_VARIANT = "companionvariant_rm";

        // Stance / orders
        public const string COMBAT_STANCE = "companioncombatstance_rm";
        public const string MOVEMENT_ORDER = "companionmovementorder_rm";

        // Runtime state bar
        public const string CURRENT_STATE = "companioncurrentstate_rm";

        // Summon / runtime links
        public const string ACTIVE_COMPANION_ENTITY_ID = "activecompanionentityid_rm";
        /// <summary>
        /// There are two links to the active companion: one by entity id and one by the companion's
        /// own uid, each stored under its own key.
        /// </summary>
        public const string ACTIVE_COMPANION_UID = "activecompanionuid_rm";
        public const string CURRENT_TARGET_ENTITY_ID = "companioncurrenttargetentityid_rm";

        // Soul stability
        public const string SOUL_STABILITY_CURRENT = "companionsoulstabilitycurrent_rm";
        public const string SOUL_STABILITY_MAXIMUM = "companionsoulstabilitymaximum_rm";

        public const string COMPANION_TIER = "companiontier_rm";

        // Idle / dormant recall snapshot
        public const string SAVED_COMPANION_ACTIVE = "savedcompanionactive_rm";
        public const string SAVED_COMPANION_UID = "savedcompanionuid_rm";
        public const string SAVED_COMPANION_NAME = "savedcompanionname_rm";

        public const string SAVED_COMPANION_FORM = "savedcompanionform_rm";
        public const string SAVED_COMPANION_CALLING = "savedcompanioncalling_rm";
        public const string SAVED_COMPANION_VARIANT = "savedcompanionvariant_rm";
        public const string SAVED_COMPANION_ENTITY_CODE = "savedcompanionentitycode_rm";

        public const string SAVED_COMPANION_COMBAT_STANCE = "savedcompanioncombatstance_rm";
        public const string SAVED_COMPANION_MOVEMENT_ORDER = "savedcompanionmovementorder_rm";

        public const string SAVED_COMPANION_CURRENT_HEALTH = "savedcompanioncurrenthealth_rm";
        public const string SAVED_COMPANION_CURRENT_MANA = "savedcompanioncurrentmana_rm";

        public const string SAVED_COMPANION_DISMISSED = "savedcompaniondismissed_rm";

        public const string COMPANION_STAFF_LOCKED_SPELL = "companionstafflockedspell_rm";

        /// <summary>
        /// These two are prefixes, not complete keys. They end in a hyphen and carry no _rm suffix.
        /// </summary>
        public const string COMPANION_VESSEL_PREFIX = "companionvessel-";
        public const string COMPANION_CALLING_PREFIX = "companioncalling-";
        public const string SAVED_SOUL_STABILITY_CURRENT = "savedcompanionsoulstabilitycurrent_rm";
        public const string SAVED_SOUL_STABILITY_MAXIMUM = "savedcompanionsoulstabilitymaximum_rm";
        public const string SAVED_COMPANION_TIER = "savedcompaniontier_rm";
        public const string CURRENT_MANA = "companioncurrentmana_rm";
        public const string MAXIMUM_MANA = "companionmaximummana_rm";
        /// <summary>
        /// This string has no _rm suffix, unlike the others, and must be used exactly as written.
        /// </summary>
        public const string COMPANION_TRAINING_EXP = "companiontrainingexp";
        /// <summary>
        /// This is an int value of 100, not an attribute key.
        /// </summary>
        public const int COMPANION_TRAINING_EXP_MAX = 100;
    }
}
