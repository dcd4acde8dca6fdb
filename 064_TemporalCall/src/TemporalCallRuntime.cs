namespace TemporalCall
{
    // Central runtime shared state for Temporal Symphony (BlockMusic flag, etc.).
    internal static class TemporalCallRuntime
    {
        /// <summary>
        /// Volatile so writes from one thread are seen by readers on others.
        /// </summary>
        public static volatile bool BlockMusic;
    }
}
