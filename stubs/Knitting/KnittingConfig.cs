// Replaces the outside plug-in Knitting: its settings, the seconds one knitted loop takes sitting and standing.
namespace Knitting
{
    public class KnittingConfig
    {
        public float sittingKnitTime = 3f;
        public float standingKnitTime = 5f;
    }
}
