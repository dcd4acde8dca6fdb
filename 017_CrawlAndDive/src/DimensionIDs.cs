namespace CrawlAndDive
{
    /// <summary>
    /// Holds the ids that Crawl and Dive pass to PlayerDims. The older ModSystem in
    /// CrawlAndDiveMod.cs, which declared them, is left out of the build as a repeat of ModSystem.
    /// </summary>
    public static class CrawlAndDiveMod
    {
        /// <summary>
        /// Ids passed to PlayerDims for crawl and dive collision sizes.
        /// </summary>
        public enum DimensionIDs
        {
            Crawl = 1,
            Dive = 2
        }
    }
}
