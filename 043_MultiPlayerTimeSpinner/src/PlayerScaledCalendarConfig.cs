namespace MultiPlayerTimeSpinner
{
    /// <summary>
    /// Configuration used by the player-count time scaling feature.
    /// </summary>
    public class PlayerScaledCalendarConfig
    {
        public bool Enabled { get; set; } = true;

        public bool DisableTemporalStorms { get; set; } = false;

        /// <summary>
        /// Real-world minutes for one full in-game day when exactly one player is online.
        /// </summary>
        public int SoloDayLengthMinutes { get; set; } = 240;
        public int FullSpeedPlayerLimit { get; set; } = 2;

        /// <summary>
        /// Baseline calendar speed multiplier passed in at construction.
        /// </summary>
        public float ServerDefaultCalendarSpeedMul { get; set; }

        public float MaxCalendarSpeedMul { get; set; } = 0.5f;

        public TimeRampCurve Curve { get; set; } = TimeRampCurve.Slow;

        /// <summary>
        /// Required so the server's own baseline multiplier is recorded before any scaling is
        /// applied.
        /// </summary>
        public PlayerScaledCalendarConfig(float serverDefaultCalendarSpeedMul)
        {
            ServerDefaultCalendarSpeedMul = serverDefaultCalendarSpeedMul;
        }

        /// <summary>Resets out-of-range values to their defaults.</summary>
        public void Sanitize()
        {
            // Zero or negative lengths are reset to the 240-minute default.
            if (SoloDayLengthMinutes < 1) SoloDayLengthMinutes = 240;
            // Values below 1 become 1 rather than the default of 2, so at least one player always
            // counts as full speed.
            if (FullSpeedPlayerLimit < 1) FullSpeedPlayerLimit = 1;
            // Zero or negative values are replaced with 0.5. Values above 1 are not capped here.
            if (MaxCalendarSpeedMul <= 0f) MaxCalendarSpeedMul = 0.5f;
        }
    }
}
