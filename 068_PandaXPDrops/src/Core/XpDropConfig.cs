namespace PandaXPDrops.Core
{
    public class XpDropConfig
    {
        // --- Position ---
        // Both values count from the RIGHT edge and TOP
        // so they stay correct on any screen width
        public float BarRightMargin   { get; set; } = 270; // pixels from right edge
        public float BarTopMargin     { get; set; } = 10;  // pixels from top edge

        /// <summary>Distance in pixels drawn below the XP bar.</summary>
        public float TextSpawnBelowBar { get; set; } = 245;   // pixels below bottom of bar

        // --- Timing ---
        public double DropLifetime       { get; set; } = 3.0;
        /// <summary>
        /// Fraction of the drop lifetime after which alpha falls linearly from 1 to 0. At 1.0 or
        /// above, a drop stays fully opaque and then drops to 0 once its lifetime is reached. At 0
        /// or below, it fades from the start.
        /// </summary>
        public double FadeStartPct       { get; set; } = 0.55;
        public double AccumulationWindow { get; set; } = 1.0;
        public float  MinimumXp          { get; set; } = 0.1f;
        public double SurvivalBatchInterval { get; set; } = 300.0;

		/// <summary>Seconds the bar has been idle before it starts fading out.</summary>
		public double BarIdleTimeout { get; set; } = 8.0;

		/// <summary>How long in seconds the bar takes to fade completely after the idle timeout starts.</summary>
		public double BarFadeDuration { get; set; } = 1.5;

        // --- Animation ---
        public float FloatSpeed { get; set; } = 35f;

        // --- Sizing ---
        public float FontSize        { get; set; } = 20;
        public float IconSize        { get; set; } = 28;
        public float Padding         { get; set; } = 8;
        public float BarHeight       { get; set; } = 10f;  // progress bar height
        public float BarGap          { get; set; } = 4;    // gap between bar and text
        public float TextGap         { get; set; } = 8;  // gap between bar and first floating drop
        public float MinBarWidth     { get; set; } = 180;  // minimum width of the bar
        public float DropSpacing     { get; set; } = 4;  // gap between stacked non-accumulated drops

        // --- Style ---
        public float BackgroundAlpha { get; set; } = 0.72f;
        public float CornerRadius    { get; set; } = 5;

        public bool Enabled { get; set; } = true;
    }
}
