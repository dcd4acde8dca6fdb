/*
 * Plain settable data for one casting effect linked to an entity id and spell id. Rotation speed,
 * height offset and scale start at 45, 0.1 and 1 until a caller changes them.
 */
using Vintagestory.API.MathTools;

namespace dravolor.src.system.renderer
{
    public class SpellCastingEffectRM
    {
        public long EntityId { get; set; }
        public string SpellId { get; set; }
        public string EffectCode { get; set; }
        public float DurationRemaining { get; set; }
        public float RotationSpeed { get; set; } = 45f;
        public float RotationDegrees { get; set; }
        public float HeightOffset { get; set; } = 0.1f;
        public float Scale { get; set; } = 1f;

        public SpellCastingEffectRM() { }
    }
}
