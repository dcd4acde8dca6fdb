namespace ProgressionFramework.Training
{
    /// <summary>
    /// Handler interface for xpsource sub-types.
    /// Given a TrainingXpSource and an arbitrary event argument payload, decides whether
    /// the XP source's pattern matches.
    /// </summary>
    public interface IXpSourceHandler
    {
        /// <summary>
        /// Returns only whether the payload matches the source's pattern; awarding XP is left to
        /// the caller.
        /// </summary>
        bool Matches(TrainingXpSource source, object eventData);
    }
}
