/*
 * Shared names, the data folder and coin variant codes used across the mod.
 */
using System.IO;

namespace Coinage
{
    static class Constants
    {
        public const string ModDomain = "coinage";
        public const string ModId = ModDomain;
        public const string ModName = "Coinage";
        public const string ModNetwork = "coinage_network";
        public const string ConfigFileName = "coinage.json";

        public const string CoinNameLoading = "coin-loading";
        public const string TrusselNameBlank = "trussell-blank";

        /// <summary>
        /// Relative folder, combined with the game's data path when the coin type database is
        /// opened.
        /// </summary>
        public static readonly string DataStoragePath = $"ModData{Path.DirectorySeparatorChar}coinage";

        public static readonly string[] CoinVariants = ["circle-sm", "circle-md", "circle-lg", "square-sm", "square-md", "square-lg"];
    }
}
