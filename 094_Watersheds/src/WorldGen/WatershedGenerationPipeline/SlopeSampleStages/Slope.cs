using Vintagestory.API.MathTools;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages
{
    /// <summary>
    /// Represents a VECTOR representation of the chunk - a vector goes from point A to point B because a magnitude
    /// is never enough, neither is an angle. 2 points is always the minimum, and their order and values have semantics.
    /// This is the "PLANAR" SLOPE - GAINED AS THE AVERAGE VECTOR FROM 4 EQUIVALENT COORDINATES IN THE CHUNK - SO THE
    /// AVERAGE SLOPE DIRECTION AND MAGNITUDE!!!! Remember that.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public record Slope
    {
        public Slope()
        {
            // Both constructors set the same version, so raising it in one but not the other would
            // tag one layout with two numbers. Deserialization runs this constructor first, so a
            // payload without field 1 keeps this value.
            Version = 5;
        }

        /// <summary>
        /// This value MUST be changed by the implementing IWatershedGenSampleHandler if the specific requirements
        /// of the Slope struct are changed. A monotonous ascending system from 1 to infinity must be used as exemplified by SemVersion.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public int Version { get; set; }

        /// <summary>
        /// Defined by the vector's magnitude, including a unit.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public double Magnitude { get; init; }

        /// <summary>
        /// A vector angle in degrees mathematical coordinates.
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public double DegreesAngle { get; init; }

        /// <summary>
        /// Stored data identifies fields by protobuf member number, so changing or reusing a number
        /// breaks reading slopes already saved.
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        public int Height { get; init; }


        /// <summary>
        /// Initializes a new slope
        /// </summary>
        /// <param name="magnitude"></param>
        /// <param name="inflowAnglePressure"></param>
        public Slope(double magnitude, double inflowAnglePressure, int height)
        {
            Version = 5;
            Magnitude = magnitude;
            // The inflow angle argument is stored as the angle in degrees, in mathematical
            // coordinates.
            DegreesAngle = inflowAnglePressure;
            Height = height;
        }
    }
}
