// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A box of a shape, with the boxes attached to it.</summary>
    public class ShapeElement
    {
        public double ScaleX = 1, ScaleY = 1, ScaleZ = 1;
        public string Name;
        public ShapeElement[] Children;
        /// <summary>The box's corners (in 1/16 block) and its faces by facing code.</summary>
        public double[] From;
        public double[] To;
        public System.Collections.Generic.Dictionary<string, ShapeElementFace> Faces;
        /// <summary>The six faces (north, east, south, west, up, down), null where a face is absent.</summary>
        public ShapeElementFace[] FacesResolved = new ShapeElementFace[6];
        /// <summary>The point the box turns about, and its turn about each axis in degrees.</summary>
        public double[] RotationOrigin;
        public double RotationX, RotationY, RotationZ;
        [Newtonsoft.Json.JsonIgnore]
        public ShapeElement ParentElement;
        public int RenderPass = -1;

        /// <summary>This element's own transform (voxels scaled to blocks): moved to its origin, turned, moved back.</summary>
        public float[] GetLocalTransformMatrix(int animVersion, float[] output = null)
        {
            output ??= Mat4f.Create();
            Mat4f.Identity(output);
            float ox = (float)(RotationOrigin?[0] ?? 0) / 16f, oy = (float)(RotationOrigin?[1] ?? 0) / 16f, oz = (float)(RotationOrigin?[2] ?? 0) / 16f;
            Mat4f.Translate(output, output, ox, oy, oz);
            if (RotationX != 0) Mat4f.RotateX(output, output, (float)(RotationX * System.Math.PI / 180));
            if (RotationY != 0) Mat4f.RotateY(output, output, (float)(RotationY * System.Math.PI / 180));
            if (RotationZ != 0) Mat4f.RotateZ(output, output, (float)(RotationZ * System.Math.PI / 180));
            Mat4f.Translate(output, output, (float)(From?[0] ?? 0) / 16f - ox, (float)(From?[1] ?? 0) / 16f - oy, (float)(From?[2] ?? 0) / 16f - oz);
            return output;
        }

        public ShapeElement Clone() => new ShapeElement { Name = Name, From = From?.ToArray(), To = To?.ToArray(), RotationOrigin = RotationOrigin?.ToArray(), RotationX = RotationX, RotationY = RotationY, RotationZ = RotationZ, ParentElement = ParentElement, RenderPass = RenderPass, Faces = Faces?.ToDictionary(f => f.Key, f => f.Value?.Clone()), Children = Children?.Select(c => c.Clone()).ToArray(), FacesResolved = FacesResolved?.Select(f => f?.Clone()).ToArray() };

        /// <summary>This element and all below it.</summary>
        public int Count() => 1 + (Children?.Sum(c => c.Count()) ?? 0);
    }
}
