/*
 * String keys for a worker construct's stored attributes: owner, stance, tier, a linked chest and
 * upgrades. The chest position is kept as separate X, Y, Z and dimension entries. Several strings
 * contain capitals, so they must be matched exactly as written.
 */
namespace dravolor.src
{
    public static class GolemAttributeKeysRM
    {
        // Ownership
        public const string OWNER_PLAYER_UID = "golemownerplayeruid_rm";

        // Stance / orders
        public const string GOLEM_STANCE = "golemstance_rm";

        // Tier
        public const string GOLEM_TIER = "golemtier_rm";

        // Linked chest runtime data
        public const string LINKED_CHEST_SET = "golemlinkedchestset_rm";
    
        /// <summary>
        /// Coordinates are stored under one key per axis, plus the dimension key, rather than as a
        /// single value.
        /// </summary>
        public const string LINKED_CHEST_POS_X = "golemlinkedchestposX_rm";
        public const string LINKED_CHEST_POS_Y = "golemlinkedchestposY_rm";
        public const string LINKED_CHEST_POS_Z = "golemlinkedchestposZ_rm";
        public const string LINKED_CHEST_DIMENSION = "golemlinkedchestdimension_rm";
    
        // Upgrade / capacity
        public const string WORK_RADIUS = "golemWorkradius_rm";
        public const string UPGRADE_SLOT_COUNT = "golemupgradeslotcount_rm";
    }
}
