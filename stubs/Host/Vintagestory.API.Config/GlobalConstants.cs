// Stand-in for the host game's API.
namespace Vintagestory.API.Config
{
    public static class GlobalConstants
    {
        /// <summary>The upward force of a jump, and the factor on all damage creatures deal.</summary>
        public static float BaseJumpForce = 8.2f;
        public static float CreatureDamageModifier = 1f;
        public const int GeneralChatGroup = 0;
        /// <summary>How far a player reaches to pick a block or entity.</summary>
        public static float DefaultPickingRange = 4.5f;
        /// <summary>The entity code of dropped items.</summary>
        public static Vintagestory.API.Common.AssetLocation EntityItemTypeCode = new Vintagestory.API.Common.AssetLocation("item");
        /// <summary>How far (blocks) from a player entities are simulated.</summary>
        public static int DefaultSimulationRange = 128;
        /// <summary>How far (blocks) a sound carries when the caller names no range.</summary>
        public const float DefaultSoundRange = 32;
        public const int chunksize = 32;
        /// <summary>The edge of one block in world units.</summary>
        public const float BlockSize = 1f;
        /// <summary>The sound a block makes when placed, if it names none.</summary>
        public static Vintagestory.API.Common.AssetLocation DefaultBuildSound = new Vintagestory.API.Common.AssetLocation("sounds/block/build");
        /// <summary>How much sneaking and sprinting change walking speed.</summary>
        public static float SneakSpeedMultiplier = 0.5f;
        public static float SprintSpeedMultiplier = 1.5f;
        /// <summary>Sends a message to the chat group the player has open.</summary>
        public const int CurrentChatGroup = -1;
        /// <summary>Attribute trees that don't make two stacks different (the default ignore list of stack comparisons).</summary>
        public static string[] IgnoredStackAttributes = new string[] { "temperature", "toolMode", "renderVariant", "transitionstate" };
        public const int AllChatGroups = -1;
        public const int ServerInfoChatGroup = -2;
        public const int DamageLogChatGroup = -5;
        public const int InfoLogChatGroup = -4;
        public const int ConsoleGroup = -3;
        public const int ChunkSize = 32;
        /// <summary>The code of the player entity type.</summary>
        public static Vintagestory.API.Common.AssetLocation EntityPlayerTypeCode = new Vintagestory.API.Common.AssetLocation("game", "player");
        public const int MaxWorldSizeXZ = 67108864;
        public const float GravityPerSecond = 0.37f;
        public const string DefaultDomain = "game";
        public const string playerInventoryClassName = "player";
        public const string hotBarInvClassName = "hotbar";
        public const string backpackInvClassName = "backpack";
        public const string characterInvClassName = "character";
        public const string mousecursorInvClassName = "mouse";
        public const string craftingInvClassName = "craftinggrid";
        public const string creativeInvClassName = "creative";
        public const string groundInvClassName = "ground";
        public static float PhysicsFrameTime = 1 / 60f;
        public static float OverallSpeedMultiplier = 1f;
        /// <summary>How many shape elements an animated model may have.</summary>
        public static int MaxAnimatedElements = 46;
    }
}
