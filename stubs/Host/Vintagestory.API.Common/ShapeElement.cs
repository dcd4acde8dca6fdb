// Stand-in for the host game's API.
using System.Linq;

namespace Vintagestory.API.Common
{
    /// <summary>A box of a shape, with the boxes attached to it.</summary>
    public class ShapeElement
    {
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

        public ShapeElement Clone() => new ShapeElement { Name = Name, From = From?.ToArray(), To = To?.ToArray(), RotationOrigin = RotationOrigin?.ToArray(), RotationX = RotationX, RotationY = RotationY, RotationZ = RotationZ, ParentElement = ParentElement, RenderPass = RenderPass, Faces = Faces?.ToDictionary(f => f.Key, f => f.Value?.Clone()), Children = Children?.Select(c => c.Clone()).ToArray(), FacesResolved = FacesResolved?.Select(f => f?.Clone()).ToArray() };

        /// <summary>This element and all below it.</summary>
        public int Count() => 1 + (Children?.Sum(c => c.Count()) ?? 0);
    }
}
