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
        /// <summary>The same scale on every axis (reads the X scale).</summary>
        public float Scale { get => ScaleXYZ?.X ?? 1; set => ScaleXYZ = new Vec3f(value, value, value); }

        public void ToTreeAttribute(Vintagestory.API.Datastructures.ITreeAttribute tree)
        {
            EnsureDefaultValues();
            tree.SetFloat("translateX", Translation.X); tree.SetFloat("translateY", Translation.Y); tree.SetFloat("translateZ", Translation.Z);
            tree.SetFloat("rotationX", Rotation.X); tree.SetFloat("rotationY", Rotation.Y); tree.SetFloat("rotationZ", Rotation.Z);
            tree.SetFloat("originX", Origin.X); tree.SetFloat("originY", Origin.Y); tree.SetFloat("originZ", Origin.Z);
            tree.SetFloat("scaleX", ScaleXYZ.X); tree.SetFloat("scaleY", ScaleXYZ.Y); tree.SetFloat("scaleZ", ScaleXYZ.Z);
        }

        public static ModelTransform CreateFromTreeAttribute(Vintagestory.API.Datastructures.ITreeAttribute tree) => new ModelTransform
        {
            Translation = new Vec3f(tree.GetFloat("translateX"), tree.GetFloat("translateY"), tree.GetFloat("translateZ")),
            Rotation = new Vec3f(tree.GetFloat("rotationX"), tree.GetFloat("rotationY"), tree.GetFloat("rotationZ")),
            Origin = new Vec3f(tree.GetFloat("originX", 0.5f), tree.GetFloat("originY"), tree.GetFloat("originZ", 0.5f)),
            ScaleXYZ = new Vec3f(tree.GetFloat("scaleX", 1), tree.GetFloat("scaleY", 1), tree.GetFloat("scaleZ", 1))
        };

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
