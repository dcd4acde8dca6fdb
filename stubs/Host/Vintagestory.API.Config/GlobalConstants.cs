// Stand-in for the host game's API.
namespace Vintagestory.API.Config
{
    public static class GlobalConstants
    {
        public const int GeneralChatGroup = 0;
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
