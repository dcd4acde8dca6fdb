using Coinage.Database;
using Vintagestory.API.MathTools;

namespace Coinage.Util.Obj;

// Native C# OBJ vertex representation
internal readonly record struct ObjVertexGroup(FastVec3f Vertex, FastVec2f TexCoord, FastVec3f Normal);
