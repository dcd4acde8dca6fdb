namespace LoggingMod
{
    /// <summary>
    /// Constants for the ResinRack block.
    /// Pure data, no logic.
    /// </summary>
    public static class ResinRackConstants
    {
        /// <summary>Hold duration (seconds) for scraping resin off a log.</summary>
        public const float ScrapeHoldDuration = 2.0f;
    }
}
