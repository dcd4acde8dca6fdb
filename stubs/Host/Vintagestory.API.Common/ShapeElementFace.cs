// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>One face of a shape element: the texture code it draws.</summary>
    public class ShapeElementFace
    {
        public string Texture;
        public float[] Uv;
        public bool Enabled = true;
        public Vintagestory.API.Client.EnumReflectiveMode ReflectiveMode;

        public ShapeElementFace Clone() => (ShapeElementFace)MemberwiseClone();
    }
}
