// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>Where and how big a model is drawn: translation, rotation (degrees), origin and scale.</summary>
    public class ModelTransform
    {
        public Vec3f Translation;
        public Vec3f Rotation;
        public Vec3f Origin;
        public Vec3f ScaleXYZ;
        public bool Rotate = true;

        /// <summary>A copy whose vectors are copies too.</summary>
        public ModelTransform Clone() => new ModelTransform
        {
            Translation = Translation?.Clone(),
            Rotation = Rotation?.Clone(),
            Origin = Origin?.Clone(),
            ScaleXYZ = ScaleXYZ?.Clone(),
            Rotate = Rotate
        };

        /// <summary>Fills what is unset: no translation or rotation, origin at the block centre, scale 1.</summary>
        public ModelTransform EnsureDefaultValues()
        {
            Translation ??= new Vec3f();
            Rotation ??= new Vec3f();
            Origin ??= new Vec3f(0.5f, 0f, 0.5f);
            ScaleXYZ ??= new Vec3f(1, 1, 1);
            return this;
        }
    }
}
